/*
 * Holds the bindable state the pages share: fittings, shows with their steps, show and step
 * fields, the device file list and project counts. Every property raises change notification
 * through SetProperty. Selection is kept in index/object pairs whose setters set each other.
 * Choosing a show points list_Steps at that show's own step collection, so step edits land in the
 * show.
 */
using Zenmedex.objects_classes;
using System.Collections.ObjectModel;

namespace Zenmedex
{
    public class ViewModel : ViewModelBase
    {
        #region fittings

        private ObservableCollection<FittingDetails> _List_Fittings;
        public ObservableCollection<FittingDetails> List_Fittings
        {
            get { return _List_Fittings; }
            set { SetProperty(ref _List_Fittings, value); }
        }

        private FittingDetails _Sel_Fitting;
        public FittingDetails Sel_Fitting
        {
            get { return _Sel_Fitting; }
            set
            {
                // Only a real change to a non-null fitting refreshes the two input texts; null
                // leaves the last fitting's numbers in them.
                if (SetProperty(ref _Sel_Fitting, value) && value != null)
                {
                    //show the fitting's numbers without writing them back into it
                    SetProperty(ref _Input_DMXStart, value.DMXStart.ToString(), nameof(Input_DMXStart));
                    SetProperty(ref _Input_DMXFootprint, value.DMXFootprint.ToString(), nameof(Input_DMXFootprint));
                }
            }
        }

        //the typed numbers go into Sel_Fitting before the text boxes' TextChanged handlers read it
        private string _Input_DMXStart;
        public string Input_DMXStart
        {
            get { return _Input_DMXStart; }
            set
            {
                // Text that does not parse as an int is still stored and shown but leaves the
                // fitting unchanged, e.g. "12a" keeps DMXStart as it was.
                int num;
                if (Sel_Fitting != null && int.TryParse(value, out num))
                    Sel_Fitting.DMXStart = num;
                SetProperty(ref _Input_DMXStart, value);
            }
        }

        private string _Input_DMXFootprint;
        public string Input_DMXFootprint
        {
            get { return _Input_DMXFootprint; }
            set
            {
                // Follows the same parse rule as Input_DMXStart, applied to DMXFootprint.
                int num;
                if (Sel_Fitting != null && int.TryParse(value, out num))
                    Sel_Fitting.DMXFootprint = num;
                SetProperty(ref _Input_DMXFootprint, value);
            }
        }

        /// <summary>
        /// LoadProject sets this from whether the project has any fittings.
        /// </summary>
        private bool _TabEnable_ShowCreation;
        public bool TabEnable_ShowCreation
        {
            get { return _TabEnable_ShowCreation; }
            set { SetProperty(ref _TabEnable_ShowCreation, value); }
        }

        #endregion

        #region shows and steps

        private ObservableCollection<Show> _list_Shows;
        public ObservableCollection<Show> list_Shows
        {
            get { return _list_Shows; }
            set { SetProperty(ref _list_Shows, value); }
        }

        //-1: no show selected (also for an index past the end)
        private int _List_Shows_selIdx;
        public int List_Shows_selIdx
        {
            get { return _List_Shows_selIdx; }
            set
            {
                // Any index out of range, including any index when there are no shows, becomes -1;
                // e.g. 3 with two shows gives -1.
                if (value < 0 || value >= list_Shows.Count)
                    value = -1;
                SetProperty(ref _List_Shows_selIdx, value);
                // List_Sel_Show's setter sets this index back, and the loop ends when its
                // SetProperty reports no change. With duplicate shows, IndexOf picks the first
                // one.
                List_Sel_Show = (value == -1) ? null : list_Shows[value];
            }
        }

