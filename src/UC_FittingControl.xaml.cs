/*
 * Builds and manages the panel for one lighting fitting: one UC_DMXchSlider per DMX channel in its
 * footprint, an optional RGB colour picker, an enabled/disabled label and a link checkbox. The
 * constructor copies settings from FittingDetails, and gensliders must run afterwards to create
 * the sliders, size the panel and set its title; both setSliderVals overloads and the event
 * handlers index into the sliders list it fills. slider_values mirrors the channel values and is
 * what the owner sees when FittingControlSliderChanged fires; user edits in the sliders or the
 * picker raise that event, while values pushed in from code do not.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Zenmedex.objects_classes;
using Xceed.Wpf.Toolkit;


namespace Zenmedex
{
    /// <summary>
    /// Interaction logic for UC_FittingControl.xaml
    /// </summary>
    public partial class UC_FittingControl : UserControl
    {

        public event EventHandler FittingControlSliderChanged;
        public event EventHandler FittingControlSettingsChanged;

        public FittingDetails fittingDetails;
        public int ChWidth;
        public int DMXstart;
        public int uid;

        private ObservableCollection<UC_DMXchSlider> sliders = new ObservableCollection<UC_DMXchSlider>();
        private ObservableCollection<string> ChNames = new ObservableCollection<string>();


        /// <summary>
        /// Current value of each channel, indexed 0 to ChWidth-1, kept in step with the sliders by
        /// every path that changes them.
        /// </summary>
        public int[] slider_values;

        public bool linkedEnabled;
        public bool Enabled = true;
        private bool RGBpickerEnabled = false;

        public string chConfig = "";
        private string name = "";

        private bool IsPanelHidden = false;

        public  UC_FittingControl(FittingDetails fittingDetails)
        {
            InitializeComponent();
            
            // Width stays 0 until gensliders measures the sliders and sets it.
            this.Width = 0;
            this.chConfig = fittingDetails.ChConfig;
            this.name = fittingDetails.Name;
            this.ChWidth = fittingDetails.DMXFootprint;
            this.DMXstart = fittingDetails.DMXStart;
            this.slider_values = new int[ChWidth];
            this.fittingDetails = fittingDetails;
            this.uid = fittingDetails.UID;
            foreach(ChannelNameInfo info in fittingDetails.ChannelNameList)
            {
                ChNames.Add(info.Name);
            }
        }

        ~UC_FittingControl()
        {
            sliders = null;
            ChNames = null;
            fittingDetails = null;
        }

        public void Hide(bool hide)
        {
            // A repeated call with the same state does nothing.
            if(IsPanelHidden == hide ) return;
            IsPanelHidden = hide;
            foreach (UC_DMXchSlider slider in sp_ChannelSliders.Children)
            {
                if (hide) slider.Visibility = Visibility.Collapsed;
                else slider.Visibility = Visibility.Visible;
            }
            // Hiding removes the header controls and the slider panel from the grid instead of
            // collapsing them; on restore the Contains checks stop an element from being added
            // twice, which WPF rejects because the element would already have a parent.
            if (hide)
            {
                grd_main.Children.Remove(txt_FittingName);
                grd_main.Children.Remove(txt_chEnabled);
                grd_main.Children.Remove(chkbx_Link);
                grd_main.Children.Remove(cp_rgbColourPicker);
                grd_main.Children.Remove(sp_ChannelSliders);
            }
            else
            {
                if (!grd_main.Children.Contains(txt_FittingName)) grd_main.Children.Add(txt_FittingName);
                if (!grd_main.Children.Contains(txt_chEnabled)) grd_main.Children.Add(txt_chEnabled);
                if (!grd_main.Children.Contains(chkbx_Link)) grd_main.Children.Add(chkbx_Link);
                if (!grd_main.Children.Contains(cp_rgbColourPicker)) grd_main.Children.Add(cp_rgbColourPicker);
                if (!grd_main.Children.Contains(sp_ChannelSliders)) grd_main.Children.Add(sp_ChannelSliders);
            }
        }

        public void EnableDisable(bool enable)
        {
            if (!enable)
            {
                // The label, the Enabled field and fittingDetails.isEnabled are kept in step;
                // unlike a click on the label, this call raises no event.
                txt_chEnabled.Text = "Disabled";
                txt_chEnabled.Foreground = Brushes.Red;
                Enabled = false;
                fittingDetails.isEnabled = false;
            }
            else
            {
                txt_chEnabled.Text = "Enabled";
                Brush brush = new SolidColorBrush(Color.FromRgb(255,221,1)) ;
                txt_chEnabled.Foreground = brush;
                Enabled = true;
                fittingDetails.isEnabled = true;
            }

        }

        public void gensliders()
        {
            double widthSum = 0;

            // Only RGB and RGBW leave the colour picker untouched; every other configuration,
            // known or not, disables and hides it, so later code treats an enabled picker as
            // meaning the first three channels are red, green and blue.
            switch (chConfig)
            {
                case "SC":
                    cp_rgbColourPicker.IsEnabled = false;
                    cp_rgbColourPicker.Visibility = Visibility.Hidden;
                    break;
                case "VW":
                    cp_rgbColourPicker.IsEnabled = false;
                    cp_rgbColourPicker.Visibility = Visibility.Hidden;
                    break;
                case "RGB":
                    RGBpickerEnabled = true;
                    break;
                case "RGBW":
                    RGBpickerEnabled = true;
                    break;
                case "Custom":
                    RGBpickerEnabled = false;
                    cp_rgbColourPicker.IsEnabled = false;
                    cp_rgbColourPicker.Visibility = Visibility.Hidden;
                    break;
                default:
                    cp_rgbColourPicker.IsEnabled = false;
                    cp_rgbColourPicker.Visibility = Visibility.Hidden;
                    break;
            }


            for (int cnt = 0; cnt < ChWidth; cnt++)
            {
                string chname = "";
                // Channels beyond the configured name list get an empty name.
                if(cnt < ChNames.Count) chname += ChNames[cnt];
                // Each slider gets its absolute DMX address and its 0-based position, which
                // slider_DMX_ValChanged later uses to index slider_values.
                UC_DMXchSlider slider = new UC_DMXchSlider(DMXstart + cnt, cnt, chname);

                string tooltip = "DMX:" + (DMXstart + cnt).ToString() + "\n Universe:" + fittingDetails.DMXUniverse.ToString();
                slider.setChToolTip(tooltip);
                slider.DMXSliderChanged += slider_DMX_ValChanged;
                sliders.Add(slider);
                widthSum += slider.Width;
                sp_ChannelSliders.Children.Add(slider);
            }
            // The panel is at least 250 wide; above that it is the sum of the slider widths plus
            // 10, so eight sliders 40 wide give 320 + 10 = 330.
            if (widthSum > 250)
            {
                this.Width = widthSum + 10;
            }
            else
            {
                this.Width = 250;
            }

            this.txt_FittingName.Text = name + " (ID:" + uid.ToString() + ")";
            this.txt_FittingName.ToolTip = name + " (ID:" + uid.ToString() + ")";
        }

        public void setSliderVals(int index, int val)
        {
            // Values outside 0–255 and indexes at or past ChWidth are ignored; SetValue on the
            // slider raises no DMXSliderChanged, so this path does not raise
            // FittingControlSliderChanged.
            if (index >= ChWidth) return;
            if (val >= 256) return;
            if (val <= -1) return;

            slider_values[index] = val;
            
            sliders[index].SetValue(val);

            // The picker is refreshed from channels 0–2 with its own handler detached, so the
            // colour change is not written back into the sliders.
            if(cp_rgbColourPicker.IsEnabled)
            {
                cp_rgbColourPicker.SelectedColorChanged -= cp_rgbColourPicker_SelectedColorChanged;
                cp_rgbColourPicker.SelectedColor = new Color()
                {
                    R = (byte)slider_values[0],
                    G = (byte)slider_values[1],
                    B = (byte)slider_values[2],
                    A = 255
                };
                cp_rgbColourPicker.SelectedColorChanged += cp_rgbColourPicker_SelectedColorChanged;
            }
        }

        public void setSliderVals(byte[] RawVals)
        {
            for (int i = 0; i < ChWidth; i++)
            {
                // RawVals holds universe 1 in its first 512 bytes and any other universe in the
                // next 512, and DMX addresses are 1-based; for DMXstart 10 and universe 2, channel
                // 0 reads RawVals[10 - 1 + 512] = RawVals[521].
                if (fittingDetails.DMXUniverse == 1) 
                    slider_values[i] = RawVals[i + DMXstart -1];
                else
                    slider_values[i] = RawVals[i + DMXstart -1 + 512];
                sliders[i].SetValue(slider_values[i]);
            }

            if (cp_rgbColourPicker.IsEnabled)
            {
                cp_rgbColourPicker.SelectedColorChanged -= cp_rgbColourPicker_SelectedColorChanged;
                cp_rgbColourPicker.SelectedColor = new Color()
                {
                    R = (byte)slider_values[0],
                    G = (byte)slider_values[1],
                    B = (byte)slider_values[2],
                    A = 255
                };
                cp_rgbColourPicker.SelectedColorChanged += cp_rgbColourPicker_SelectedColorChanged;
            }
        }

        private void cp_rgbColourPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            // A picked colour is written into the first three sliders silently, read back into
            // slider_values, and announced once to the owner.
            Color color = (Color)cp_rgbColourPicker.SelectedColor;
            sliders[0].SetValue(color.R);
            sliders[1].SetValue(color.G);
            sliders[2].SetValue(color.B);

            slider_values[0] = sliders[0].GetValue();
            slider_values[1] = sliders[1].GetValue();
            slider_values[2] = sliders[2].GetValue();

            if (FittingControlSliderChanged != null)
            {
                FittingControlSliderChanged(this, EventArgs.Empty);
            }
        }

        private void slider_DMX_ValChanged(object sender, EventArgs e)
        {
            UC_DMXchSlider slider = (UC_DMXchSlider)sender;

            // The slider's index from gensliders selects the slot to update.
            slider_values[slider.GetIndex()] = slider.GetValue();

            // Same detach, set and reattach pattern as setSliderVals, so the picker follows the
            // sliders without echoing back into them.
            if(cp_rgbColourPicker.IsEnabled)
            {
                Color color = new();
                color.R = (byte)slider_values[0];
                color.G = (byte)slider_values[1];
                color.B = (byte)slider_values[2];
                color.A = 255;
                cp_rgbColourPicker.SelectedColorChanged -= cp_rgbColourPicker_SelectedColorChanged;
                cp_rgbColourPicker.SelectedColor = color;
                cp_rgbColourPicker.SelectedColorChanged += cp_rgbColourPicker_SelectedColorChanged;
            }

            if (FittingControlSliderChanged != null)
            {
                FittingControlSliderChanged(this, EventArgs.Empty);
            }
        }

        

        private void chkbx_Enabled_Click(object sender, RoutedEventArgs e)
        {
            // Copying the handler to a local before the null check keeps the check and the call on
            // the same delegate.
            var Event = FittingControlSettingsChanged;

            if (Event != null)
            {
                Event(this, EventArgs.Empty);
            }

            return;
        }

        private void txt_chEnabled_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The current label text decides the new state, so each click toggles it; unlike
            // EnableDisable, this path notifies the owner.
            if (txt_chEnabled.Text == "Enabled")
            {
                txt_chEnabled.Text = "Disabled";
                txt_chEnabled.Foreground = Brushes.Red;
                Enabled = false;
                fittingDetails.isEnabled = false;
            }
            else
            {
                txt_chEnabled.Text = "Enabled";
                Brush brush = new SolidColorBrush(Color.FromRgb(255, 221, 1));
                txt_chEnabled.Foreground = brush;
                Enabled = true;
                fittingDetails.isEnabled = true;
            }

            if (FittingControlSettingsChanged != null)
            {
                FittingControlSettingsChanged(this, EventArgs.Empty);
            }
        }

        private void chkbx_Link_Click(object sender, RoutedEventArgs e)
        {
            // An indeterminate (null) IsChecked counts as unlinked.
            if(chkbx_Link.IsChecked == true)
            {
                linkedEnabled = true;
            }
            else
            {
                linkedEnabled = false;
            }

            return;
        }
    }
}
