/*
 * Holds the bindable state of a show upload dialog: the stored and detected show lists, the chosen
 * show, a directory, the upload button caption and an overwrite visibility string. Each property
 * setter passes its value to SetProperty from the Zenmedex.ViewModelBase base class. The class
 * also nests its own abstract ViewModelBase implementing INotifyPropertyChanged, which this view
 * model does not derive from.
 */
using Zenmedex.objects_classes;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Zenmedex.Dialogs
{
    public class CustomShowUpload_VM : Zenmedex.ViewModelBase
    {
        private Show _ShowSelected;
        private string _ShowDir;
        /// <summary>
        /// Both collections start empty rather than null, so bound lists show nothing until items
        /// are added or the collection is replaced.
        /// </summary>
        private ObservableCollection<ShowFileInfo> _ArbiterStoredShows = new ObservableCollection<ShowFileInfo>();
        private ObservableCollection<Show> _DetectedShows = new ObservableCollection<Show>();
        /// <summary>
        /// Initial texts; ShowSelected and ShowDir start null.
        /// </summary>
        private string _UploadBtnContent = "Upload Show";
        private string _OverwriteVisibility = "hidden";


        public CustomShowUpload_VM()
        {
           
        }

        public ObservableCollection<ShowFileInfo> ArbiterStoredShows
        {
            get
            {
                return _ArbiterStoredShows;
            }
            set
            {
                SetProperty(ref _ArbiterStoredShows, value);
            }
        }
        public ObservableCollection<Show> DetectedShows
        {
            get
            {
                return _DetectedShows;
            }
            set
            {
                SetProperty(ref _DetectedShows, value);
            }
        }

        public Show ShowSelected
        {
            get
            {
                return _ShowSelected;
            }
            set
            {
                SetProperty(ref _ShowSelected, value);
            }
        }

        public string ShowDir
        {
            get
            {
                return _ShowDir;
            }
            set
            {
                SetProperty(ref _ShowDir, value);
            }
        }

        public string UploadBtnContent
        {
            get
            {
                return _UploadBtnContent;
            }
            set
            {
                SetProperty(ref _UploadBtnContent, value);
            }
        }
        public string OverwriteVisibility
        {
            get
            {
                return _OverwriteVisibility;
            }
            set
            {
                SetProperty(ref _OverwriteVisibility, value);
            }
        }

        public abstract class ViewModelBase : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            protected ViewModelBase()
            {
            }

            /// <summary>
            /// Raises PropertyChanged even when nothing changed, unlike SetProperty below.
            /// </summary>
            public void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// Compares with the default equality comparer for T, and only on a change stores the
            /// value, raises PropertyChanged with the caller's member name and returns true.
            /// Setting the same string twice raises the event once, and the second call returns
            /// false.
            /// </summary>
            protected bool SetProperty<T>(ref T field, T newValue, [CallerMemberName] string propertyName = null)
            {
                if (!EqualityComparer<T>.Default.Equals(field, newValue))
                {
                    field = newValue;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                    return true;
                }
                return false;
            }
        }

    }
}