        private Show _List_Sel_Show;
        public Show List_Sel_Show
        {
            get { return _List_Sel_Show; }
            set
            {
                if (!SetProperty(ref _List_Sel_Show, value))
                    return;
                //the index first: the show fields' TextChanged handlers write into list_Shows[List_Shows_selIdx]
                List_Shows_selIdx = list_Shows.IndexOf(value);
                // On null the show fields keep the previous show's values, and only the step list
                // is cleared.
                if (value != null)
                {
                    ShowName = value.showName;
                    ShowID = value.showID.ToString();
                    ShowType_selIdx = value.showType;
                    ShowPriority_selIdx = value.showPriority;
                }
                // This write puts the same collection back into value.showSteps; with null, no
                // show is selected, so nothing is written back.
                list_Steps = (value == null) ? null : value.showSteps;
            }
        }

        //the shown steps are the selected show's own collection
        private ObservableCollection<ShowStep> _list_Steps;
        public ObservableCollection<ShowStep> list_Steps
        {
            get { return _list_Steps; }
            set
            {
                // Any collection assigned here becomes the selected show's steps, so replacing the
                // list replaces the show's steps.
                SetProperty(ref _list_Steps, value);
                if (List_Sel_Show != null)
                    List_Sel_Show.showSteps = value;
            }
        }

        //an index past the end is kept (no step selected) until its step is added
        private int _List_Steps_selIdx;
        public int List_Steps_selIdx
        {
            get { return _List_Steps_selIdx; }
            set
            {
                SetProperty(ref _List_Steps_selIdx, value);
                // The lookup runs only when this setter runs, so adding the missing step does not
                // select it until the index is set again.
                if (list_Steps != null && value >= 0 && value < list_Steps.Count)
                    List_Sel_ShowStep = list_Steps[value];
                else
                    List_Sel_ShowStep = null;
            }
        }

        private ShowStep _List_Sel_ShowStep;
        public ShowStep List_Sel_ShowStep
        {
            get { return _List_Sel_ShowStep; }
            set
            {
                // Null or an unchanged step returns early, so clearing the selection leaves the
                // index field and the step info texts as they were.
                if (!SetProperty(ref _List_Sel_ShowStep, value) || value == null)
                    return;
                // Setting the index sets this property again with the same step, which SetProperty
                // reports as unchanged.
                List_Steps_selIdx = list_Steps.IndexOf(value);
                StepInfo_CurrentStepName = value.StepName;
                StepInfo_CurrentStep_HoldTime = value.waitSec.ToString();
                StepInfo_CurrentStep_FadeTime = value.fadeSec.ToString();
            }
        }

        private ObservableCollection<UC_FittingControl> _FittingControls;
        public ObservableCollection<UC_FittingControl> FittingControls
        {
            get { return _FittingControls; }
            set { SetProperty(ref _FittingControls, value); }
        }

        #endregion

        #region show info

        /// <summary>
        /// ShowName, ShowID, ShowType_selIdx and ShowPriority_selIdx are copied from the show when
        /// it is selected, and writing them here does not change the show.
        /// </summary>
        private string _ShowName;
        public string ShowName
        {
            get { return _ShowName; }
            set { SetProperty(ref _ShowName, value); }
        }

        private string _ShowID;
        public string ShowID
        {
            get { return _ShowID; }
            set { SetProperty(ref _ShowID, value); }
        }

        private int _ShowType_selIdx;
        public int ShowType_selIdx
        {
            get { return _ShowType_selIdx; }
            set { SetProperty(ref _ShowType_selIdx, value); }
        }

        private int _ShowPriority_selIdx;
        public int ShowPriority_selIdx
        {
            get { return _ShowPriority_selIdx; }
            set { SetProperty(ref _ShowPriority_selIdx, value); }
        }

        private string _ShowLength_time;
        public string ShowLength_time
        {
            get { return _ShowLength_time; }
            set { SetProperty(ref _ShowLength_time, value); }
        }

        private string _ShowInfo_DMXStart;
        public string ShowInfo_DMXStart
        {
            get { return _ShowInfo_DMXStart; }
            set { SetProperty(ref _ShowInfo_DMXStart, value); }
        }

