/*
 * Colours each fitting's node on the fitting map from one frame of channel values. While stopped,
 * it follows the step selected in the main view model through that model's PropertyChanged event.
 * Play captures the selected show, and a DispatcherTimer ticking once per UDP_Liveview frame time
 * advances a step index and tick count through UDP_Liveview.NextFrame, colouring each frame that
 * PlaybackFrame returns. Stop returns to the selected step, and closing stops the timer and
 * unsubscribes. The background image path and opacity are kept in the project file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Zenmedex.Dialogs;
using Zenmedex.objects_classes;
using Zenmedex.Utilities;
using Zenmedex.WND_PreviewPlayback.objects_classes;

namespace Zenmedex.WND_PreviewPlayback
{
    /// <summary>
    /// Interaction logic for PreviewPlayback.xaml
    /// </summary>
    public partial class PreviewPlayback : Window
    {
        private DispatcherTimer _playTimer;
        /// <summary>
        /// The show captured at Play; later selection changes do not switch the playing show.
        /// </summary>
        private Show _playShow;
        /// <summary>
        /// The playback position, advanced together by NextFrame through ref.
        /// </summary>
        private int _stepIdx;
        private int _tick;

        public PreviewPlayback()
        {
            InitializeComponent();
            // the project holds the map's own nodes (as it does the image's), so SaveProject writes the positions shown
            GlobalSettings.projectFile.fittingMapNodes = new List<MapNode>(GlobalSettings.PP_VM.fittingNodes);
            sl_ImageOpacity.Value = GlobalSettings.projectFile.ProjectPreview_BackgroundImageNode.Opacity;

            _playTimer = new DispatcherTimer();
            // One tick per UDP_Liveview frame time.
            _playTimer.Interval = TimeSpan.FromMilliseconds(UDP_Liveview.FrameTime_ms);
            _playTimer.Tick += playTimer_Tick;

            // The global view model outlives this window; Window_Closing removes this handler.
            GlobalSettings.viewModel.PropertyChanged += viewModel_PropertyChanged;
            ShowSelectedStep();
        }

        // While not playing, the map shows the step selected in ShowsCreation
        private void viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // While playing, selection changes are ignored so that they do not overwrite frames.
            if (e.PropertyName == "List_Sel_ShowStep" && !_playTimer.IsEnabled)
                ShowSelectedStep();
        }

        private void ShowSelectedStep()
        {
            // With no step selected, the map keeps its colours.
            if (GlobalSettings.viewModel.List_Sel_ShowStep != null)
                SetFittingColours(GlobalSettings.viewModel.List_Sel_ShowStep.RawChVals);
        }

        //==================================================================
        //Colour each fitting's node from its channel values (RawChVals layout)
        //==================================================================
        private void SetFittingColours(byte[] chVals)
        {
            foreach (FittingDetails fd in GlobalSettings.viewModel.List_Fittings)
            {
                // Only universe 2 adds an offset: DMXStart 10 reads index 9 in universe 1 and
                // index 521 in universe 2.
                int ch = fd.DMXStart - 1;
                if (fd.DMXUniverse == 2)
                    ch += 512;

                Color colour;
                switch (fd.ChConfig)
                {
                    case "VW":
                        byte dim = chVals[ch];
                        byte vw = chVals[ch + 1];
                        // Each component of the VW colour is scaled by the dim channel: a
                        // component of 200 at dim 128 gives about 100.
                        colour = Color.FromRgb((byte)(CCTColour.GetCCT_VW(vw, 0) * dim / 255),
                                               (byte)(CCTColour.GetCCT_VW(vw, 1) * dim / 255),
                                               (byte)(CCTColour.GetCCT_VW(vw, 2) * dim / 255));
                        break;
                    case "RGB":
                        colour = Color.FromRgb(chVals[ch], chVals[ch + 1], chVals[ch + 2]);
                        break;
                    case "RGBW":
                        int w = chVals[ch + 3];
                        // White is added to each component and capped at 255: red 200 with white
                        // 100 gives 255.
                        colour = Color.FromRgb((byte)Math.Min(255, chVals[ch] + w),
                                               (byte)Math.Min(255, chVals[ch + 1] + w),
                                               (byte)Math.Min(255, chVals[ch + 2] + w));
                        break;
                    default: //"SC" and "Custom": a grey of the dim channel
                        colour = Color.FromRgb(chVals[ch], chVals[ch], chVals[ch]);
                        break;
                }
                fittingMap.SetFittingColour(fd.UID, colour);
            }
        }

        private void btn_Play_Click(object sender, RoutedEventArgs e)
        {
            _playShow = GlobalSettings.viewModel.List_Sel_Show;
            if (_playShow == null || _playShow.showSteps.Count < 1)
            {
                InfoMessage.Show("No steps to preview", "Error!");
                return;
            }
            _stepIdx = 0;
            _tick = 0;
            // The first frame shows at once instead of waiting one timer interval.
            SetFittingColours(UDP_Liveview.PlaybackFrame(_playShow, _stepIdx, _tick));
            _playTimer.Start();
        }

        private void playTimer_Tick(object sender, EventArgs e)
        {
            if (_playShow.showSteps == null || _playShow.showSteps.Count == 0)   // show deleted, or its steps
                return;
            if (_stepIdx >= _playShow.showSteps.Count)                            // steps deleted while playing
            {
                _stepIdx = 0;
                _tick = 0;
            }
            // Steps the position first, then colours that frame.
            UDP_Liveview.NextFrame(_playShow, ref _stepIdx, ref _tick);
            SetFittingColours(UDP_Liveview.PlaybackFrame(_playShow, _stepIdx, _tick));
        }

        private void btn_Stop_Click(object sender, RoutedEventArgs e)
        {
            _playTimer.Stop();
            // After stopping, the map goes back to the selected step.
            ShowSelectedStep();
        }

        private void btn_OpenImage_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "Image Files|*.png;*.jpg;*.jpeg;*.bmp;*.gif";
            if (openFileDialog.ShowDialog() == true)
            {
                GlobalSettings.projectFile.ProjectPreview_BackgroundImageLocation = openFileDialog.FileName;
                fittingMap.SetBackgroundImage(openFileDialog.FileName);
                // The slider takes whatever opacity the project's image node has after the new
                // image loads.
                sl_ImageOpacity.Value = GlobalSettings.projectFile.ProjectPreview_BackgroundImageNode.Opacity;
            }
        }

        private void btn_RemoveImage_Click(object sender, RoutedEventArgs e)
        {
            fittingMap.RemoveBackgroundImage();
            GlobalSettings.projectFile.ProjectPreview_BackgroundImageLocation = "";
        }

        private void sl_ImageOpacity_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            fittingMap.SetBackgroundImageOpacity(sl_ImageOpacity.Value);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Stops the shared view model from calling into the closed window.
            _playTimer.Stop();
            GlobalSettings.viewModel.PropertyChanged -= viewModel_PropertyChanged;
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
    }
}
