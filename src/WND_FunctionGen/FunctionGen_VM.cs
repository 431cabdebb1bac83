/*
 * Holds the bindable state for a function-generator window: a fittings list and the selected
 * fittings, fitting spacing, preset names, wave parameter rows, step and show lengths, and a scene
 * name and offset. Every settable property stores its value through the base class's SetProperty.
 * Two setters also push changes onward: EnableAdvanceControls sets WaveGridVisibility, and
 * ChannelWaves rewrites ControlType on each row in WavesParamsList. ShowLengthSeconds can only be
 * written, and it turns a count of seconds into the ShowLength text.
 */
using Zenmedex.objects_classes;
using Zenmedex.WND_FunctionGen.User_Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Zenmedex.WND_FunctionGen
{
   
    public class FunctionGen_VM : ViewModelBase
    {

        #region fitting summary

        /// <summary>
        /// The constructor never creates this collection, so it stays null until something assigns
        /// it.
        /// </summary>
        private ObservableCollection<FittingDetails> _List_Fittings;
        public ObservableCollection<FittingDetails> List_Fittings
        {
            get { return _List_Fittings; }
            set { SetProperty(ref _List_Fittings, value); }
        }

        /// <summary>
        /// This is a plain List, so only replacing the whole list raises a change notification;
        /// adding to it or removing from it is not observed by bindings.
        /// </summary>
        private List<FittingDetails> _List_selectedFittings;
        public List<FittingDetails> List_selectedFittings
        {
            get { return _List_selectedFittings; }
            set { SetProperty(ref _List_selectedFittings, value); }
        }

        /// <summary>
        /// Kept as text for binding, with "1" as the starting value.
        /// </summary>
        private string _FittingSpacing;
        public string FittingSpacing
        {
            get { return _FittingSpacing; }
            set { SetProperty(ref _FittingSpacing, value); }
        }


        private ObservableCollection<string> _List_PresetNames;
        public ObservableCollection<string> List_PresetNames
        {
            get { return _List_PresetNames; }
            set { SetProperty(ref _List_PresetNames, value); }
        }

        private int _PresetSelectedIndex;
        public int PresetSelectedIndex
        {
            get { return _PresetSelectedIndex; }
            set { SetProperty(ref _PresetSelectedIndex, value); }
        }


        private bool _EnableAdvanceControls;
        public bool EnableAdvanceControls
        {
            get
            {
                return _EnableAdvanceControls;
            }
            // SetProperty runs first so the field already holds the new value when it is tested.
            // Hidden keeps the grid's layout space in WPF, whereas Collapsed would free it.
            set
            {
                SetProperty(ref _EnableAdvanceControls, value);

                if (_EnableAdvanceControls)
                {
                    WaveGridVisibility = Visibility.Visible;
                }
                else
                {
                    WaveGridVisibility = Visibility.Hidden;
                }
            }
        }

        
        private Visibility _WaveGridVisibility;
        public Visibility WaveGridVisibility
        {
            get { return _WaveGridVisibility; }
            set { SetProperty(ref _WaveGridVisibility, value); }
        }

        private ObservableCollection<WaveFormParams> _WavesParamsList;
        public ObservableCollection<WaveFormParams> WavesParamsList
        {
            get { return _WavesParamsList; }
            set { SetProperty(ref _WavesParamsList, value); }
        }

        // every wave row's ControlType: true drives a channel through the row's math (1), false the picked colour (0)
        private bool _ChannelWaves;
        public bool ChannelWaves
        {
            get { return _ChannelWaves; }
            // Expects WavesParamsList to be non-null; the constructor supplies an empty
            // collection, but assigning null to WavesParamsList would make this loop throw.
            set
            {
                SetProperty(ref _ChannelWaves, value);
                foreach (WaveFormParams row in WavesParamsList)
                    row.ControlType = value ? 1 : 0;
            }
        }


        private string _StepLength;
        public string StepLength
        {
            get { return _StepLength; }
            set { SetProperty(ref _StepLength, value); }
        }

        private string _ShowLength;
        public string ShowLength
        {
            get { return _ShowLength; }
            set { SetProperty(ref _ShowLength, value); }
        }

        /// <summary>
        /// Splits by truncating casts, so 3725.5 gives hrs 1, mins (125.5 / 60) = 2 and secs 5.5,
        /// shown as "1 hrs 2 mins 5.5 secs". Seconds are rounded to 3 decimals.
        /// </summary>
        public double ShowLengthSeconds
        {
            set
            {
                int hrs = (int)(value / 3600);
                int mins = (int)((value - (hrs * 3600)) / 60);

                double secs = value - (hrs * 3600) - (mins * 60);

                ShowLength = hrs + " hrs " + mins + " mins " + Math.Round(secs, 3) + " secs";
            }
        }

        private string _sceneName;
        public string sceneName
        {
            get { return _sceneName; }
            set { SetProperty(ref _sceneName, value); }
        }

        private string _sceneOffsetLocation;
        public string sceneOffsetLocation
        {
            get { return _sceneOffsetLocation; }
            set { SetProperty(ref _sceneOffsetLocation, value); }
        }


        #endregion

        /// <summary>
        /// Backing fields are assigned directly, so neither SetProperty nor the
        /// EnableAdvanceControls setter runs. For that reason WaveGridVisibility is set here
        /// explicitly to match the final enabled state.
        /// </summary>
        public FunctionGen_VM()
        {
            _StepLength = "0.025";
            _ShowLength = "10";

            _FittingSpacing = "1";

            _EnableAdvanceControls = false;
            _WavesParamsList = new ObservableCollection<WaveFormParams>();

            _List_PresetNames = new ObservableCollection<string>();

            _List_selectedFittings = new List<FittingDetails>();

            _EnableAdvanceControls = true;


            _WaveGridVisibility = Visibility.Visible;
        }
    }
}