        private string _ShowInfo_DMXEnd;
        public string ShowInfo_DMXEnd
        {
            get { return _ShowInfo_DMXEnd; }
            set { SetProperty(ref _ShowInfo_DMXEnd, value); }
        }

        private string _ShowInfo_MemUsage;
        public string ShowInfo_MemUsage
        {
            get { return _ShowInfo_MemUsage; }
            set { SetProperty(ref _ShowInfo_MemUsage, value); }
        }

        private string _ShowPreview_status;
        public string ShowPreview_status
        {
            get { return _ShowPreview_status; }
            set { SetProperty(ref _ShowPreview_status, value); }
        }

        #endregion

        #region step info

        private string _StepInfo_StepNameInput;
        public string StepInfo_StepNameInput
        {
            get { return _StepInfo_StepNameInput; }
            set { SetProperty(ref _StepInfo_StepNameInput, value); }
        }

        private string _StepInfo_HoldTime_Input;
        public string StepInfo_HoldTime_Input
        {
            get { return _StepInfo_HoldTime_Input; }
            set { SetProperty(ref _StepInfo_HoldTime_Input, value); }
        }

        private string _StepInfo_FadeTime_Input;
        public string StepInfo_FadeTime_Input
        {
            get { return _StepInfo_FadeTime_Input; }
            set { SetProperty(ref _StepInfo_FadeTime_Input, value); }
        }

        /// <summary>
        /// The StepInfo_CurrentStep texts are filled by List_Sel_ShowStep's setter; the Input
        /// properties above are not.
        /// </summary>
        private string _StepInfo_CurrentStepName;
        public string StepInfo_CurrentStepName
        {
            get { return _StepInfo_CurrentStepName; }
            set { SetProperty(ref _StepInfo_CurrentStepName, value); }
        }

        private string _StepInfo_CurrentStep_HoldTime;
        public string StepInfo_CurrentStep_HoldTime
        {
            get { return _StepInfo_CurrentStep_HoldTime; }
            set { SetProperty(ref _StepInfo_CurrentStep_HoldTime, value); }
        }

        private string _StepInfo_CurrentStep_FadeTime;
        public string StepInfo_CurrentStep_FadeTime
        {
            get { return _StepInfo_CurrentStep_FadeTime; }
            set { SetProperty(ref _StepInfo_CurrentStep_FadeTime, value); }
        }

        #endregion

        #region upload and project summary

        private ObservableCollection<ShowFileInfo> _ArbiterFileList;
        public ObservableCollection<ShowFileInfo> ArbiterFileList
        {
            get { return _ArbiterFileList; }
            set { SetProperty(ref _ArbiterFileList, value); }
        }

        private Show _List_Sel_Show_upload;
        public Show List_Sel_Show_upload
        {
            get { return _List_Sel_Show_upload; }
            set { SetProperty(ref _List_Sel_Show_upload, value); }
        }

        private string _ProjectFittingCount;
        public string ProjectFittingCount
        {
            get { return _ProjectFittingCount; }
            set { SetProperty(ref _ProjectFittingCount, value); }
        }

        private string _ProjectShowCount;
        public string ProjectShowCount
        {
            get { return _ProjectShowCount; }
            set { SetProperty(ref _ProjectShowCount, value); }
        }

        #endregion

        public ViewModel()
        {
            // The collections exist from construction, so the pages can bind before any project is
            // loaded.
            _List_Fittings = new ObservableCollection<FittingDetails>();
            _list_Shows = new ObservableCollection<Show>();
            // This starting step list belongs to no show, and the first show selection replaces
            // it.
            _list_Steps = new ObservableCollection<ShowStep>();
            _FittingControls = new ObservableCollection<UC_FittingControl>();
            _ArbiterFileList = new ObservableCollection<ShowFileInfo>();

            // The fields are set directly, so no selection logic runs during construction.
            _List_Shows_selIdx = -1;
            _List_Steps_selIdx = -1;
        }
    }
}
