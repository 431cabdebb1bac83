/*
 * Presents one waveform's settings as a WPF user control. Its XAML binds to a nested view model
 * that holds each value as a string, flag, colour or index. Typed properties convert to and from
 * those bound values. Code-side setters raise _suppressEvents around each assignment, so UI events
 * triggered by the change do not reach paramChanged. User actions (typing, arrow keys, mouse
 * wheel, colour picking) call paramChanged, which raises WaveformParamsChanged with the control as
 * sender. Text-input handlers block keystrokes whose resulting text would not parse or would fall
 * outside a range, and key and wheel handlers step a value through its typed property before
 * notifying.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace Zenmedex.WND_FunctionGen.User_Controls
{
    public partial class WaveFormParams : UserControl
    {
        /// <summary>
        /// Raised for user edits through paramChanged. It is never null, because the constructor
        /// subscribes a no-op handler, so paramChanged invokes it without a null check.
        /// </summary>
        public event EventHandler WaveformParamsChanged;

        /// <summary>
        /// True only for the span of a typed property setter. paramChanged checks it so that
        /// changes pushed from code are not reported back to listeners as user edits.
        /// </summary>
        bool _suppressEvents = false;
        /// <summary>
        /// Numeric identity is kept here, while the view model holds only its display text.
        /// </summary>
        private int _waveID;

        public bool WaveEnable
        {
            get { return _VM.WaveEnable; }
            set { _suppressEvents = true; _VM.WaveEnable = value; _suppressEvents = false; }
        }
        /// <summary>
        /// Setting 3 stores 3 and shows "Wave 3". The getter returns the stored int, not the label.
        /// </summary>
        public int WaveID // this is waveID 
        {
            get { return _waveID; }
            set { _waveID = value; _suppressEvents = true;  _VM.WaveID = "Wave " + value.ToString(); _suppressEvents = false; }
        }
        /// <summary>
        /// Flags are checked in the order sine, square, triangle, so the first true one wins, and
        /// "Error" comes back when none is set. The setter only sets the matching flag true and
        /// leaves the others as they are; any other string changes nothing.
        /// </summary>
        public string Wavetype
        {
            get { if (_VM.SineWave_sel == true) { return "sine"; } else if (_VM.SquareWave_sel == true) { return "square"; } else if (_VM.TriangleWave_sel == true) { return "triangle"; } else { return "Error"; }; }
            set { _suppressEvents = true; if (value == "sine") { _VM.SineWave_sel = true; } else if (value == "square") { _VM.SquareWave_sel = true; } else if (value == "triangle") { _VM.TriangleWave_sel = true; } ; _suppressEvents = false; }
        }
        /// <summary>
        /// Unparseable text such as "" or a lone "-" reads as 0. The setter writes ToString() in
        /// the current culture, which TryParse reads back in that same culture.
        /// </summary>
        public double MinPer
        {
            get { if (double.TryParse(_VM.minPer, out double minPer)) { return minPer; } return 0; }
            set { _suppressEvents = true; _VM.minPer = value.ToString(); _suppressEvents = false; }
        }
        public double MaxPer 
        { 
            get { if(double.TryParse(_VM.maxPer, out double maxPer)) { return maxPer; } return 0; }
            set { _suppressEvents = true; _VM.maxPer = value.ToString(); _suppressEvents = false; }
        }
        
        /// <summary>
        /// Same string round-trip as MinPer, with no range enforced here.
        /// </summary>
        public double NumWaves 
        { 
            get { if (double.TryParse(_VM.numWaves, out double numWaves)) { return numWaves; } return 0;    }
            set { _suppressEvents = true; _VM.numWaves = value.ToString(); _suppressEvents = false; }
        }
        public double Wavelength 
        { 
            get { if (double.TryParse(_VM.waveLength, out double waveLength)) { return waveLength; } return 0; }
            set { _suppressEvents = true; _VM.waveLength = value.ToString(); _suppressEvents = false; }
        }
        public double WaveShift 
        { 
            get { if (double.TryParse(_VM.waveShift, out double waveShift)) { return waveShift; } return 0; }
            set { _suppressEvents = true; _VM.waveShift = value.ToString(); _suppressEvents = false; }
        }

        /// <summary>
        /// Reads 0 when the text is not an integer. The setter clamps to 1..4, so stepping up from
        /// 4 yields 5, which is stored as 4, and stepping down from 0 yields -1, which is stored as
        /// 1.
        /// </summary>
        public int Channel
        {
            get { if(int.TryParse(_VM.ChSel, out int Ch)) { return Ch; } return 0; }
            set { _suppressEvents = true; int Ch = value; if (Ch < 1) { Ch = 1; } if (Ch > 4) { Ch = 4; } _VM.ChSel = Ch.ToString(); _suppressEvents = false; }
        }

        public Color colour
        {
            get { return _VM.CPcolour; }
            set { _suppressEvents = true; _VM.CPcolour = value; _suppressEvents = false; }
        }

        /// <summary>
        /// 0 shows the colour picker and hides the channel selector; any other value does the
        /// reverse, as handled in VM_WaveformParams.ControlType.
        /// </summary>
        public int ControlType
        {
            get { return _VM.ControlType; }
            set { _suppressEvents = true; _VM.ControlType = value; _suppressEvents = false; }
        }
        
        /// <summary>
        /// Maps MathSelection 0..3 to ADD, SUB, MULTI and GREATER. Other indices read as "ERROR",
        /// and unknown strings leave the selection unchanged.
        /// </summary>
        public string Math
        {
            get { if (_VM.MathSelection == 0) { return "ADD"; } else if (_VM.MathSelection == 1) { return "SUB"; } else if (_VM.MathSelection == 2) { return "MULTI"; } else if (_VM.MathSelection == 3) { return "GREATER"; } return "ERROR";  }
            set { _suppressEvents = true; if(value == "ADD") { _VM.MathSelection = 0; } else if(value == "SUB") { _VM.MathSelection = 1; } else if (value == "MULTI") { _VM.MathSelection = 2; } else if (value == "GREATER") { _VM.MathSelection = 3; } _suppressEvents = false; }
        }



        /// <summary>
        /// Created with the control and used as its DataContext; every typed property reads and
        /// writes through it.
        /// </summary>
        VM_WaveformParams _VM = new VM_WaveformParams();
        public WaveFormParams()
        {
            InitializeComponent();
            this.WaveformParamsChanged += new System.EventHandler(NullEvent);
            // Assigned after InitializeComponent, so the XAML bindings resolve against _VM and
            // show its constructor defaults.
            this.DataContext = _VM;
        }

        void NullEvent(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Shared notifier for all user-driven edits. The incoming routed args are passed on
        /// unchanged, so listeners may receive key, wheel or colour event args. It returns silently
        /// while a typed setter is running.
        /// </summary>
        void paramChanged(object sender, RoutedEventArgs e)
        {
            if (_suppressEvents) { return; }
            WaveformParamsChanged(this, e);
        }

        // Minimum values of waveform

        
        void MinValueCheck(object sender, RoutedEventArgs e)
        {
            // The cast requires this handler to be attached to a text-input event carrying
            // TextCompositionEventArgs; any other args throw InvalidCastException.
            TextBox obj = (TextBox)sender;
            TextCompositionEventArgs ev = (TextCompositionEventArgs)e;

            string txt = obj.Text;
            // Builds the text that would result: the selection is removed and the typed characters
            // are appended at the end. For example, "12" with "2" selected and "5" typed gives
            // "15".
            if (obj.SelectedText != "") { txt = txt.Remove(obj.SelectionStart, obj.SelectionLength); }
            
            double result = 0;
            if(double.TryParse(txt + ev.Text, out result) == false)
            {
                // A lone "-" fails to parse but is let through so a negative number can be
                // started. Any other unparseable input is blocked by marking the event handled.
                if(ev.Text == "-") { return; }
                e.Handled = true;
                return;
            }
            // Keeps typed values within -1000..1000: "100" followed by "0" gives 1000 and is
            // accepted, while "1000" followed by "0" is rejected.
            if (result < -1000 || result > 1000) { e.Handled = true;  return; }
        }

        private void MinValue_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                // Steps by 1, only while below 1000. The increment goes through MinPer's setter
                // with notifications suppressed, so the explicit paramChanged after it is what
                // reports the edit, and it runs even when the bound stops the step.
                if (MinPer < 1000)
                {
                    MinPer += 1;
                }
                this.paramChanged(this, e);
            }
            else if (e.Key == Key.Down)
            {
                if (MinPer > -1000)
                {
                    MinPer -= 1;
                }
                this.paramChanged(this, e);
            }
        }

        private void MinValue_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                if (MinPer < 1000)
                {
                    MinPer += 1;
                }
                this.paramChanged(this, e);
            }
            else if (e.Delta < 0)
            {
                if (MinPer > -1000)
                {
                    MinPer -= 1;
                }
                this.paramChanged(this, e);
            }
            // Marking the wheel event handled keeps it from bubbling to ancestors such as a scroll
            // viewer.
            e.Handled = true;
        }

        // Maximum values of waveform

        void MaxValueCheck(object sender, RoutedEventArgs e)
        {
            // Same rules as MinValueCheck: selection removed, input appended, lone "-" allowed,
            // range -1000..1000.
            TextBox obj = (TextBox)sender;
            TextCompositionEventArgs ev = (TextCompositionEventArgs)e;
            
            string txt = obj.Text;
            if (obj.SelectedText != "") { txt = txt.Remove(obj.SelectionStart, obj.SelectionLength); }

            double result = 0;
            if (double.TryParse(txt + ev.Text, out result) == false)
            {
                if (ev.Text == "-") { return; }
                e.Handled = true;
                return;
            }
            if (result < -1000 || result > 1000) { e.Handled = true; return; }
        }

        /// <summary>
        /// Same stepping as MinValue_KeyUp, applied to MaxPer, with paramChanged raised even at the
        /// bounds.
        /// </summary>
        private void MaxValue_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                if (MaxPer < 1000)
                {
                    MaxPer += 1;
                }
                this.paramChanged(this, e);
            }
            if (e.Key == Key.Down)
            {
                if (MaxPer > -1000)
                {
                    MaxPer -= 1;
                }
                this.paramChanged(this, e);
            }
        }

        private void MaxValue_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                if (MaxPer < 1000)
                {
                    MaxPer += 1;
                }
                this.paramChanged(this, e);
            }
            if (e.Delta < 0)
            {
                if (MaxPer > -1000)
                {
                    MaxPer -= 1;
                }
                this.paramChanged(this, e);
            }
            e.Handled = true;
        }

        // Number of waves

        void NumWavesValueCheck(object sender, RoutedEventArgs e)
        {
            TextBox obj = (TextBox)sender;
            TextCompositionEventArgs ev = (TextCompositionEventArgs)e;  // cast to TextCompositionEventArgs
            double result = 0;
            // Remove is called even with no selection; a zero-length removal leaves the text
            // unchanged. There is no range check and no allowance for a lone "-", so typing a
            // minus sign is blocked here.
            if (double.TryParse(obj.Text.Remove(obj.SelectionStart, obj.SelectionLength) + ev.Text, out result) == false) { e.Handled = true; return; }
        }

        private void NumWavesValue_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                NumWaves += 1;
                this.paramChanged(this, e);
            }
            else if (e.Key == Key.Down)
            {
                // Decrements only while above zero, so stepping down from a whole number stops at
                // 0.
                if(NumWaves > 0) { NumWaves -= 1; }
                this.paramChanged(this, e);
            }
        }

        private void NumWavesValue_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                NumWaves +=1;
                this.paramChanged(this, e);
            }
            else if (e.Delta < 0)
            {
                if(NumWaves > 0) { NumWaves -= 1; }
                this.paramChanged(this, e);
            }
            e.Handled = true;
        }

        // Wavelength

        void WaveLengthValueCheck(object sender, RoutedEventArgs e)
        {
            TextBox obj = (TextBox)sender;
            TextCompositionEventArgs ev = (TextCompositionEventArgs)e;  // cast to TextCompositionEventArgs
            double result = 0;
            if (double.TryParse(obj.Text.Remove(obj.SelectionStart, obj.SelectionLength) + ev.Text, out result) == false) { e.Handled = true; return; }
        }

        private void WaveLengthValue_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                // Steps by 0.25 with no bound in either direction, for example 1 to 1.25 to 1.5.
                Wavelength +=0.25;
                this.paramChanged(this, e);
            }
            else if (e.Key == Key.Down)
            {
                Wavelength -= 0.25;
                this.paramChanged(this, e);
            }
        }

        private void WaveLengthValue_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                Wavelength +=0.25;
                this.paramChanged(this, e);
            }
            else if (e.Delta < 0)
            {
                Wavelength -=0.25;
                this.paramChanged(this, e);
            }
            e.Handled = true;
        }

        // WaveShift

        void WaveShiftValueCheck(object sender, RoutedEventArgs e)
        {
            TextBox obj = (TextBox)sender;
            TextCompositionEventArgs ev = (TextCompositionEventArgs)e;  // cast to TextCompositionEventArgs
            double result = 0;
            // Unlike NumWaves and Wavelength, a lone "-" is let through here so a negative shift
            // can be typed.
            if (double.TryParse(obj.Text.Remove(obj.SelectionStart, obj.SelectionLength) + ev.Text, out result) == false) { if(ev.Text != "-") { e.Handled = true; return; } }
        }

        private void WaveShiftValue_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                WaveShift +=0.25;
                this.paramChanged(this, e);
            }
            else if (e.Key == Key.Down)
            {
                WaveShift -=0.25;
                this.paramChanged(this, e);
            }
        }

        private void WaveShiftValue_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                WaveShift +=0.25;
                this.paramChanged(this, e);
            }
            else if (e.Delta < 0)
            {
                WaveShift -=0.25;
                this.paramChanged(this, e);
            }
            e.Handled = true;
        }

        // channel selection of output.

        void ChannelValueCheck(object sender, RoutedEventArgs e)
        {
            TextBox obj = (TextBox)sender;
            TextCompositionEventArgs ev = (TextCompositionEventArgs)e;  // cast to TextCompositionEventArgs
            
            string txt = obj.Text;
            if (obj.SelectedText != "") { txt = txt.Remove(obj.SelectionStart, obj.SelectionLength); }
            
            int result = 0;
            // Only integers 1..4 are accepted in the resulting text. With "1" present and nothing
            // selected, any further digit makes "1x" and is rejected, so the digit must be
            // selected before a new channel is typed.
            if (int.TryParse(txt + ev.Text, out result) == false) { e.Handled = true; return; }
            if (result < 1 || result > 4) { e.Handled = true; return; }
        }

        private void ChannelValue_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {   
                // Relies on the Channel setter's clamp for the 1..4 bounds; paramChanged is raised
                // even when the clamp leaves the value unchanged.
                Channel += 1;
                this.paramChanged(this, e);
            }
            else if (e.Key == Key.Down)
            {
                Channel -=1;
                this.paramChanged(this, e);
            }
        }

        // Colour of waveform

        private void ColourPickerWaveform_MouseEnter(object sender, MouseEventArgs e)
        {
            // OverrideCursor applies to the whole application until it is reset; the MouseLeave
            // handler restores it with null.
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void ColourPickerWaveform_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        private void ColourPickerWaveform_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            // Reports a picked colour. When the colour property is set from code, _suppressEvents
            // is true for that assignment, so a notification raised synchronously during it is
            // dropped.
            this.paramChanged(this, e);
        }


         /// <summary>
         /// Bindable state for the control. Numeric fields are stored as text and converted by the
         /// outer control's typed properties, and each setter goes through the base class's
         /// SetProperty.
         /// </summary>
         public class VM_WaveformParams : Zenmedex.ViewModelBase
        {
            #region Fields

            private bool _WaveEnable;

            private string _WaveID;

            private bool _SineWave_sel;

            private bool _SquareWave_sel;

            private bool _TriangleWave_sel;

            private string _minPer = "";

            private string _maxPer = "";

            private string _numWaves = "";

            private string _waveLength = "";

            private string _waveShift = "";

            private int _ControlType = 0;
            
            private string _ChSel = "";

            private Visibility _CHSelVisibility;

            private System.Windows.Media.Color _CPcolour;

            private Visibility _CPVisibility;

            private int _MathSelection = 0;

            #endregion

            #region Constructors

            /// <summary>
            /// Defaults are: disabled, sine selected, range 0 to 100, one wave of length 1 with no
            /// shift, channel 1, ADD, magenta, colour picker shown and channel selector hidden,
            /// which matches ControlType 0.
            /// </summary>
            public VM_WaveformParams()
            {
                _WaveEnable = false;
                _WaveID = "WAVE";
                _SineWave_sel = true;
                _SquareWave_sel = false;
                _TriangleWave_sel = false;
                _minPer = "0";
                _maxPer = "100";
                _numWaves = "1";
                _waveLength = "1";
                _waveShift = "0";
                _ChSel = "1";
                _MathSelection = 0;
                _CPcolour = Color.FromRgb(255, 0, 255);
                _CHSelVisibility = Visibility.Collapsed;
                _CPVisibility = Visibility.Visible;
                _ControlType = 0;
            }

            #endregion

            public bool WaveEnable
            {
                get { return _WaveEnable; }
                set { SetProperty(ref _WaveEnable, value); }
            }
            public string WaveID
            {
                get { return _WaveID; }
                set { SetProperty(ref _WaveID, value); }
            }
            public bool SineWave_sel
            {
                get { return _SineWave_sel; }
                set { SetProperty(ref _SineWave_sel, value); }
            }
            public bool SquareWave_sel
            {
                get { return _SquareWave_sel; }
                set { SetProperty(ref _SquareWave_sel, value); }
            }
            public bool TriangleWave_sel
            {
                get { return _TriangleWave_sel; }
                set { SetProperty(ref _TriangleWave_sel, value); }
            }
            public string minPer
            {
                get { return _minPer; }
                set { SetProperty(ref _minPer, value); }
            }

            public string maxPer
            {
                get { return _maxPer; }
                set { SetProperty(ref _maxPer, value); }
            }
            public string numWaves
            {
                get { return _numWaves; }
                set { SetProperty(ref _numWaves, value); }
            }
            public string waveLength
            {
                get { return _waveLength; }
                set { SetProperty(ref _waveLength, value); }
            }
            public string waveShift
            {
                get { return _waveShift; }
                set { SetProperty(ref _waveShift, value); }
            }
            public int ControlType
            {
                get { return _ControlType; }
                // The visibility pair is updated before the type is stored, and it is reassigned
                // on every set, even when the value is unchanged.
                set { if (value == 0) { CHSelVisibility = Visibility.Collapsed; CPVisibility = Visibility.Visible; } else { CHSelVisibility = Visibility.Visible; CPVisibility = Visibility.Collapsed; } SetProperty(ref _ControlType, value); }
            }

            public string ChSel
            {
                get { return _ChSel; }
                set { SetProperty(ref _ChSel, value); }
            }

            public Visibility CHSelVisibility
            {
                get { return _CHSelVisibility; }
                set { SetProperty(ref _CHSelVisibility, value); }
            }

            public System.Windows.Media.Color CPcolour
            {
                get { return _CPcolour; }
                set { SetProperty(ref _CPcolour, value); }
            }

            public Visibility CPVisibility
            {
                get { return _CPVisibility; }
                set { SetProperty(ref _CPVisibility, value); }
            }

            public int MathSelection
            {
                get { return _MathSelection; }
                set { SetProperty(ref _MathSelection, value); }
            }

            /// <summary>
            /// Minimal INotifyPropertyChanged base: OnPropertyChanged raises the event for an
            /// explicit name, and SetProperty raises it for the calling property.
            /// </summary>
            public abstract class ViewModelBase : INotifyPropertyChanged
            {
                public event PropertyChangedEventHandler? PropertyChanged;

                public void OnPropertyChanged(string propertyName)
                {
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                }
                /// <summary>
                /// Compares with the default equality comparer and raises PropertyChanged with the
                /// caller's member name only on a change, returning true in that case. Setting 3
                /// over 3 returns false and notifies nothing.
                /// </summary>
                protected bool SetProperty<T>(ref T field, T newValue, [CallerMemberName] string? propertyName = null)
                {
                    if (EqualityComparer<T>.Default.Equals(field, newValue) == false)
                    {
                        field = newValue;
                        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                        return true;
                    }
                    return false;
                }
            }
        }
    }
}
