/*
 * Shows one DMX channel as a slider with a name label, a raw 0–255 readout and a percentage
 * readout, all fed through the nested view model set as DataContext. Code sets values through
 * SetValue, which updates the view model without raising DMXSliderChanged. When the user moves the
 * slider, the ValueChanged handler refreshes both readouts and raises DMXSliderChanged, and the
 * owner reads the result back with GetValue, GetIndex and GetDMXCh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Xceed.Wpf.Toolkit;

namespace Zenmedex
{
    /// <summary>
    /// Interaction logic for UC_DMXchSlider.xaml
    /// </summary>
    public partial class UC_DMXchSlider : UserControl
    {
        public event EventHandler? DMXSliderChanged;

        public VM_DMXchSlider _VM = new VM_DMXchSlider();
        private bool eventsEnabled = true;

        private int DMXChannel;
        private int index;

        private bool TransparentSlider;

        /// <summary>
        /// Lookup tables indexed by DMX value 0–255, filled only by the three-argument constructor,
        /// so SetValue can pick ready-made strings instead of formatting each time.
        /// </summary>
        private string[] DMXVAl_strings = new string[256];
        private string[] DMXPercent_strings = new string[256];

        public UC_DMXchSlider()
        {
            InitializeComponent();
            DataContext = _VM;
        }

        public UC_DMXchSlider(int DMXChannel, int index,  string ChName)
        {
            this.index = index;
            this.DMXChannel = DMXChannel;

            InitializeComponent();
            DataContext = _VM;
            setChName(ChName);

            // The percent divides by 255.0 after an integer multiply, so 128 gives 12800/255.0 =
            // 50.196, shown as "50.2%", and 255 gives "100.0%".
            for (int cnt = 0; cnt < 256; cnt++)
            {
                DMXVAl_strings[cnt] = cnt.ToString();
                DMXPercent_strings[cnt] = (cnt*100/ 255.0).ToString("0.0") + "%";
            }

        }

        public void SetValue(int val)
        {
            // Values outside 0–255 are dropped silently, which also keeps the table lookups below
            // in range.
            if(val <0 )
                return;
            if(val > 255)
                return;
            // The handler is detached while the view model changes, so any slider movement caused
            // by this update does not raise DMXSliderChanged; values set from code stay silent.
            sldr_chSlider.ValueChanged -= sldr_chSlider_ValueChanged;
            _VM.SliderValue = val;
            _VM.SliderPercent = DMXPercent_strings[val];
            _VM.SliderDMXValue = DMXVAl_strings[val];
            sldr_chSlider.ValueChanged += sldr_chSlider_ValueChanged;
        }

        public int GetValue()
        {
            // Reads the slider control itself, not the view model, and truncates its double value
            // toward zero.
            return (int)sldr_chSlider.Value;
        }

        public int GetIndex()
        {
            return index;
        }

        public int GetDMXCh()
        {
            return DMXChannel;
        }

        private void sldr_chSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider slider = sender as Slider;
            // Here the readouts are formatted from the live double value rather than taken from
            // the lookup tables.
            _VM.SliderPercent = (slider.Value*100.0 / 255.0).ToString("0.0") +"%";
            _VM.SliderDMXValue = slider.Value.ToString();

            // The owner is notified only when a handler is attached and eventsEnabled is true.
            if(DMXSliderChanged == null) return;
            if(eventsEnabled)
            {
                DMXSliderChanged(this, EventArgs.Empty);
            }
            
        }

        public void setChName(string name)
        {
            txt_ChName.Text = name;
        }

        public void setChToolTip(string name)
        {
            System.Windows.Controls.ToolTip toolTip = new System.Windows.Controls.ToolTip();
            toolTip.Content = name;
            txt_ChName.ToolTip = toolTip;
        }


        /// <summary>
        /// Holds the slider position and its two text readouts; each setter stores its value
        /// through SetProperty from ViewModelBase.
        /// </summary>
        public class VM_DMXchSlider : Zenmedex.ViewModelBase
        {
            //Slider Value
            private int _SliderValue;
            public int SliderValue
            {
                get { return _SliderValue; }
                set { SetProperty(ref _SliderValue, value); }
            }
            //Slider DMX Value
            private string _SliderDMXValue;
            public string SliderDMXValue
            {
                get { return _SliderDMXValue; }
                set { SetProperty(ref _SliderDMXValue, value); }
            }
            //Slider Percent
            private string _SliderPercent;
            public string SliderPercent
            {
                get { return _SliderPercent; }
                set { SetProperty(ref _SliderPercent, value); }
            }

        }
    }
}
