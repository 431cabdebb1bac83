/*
 * Turns up to four wave rows into show steps for the selected show. The rows, fitting selection
 * and text inputs live in the shared FG_VM and outlast the window, which only hosts the rows while
 * open and redraws a preview plot when a row, the show length text or the canvas size changes.
 * Generate samples each enabled row for each selected fitting, writes the channel values into a
 * block of new steps, inserts that block into the show and renumbers every step. Presets go
 * through a WavePresets instance.
 */
using Zenmedex.Dialogs;
using Zenmedex.objects_classes;
using Zenmedex.WND_FunctionGen.Dialogs;
using Zenmedex.WND_FunctionGen.User_Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Zenmedex.WND_FunctionGen
{
    /// <summary>
    /// Interaction logic for FunctionGen.xaml
    /// </summary>
    public partial class FunctionGen : Window
    {
        /// <summary>
        /// Shared by every FunctionGen window, so earlier inputs and rows reappear when the window
        /// reopens.
        /// </summary>
        FunctionGen_VM FG_VM = GlobalSettings.FG_VM;
        WavePresets wavePresets = new WavePresets();

        public FunctionGen()
        {
            InitializeComponent();
            this.DataContext = FG_VM;
            FG_VM.List_Fittings = GlobalSettings.viewModel.List_Fittings;
            FG_VM.List_selectedFittings = new List<FittingDetails>();
            // Rows are made only on the first opening; later windows reuse them.
            if (FG_VM.WavesParamsList.Count == 0)
            {
                for (int i = 1; i <= 4; i++)
                    FG_VM.WavesParamsList.Add(new WaveFormParams { WaveID = i });
            }
            wavePresets.listPresets();
        }

        // the rows live in FG_VM (they keep their settings); a shown window hosts them until it closes
        // (ShowsCreation may construct a window that it never shows)
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (WaveFormParams row in FG_VM.WavesParamsList)
            {
                row.WaveformParamsChanged += row_WaveformParamsChanged;
                sp_Waves.Children.Add(row);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            foreach (WaveFormParams row in FG_VM.WavesParamsList)
                row.WaveformParamsChanged -= row_WaveformParamsChanged;
            // Clearing releases the rows from this panel; a WPF element can have only one parent,
            // so the next window could not add them otherwise.
            sp_Waves.Children.Clear();
        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                if (e.ClickCount != 2)
                    DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void lb_Fittings_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FG_VM.List_selectedFittings = lb_Fittings.SelectedItems.Cast<FittingDetails>().ToList();
        }

        #region Plot

        private void row_WaveformParamsChanged(object sender, EventArgs e)
        {
            drawPlot();
        }

        private void tb_Plot_TextChanged(object sender, TextChangedEventArgs e)
        {
            drawPlot();
        }

        private void cv_Plot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            drawPlot();
        }

        // one line per enabled wave, in its colour, over ShowLength; value 1 (100%) at the top
        private void drawPlot()
        {
            cv_Plot.Children.Clear();
            double width = cv_Plot.ActualWidth;
            double height = cv_Plot.ActualHeight;
            // The canvas is already cleared, so an unparsable, zero or negative show length, or a
            // canvas under one pixel wide, leaves the plot empty.
            if (!double.TryParse(FG_VM.ShowLength, out double showLength) || showLength <= 0 || width < 1)
                return;
            foreach (WaveFormParams row in FG_VM.WavesParamsList)
            {
                if (!row.WaveEnable)
                    continue;
                Waveform wave = makeWave(row, row.WaveShift, 1, showLength); // waveformPoint does not use the sample time
                Polyline line = new Polyline { Stroke = new SolidColorBrush(row.colour), StrokeThickness = 2 };
                // One point per pixel column, with column x sampling time x * showLength / width:
                // width 400 and ShowLength 10 put 5 s at column 200, and a value of 0.25 on a
                // 200-high canvas is drawn at y = 150.
                for (int x = 0; x <= (int)width; x++)
                    line.Points.Add(new Point(x, height * (1 - wave.waveformPoint(x * showLength / width))));
                cv_Plot.Children.Add(line);
            }
        }

        #endregion

        #region Generate

        private static Waveform makeWave(WaveFormParams row, double shift_s, double stepLength, double showLength)
        {
            return new Waveform(row.WaveEnable, row.Wavetype, row.MinPer, row.MaxPer, stepLength, row.NumWaves,
                row.Wavelength, shift_s, showLength, row.Channel, row.colour, row.ControlType, row.Math);
        }

        // enters the wave's values (times scale) into channel ch through the wave's performMath
        private static void applyWave(Waveform[] channels, int ch, Waveform wave, double scale)
        {
            // A channel outside the fitting's footprint is skipped, so a wave aimed at channel 5
            // of a three-channel fitting has no effect.
            if (ch < 0 || ch >= channels.Length)
                return;
            // Values are combined in place: each wave hands the channel's current value and its
            // own scaled value to its performMath, so waves on one channel combine in row order.
            double[] vals = channels[ch].Raw_Vals;
            for (int i = 0; i < vals.Length; i++)
                vals[i] = wave.performMath(vals[i], wave.Raw_Vals[i] * scale);
        }

        private void btn_Generate_Click(object sender, RoutedEventArgs e)
        {
            Show show = GlobalSettings.viewModel.List_Sel_Show;
            if (show == null)
            {
                InfoMessage.Show("No Show Selected", "Error!");
                return;
            }
            // A zero or negative step length is refused because the show length is divided by it
            // below; the show length and spacing only have to parse.
            if (!double.TryParse(FG_VM.StepLength, out double stepLength) || stepLength <= 0
                || !double.TryParse(FG_VM.ShowLength, out double showLength)
                || !double.TryParse(FG_VM.FittingSpacing, out double spacing))
            {
                InfoMessage.Show("Step Length, Show Length and Fitting Spacing must be numbers", "Error");
                return;
            }
            int insertAt = show.showSteps.Count;
            if (!string.IsNullOrWhiteSpace(FG_VM.sceneOffsetLocation))
            {
                if (!int.TryParse(FG_VM.sceneOffsetLocation, out int loc))
                {
                    InfoMessage.Show("Insert at Step must be a step number", "Error");
                    return;
                }
                // Clamped into the existing steps: with 3 steps, 10 inserts at index 3 (appends)
                // and -2 inserts at index 0.
                insertAt = Math.Max(0, Math.Min(loc, insertAt));
            }

            // A whole number of steps: ShowLength 10 gives 20 steps at StepLength 0.5, and 3 at
            // StepLength 3 (3.33 rounds to 3); a negative show length gives none, so nothing is
            // inserted.
            int numSamples = (int)Math.Round(showLength / stepLength);
            List<ShowStep> steps = new List<ShowStep>();
            for (int i = 0; i < numSamples; i++)
            {
                ShowStep step = new ShowStep(show.DmxFootprint, 0);
                step.setName(FG_VM.sceneName);
                step.setWait(stepLength);
                step.setFade(0);
                steps.Add(step);
            }

            // k is the fitting's position in the selection, and each later fitting's waves get an
            // extra shift of k * spacing * StepLength: with FittingSpacing 2 and StepLength 0.5,
            // the third fitting (k = 2) gets an extra 2 s.
            for (int k = 0; k < FG_VM.List_selectedFittings.Count; k++)
            {
                FittingDetails fitting = FG_VM.List_selectedFittings[k];
                Waveform[] channels = new Waveform[fitting.DMXFootprint];
                for (int c = 0; c < channels.Length; c++)
                {
                    channels[c] = new Waveform(stepLength, showLength);
                    channels[c].MakeBaseWaveform();
                }
                foreach (WaveFormParams row in FG_VM.WavesParamsList)
                {
                    if (!row.WaveEnable)
                        continue;
                    Waveform wave = makeWave(row, row.WaveShift + k * spacing * stepLength, stepLength, showLength);
                    wave.Make();
                    Color col = wave.colour;
                    // ControlType 1 drives the row's own channel, numbered from 1 (Channel 1 is
                    // index 0); any other type drives channels by the row's colour.
                    if (wave.ControlType == 1)
                    {
                        applyWave(channels, wave.Channel - 1, wave, 1);
                    }
                    else if (fitting.ChConfig == "RGB" || fitting.ChConfig == "RGBW")
                    {
                        // Colour fittings split the wave over their first three channels: orange
                        // (255, 128, 0) sends the full wave to red, about half to green and none
                        // to blue; an RGBW fitting's fourth channel is not written here.
                        applyWave(channels, 0, wave, col.R / 255.0);
                        applyWave(channels, 1, wave, col.G / 255.0);
                        applyWave(channels, 2, wave, col.B / 255.0);
                    }
                    else // brightness of the colour: its largest component
                    {
                        // For example, (64, 200, 10) scales the wave by 200/255, about 0.78, into
                        // the first channel.
                        applyWave(channels, 0, wave, Math.Max(col.R, Math.Max(col.G, col.B)) / 255.0);
                    }
                }
                // Offset into RawChVals, 512 per universe: universe 1 at start 1 gives 0, and
                // universe 2 at start 10 gives 521.
                int chStart = 512 * (fitting.DMXUniverse - 1) + fitting.DMXStart - 1;
                for (int i = 0; i < numSamples; i++)
                    for (int c = 0; c < channels.Length; c++)
                        steps[i].RawChVals[chStart + c] = channels[c].DMX_Vals(i);
            }

            for (int i = 0; i < steps.Count; i++)
                show.showSteps.Insert(insertAt + i, steps[i]);
            // Insertion moves every later step, so all steps are renumbered from 0.
            int stepIdx = 0;
            foreach (ShowStep step in show.showSteps)
            {
                step.setStepIdx(stepIdx);
                stepIdx++;
            }
            CollectionViewSource.GetDefaultView(show.showSteps).Refresh(); // the step list shows the new numbers

            // ShowLengthSeconds writes its text into ShowLength: show it here and keep the input
            string showLengthInput = FG_VM.ShowLength;
            // The rounded step count decides the reported length: 10 s at 3 s steps reports 9.
            FG_VM.ShowLengthSeconds = numSamples * stepLength;
            tbk_GeneratedLength.Text = "Generated: " + FG_VM.ShowLength;
            FG_VM.ShowLength = showLengthInput;
        }

        #endregion

        #region Presets

        private void btn_LoadPreset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A missing file or a bad attribute throws, and rows read before the failure keep
                // their new values.
                wavePresets.loadPreset();
            }
            catch (Exception)
            {
                InfoMessage.Show("Failed To load preset", "Error");
            }
            drawPlot();
        }

        private void btn_SavePreset_Click(object sender, RoutedEventArgs e)
        {
            FuncGen_SavePreset savePreset = new FuncGen_SavePreset();
            savePreset.Owner = this;
            savePreset.wavePresets = wavePresets;
            savePreset.ShowDialog();
            wavePresets.listPresets();
        }

        #endregion
    }
}
