using System.Collections.ObjectModel;

namespace Zenmedex.WND_PreviewPlayback
{
    public class PreviewPlayback_VM : ViewModelBase
    {
        // The fitting map's nodes: FittingMap fills and binds them, the preview window colours them.
        private ObservableCollection<objects_classes.MapNode> _fittingNodes = new ObservableCollection<objects_classes.MapNode>();
        public ObservableCollection<objects_classes.MapNode> fittingNodes
        {
            get { return _fittingNodes; }
            set { SetProperty(ref _fittingNodes, value); }
        }
    }
}
