/*
 * Edits lighting shows as ordered lists of steps, where each step holds one byte per DMX channel
 * and the values are set through one slider control per fitting. All handlers share the global
 * view model, which holds the shows, the selected show and step, the selection indexes and the
 * summary strings the page binds to. Page_Loaded builds the fitting controls. Moving a slider goes
 * through UC_FittingControl_changed into SyncFittingControls2ShowStep, which writes the selected
 * step's RawChVals, and selecting a step pushes RawChVals back into the sliders. After fitting
 * enables or the selected show change, the show's channel range, its 16-channel data-block count
 * and its run time are recomputed. Step index numbers are rewritten after every insert, move or
 * delete, and the live-view handlers pass the selected show and step to a UDP live-view object and
 * follow its step changes.
 */
using Zenmedex.Dialogs;
using Zenmedex.objects_classes;
using Zenmedex.Utilities;
using Zenmedex.WND_FunctionGen;
using Zenmedex.WND_PreviewPlayback;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Zenmedex
{
    /// <summary>
    /// Interaction logic for ShowsCreation.xaml
    /// </summary>
    public partial class ShowsCreation : Page
    {
        /// <summary>
        /// Shared view model taken from GlobalSettings and also used as the page's DataContext, so
        /// every change made here is visible to any other page bound to it.
        /// </summary>
        ViewModel VM;

        /// <summary>
        /// Kept so a second click on the preview button focuses the open window instead of opening
        /// another.
        /// </summary>
        PreviewPlayback _previewPlayback;
        /// <summary>
        /// Kept so a second click on the function generator button can focus the window if it is
        /// still loaded.
        /// </summary>
        FunctionGen _functionGen;

        /// <summary>
        /// One control per fitting in universe-then-start order, rebuilt on every Page_Loaded and
        /// then published through VM.FittingControls; several handlers return early while it is
        /// null.
        /// </summary>
        private ObservableCollection<UC_FittingControl> uC_FittingControls = new ObservableCollection<UC_FittingControl>();

        public ShowsCreation()
        {
            // The view model must be taken before InitializeComponent so it can be set as
            // DataContext straight after the XAML is built.
            VM = GlobalSettings.viewModel;
            InitializeComponent();
            this.DataContext = VM;
            VM.ShowType_selIdx = 0;
            VM.List_Shows_selIdx = 0;
            // Fills the priority combo box with the choices "0" to "4", so its selected index
            // equals the priority stored on the show.
            for (int i = 0; i < 5; i++)
            {
                this.cb_showPriority.Items.Add(i.ToString());
            }

            this.LoadingDisp.Visibility = Visibility.Collapsed;

            // A new live-view object replaces the global one each time the page is constructed,
            // and its step-change event keeps the step list selection following playback.
            GlobalSettings.UDP_liveView = new UDP_Liveview();
            GlobalSettings.UDP_liveView.StepChanged += this.LiveViewUpdateStepSelection;
        }

        private void lstbx_steps_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Keeps the run-time text current when steps are added or removed; this handler is
            // only attached to the steps of the default show created in Page_Loaded.
            SetShowRunTime_txt(calcShowTime(VM.List_Sel_Show));
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The wait cursor stays on until the deferred action at the end of this method clears
            // it, after the dispatcher has finished loading-priority work.
            Mouse.OverrideCursor = Cursors.Wait;
            // Dispatcher processing is suspended while controls are built and the view model is
            // changed in bulk, so queued layout and binding work waits until the block ends.
            using (this.Dispatcher.DisableProcessing())
            {
                // With no shows yet, a default show is created with every fitting enabled and one
                // step with a one second wait and fade, so the editor always has something
                // selected.
                if (VM.list_Shows.Count == 0)
                {
                    Show newshow = new Show();
                    newshow.showID = VM.list_Shows.Count() + 1;
                    newshow.DisplayName = newshow.showID + ": " + newshow.showName;
                    foreach (FittingDetails fitting in VM.List_Fittings)
                    {
                        newshow.DmxFootprint += fitting.DMXFootprint;
                        // The footprint is summed over all fittings before the step is built,
                        // because the step's channel array is sized from DmxFootprint.
                        newshow.EnableDisableFitting(fitting.UID, true, VM.List_Fittings.ToList());
                    }

                    ShowStep newStep = new ShowStep(newshow.DmxFootprint, 0);
                    newStep.setWait(1);
                    newStep.setFade(1);
                    newshow.showSteps = new ObservableCollection<ShowStep> { newStep };
                    newshow.showSteps.CollectionChanged += this.lstbx_steps_CollectionChanged;
                    VM.list_Shows.Add(newshow);
                    VM.List_Shows_selIdx = VM.list_Shows.Count - 1;
                    VM.List_Steps_selIdx = 0;
                    VM.List_Sel_Show = newshow;
                    lstbx_shows.Items.Refresh();


                    EnableStepMenuBtns(true);
                    EnableShowDetailFields(true);
                    EnableStepDetailsFields(true);
                }
                // The control list is rebuilt from scratch so fittings added or changed on other
                // tabs show up each time the page loads.
                uC_FittingControls = null;
                uC_FittingControls = new ObservableCollection<UC_FittingControl>();

                int dmxstart, footprintstart, dmxend, footprintend, numDisabled;
                // dmxend starts at 1024 and ends up as the lowest enabled start channel;
                // footprintend starts at 0 and ends up one past the highest enabled channel.
                dmxstart = 1024;
                footprintstart = 0;

                dmxend = 1024;
                footprintend = 0;
                numDisabled = 0;

                // Sorting by universe and then start channel puts the slider controls in channel
                // order across the page.
                List<FittingDetails> sortedFittingList = VM.List_Fittings
                    .OrderBy(o => o.DMXUniverse)
                    .ThenBy(o => o.DMXStart)
                    .ToList();
                foreach (FittingDetails fd in sortedFittingList)
                {
                    UC_FittingControl uC_Fid = new UC_FittingControl(fd);
                    this.uC_FittingControls.Add(uC_Fid);
                    uC_Fid.FittingControlSliderChanged += this.UC_FittingControl_changed;
                    uC_Fid.FittingControlSettingsChanged += this.UC_FittingControlSettings_changed;

                    if (fd.DMXStart < dmxstart)
                    {
                        dmxstart = fd.DMXStart;
                    }
                    if ((fd.DMXStart + fd.DMXFootprint) > footprintstart)
                    {
                        footprintstart = (fd.DMXStart + fd.DMXFootprint);
                    }


                    // The bounds are written to the first show in the list on every pass, so after
                    // the loop that show holds the range of all enabled fittings.
                    if (VM.list_Shows.Count > 0)
                    { //Update the indexes of shows
                        Show currShow = VM.list_Shows[0];
                        if (currShow.IsFittingEnabled(uC_Fid.uid))
                        {
                            uC_Fid.EnableDisable(true);
                        }
                        else
                        {
                            uC_Fid.EnableDisable(false);
                        }
                        if (fd.isEnabled)
                        {
                            // Universe 1 channels are used as they are, and any other universe is
                            // shifted up by 512. Example: universe 2, start 1, footprint 4 gives
                            // the range 513 to 516, so footprintend becomes 517.
                            if (fd.DMXUniverse == 1)
                            {
                                if (fd.DMXStart < dmxend)
                                {
                                    dmxend = fd.DMXStart;
                                }
                                if ((fd.DMXStart + fd.DMXFootprint) > footprintend)
                                {
                                    footprintend = (fd.DMXStart + fd.DMXFootprint);
                                }
                            }
                            else
                            {
                                if ((fd.DMXStart + 512) < dmxend)
                                {
                                    dmxend = (fd.DMXStart + 512);
                                }
                                if ((fd.DMXStart + 512 + fd.DMXFootprint) > footprintend)
                                {
                                    footprintend = (fd.DMXStart + 512 + fd.DMXFootprint);
                                }
                            }
                        }
                        else
                        {
                            numDisabled++;
                        }
                        currShow.DmxStart = dmxend;
                        currShow.DmxFootprint = footprintend - dmxend;
                        // A negative footprint, which happens while no enabled fitting has been
                        // seen yet (1024 start, 0 end), is stored as zero.
                        if (currShow.DmxFootprint < 1)
                        {
                            currShow.DmxFootprint = 0;
                        }
                    }
                    uC_Fid.gensliders();
                }
                // If nothing enabled was seen, dmxend is still 1024 and footprintend is 0, so the
                // start is set to -1 and the end becomes 0 - 1 = -1, which SetDmxBounds_DisplayTxt
                // shows as "All Fittings Disabled!".
                if (dmxend > footprintend) //all fittings disabled
                {
                    dmxend = -1; //to identify all off is enabled
                }
                int start = dmxend;
                // footprintend is one past the last channel, so one is taken off to show the last
                // used channel. Example: start 10, footprint 6 gives the range 10 to 15.
                int end = footprintend - 1;
                SetDmxBounds_DisplayTxt(start, end);


                //iterate through all fittings if all are disabled clear display
                if (VM.List_Fittings.Count == numDisabled)
                {
                    dmxend = -1;
                    footprintend = -1;
                }

                //set nothing on screen text 
                foreach (TextBlock notice in grd_main.Children.OfType<TextBlock>().ToList())
                    grd_main.Children.Remove(notice);
                // Notice text blocks from an earlier load were removed above, so at most one "no
                // fittings" notice is shown.
                if (sortedFittingList.Count == 0)
                {
                    var error_message = new TextBlock();
                    error_message.Text = "No fittings created, please use the \"Fittings\" tab to create them!";
                    error_message.HorizontalAlignment = HorizontalAlignment.Center;
                    error_message.VerticalAlignment = VerticalAlignment.Center;
                    error_message.FontSize = 20;
                    error_message.Foreground = Brushes.White;
                    error_message.Margin = new Thickness(80, 0, 0, 0);
                    Grid.SetColumn(error_message, 2);
                    grd_main.Children.Add(error_message);
                }

                if (VM.List_Steps_selIdx < 0)
                {
                    VM.List_Steps_selIdx = 0;
                }
                // A show must have at least one step before the selected step is read below; a
                // missing step is added with the show's current footprint.
                if (VM.list_Shows[VM.List_Shows_selIdx].showSteps.Count < 1) //safty, create a step id needed
                {
                    VM.list_Shows[VM.List_Shows_selIdx].showSteps.Add(new ShowStep(VM.list_Shows[VM.List_Shows_selIdx].DmxFootprint, 0));
                }
                ShowStep selStep = VM.list_Shows[VM.List_Shows_selIdx].showSteps[VM.List_Steps_selIdx];
                foreach (UC_FittingControl uC_Fid in this.uC_FittingControls)
                {
                    int currStepDmxStart = uC_Fid.DMXstart;
                    int currStepChWidth = uC_Fid.ChWidth;
                    // Each slider is loaded from the selected step at i + 4 + (DMXstart - 1); for
                    // a fitting starting at channel 1, slider 0 reads index 4.
                    for (int i = 0; i < currStepChWidth; i++)
                    {
                        int Val = selStep.RawChVals[i + (4) + (currStepDmxStart - 1)];
                        uC_Fid.setSliderVals(i, Val);
                    }
                }

                // The data-block count comes from the selected show's footprint, which for the
                // first show was just set by the loop above.
                int usedMem = calc_NewMemoryUsage();
                VM.ShowInfo_MemUsage = "Data Blocks: " + usedMem;

                this.LoadingDisp.Visibility = Visibility.Collapsed;
                VM.List_Shows_selIdx = 0;
                RefreshStepFieldsAndSliders();
            }
            //Finished loading stuff here
            //now set the UI associated with the UC_controls
            VM.FittingControls = uC_FittingControls;
            // Runs at Loaded priority, after the page has been laid out, so the visibility test in
            // RefreshStepFieldsAndSliders sees real sizes and the cursor is restored only after
            // loading work is done.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                Mouse.OverrideCursor = null;
                RefreshStepFieldsAndSliders();
            }), DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Reports whether a control can be seen inside the container. It is hidden if it is not
        /// visible, is not inside the container, or if neither its top-left nor its bottom-right
        /// corner falls within the container's rectangle once mapped into container coordinates.
        /// </summary>
        private bool IsUserVisible(FrameworkElement element, FrameworkElement container)
        {
            if (!element.IsVisible)
            {
                return false;
            }

            if (!container.IsAncestorOf(element))
            {
                return false;
            }

            Rect bounds = element.TransformToAncestor(container).TransformBounds(new Rect(0.0, 0.0, element.ActualWidth, element.ActualHeight));
            Rect rect = new Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);

            //check to see if any point is visiable in the control
            return rect.Contains(bounds.TopLeft) || rect.Contains(bounds.BottomRight);
        }

        /// <summary>
        /// Sideways scrolling brings other fitting controls into view, so the visible or hidden
        /// state of each control is worked out again; vertical scrolling does not trigger this.
        /// </summary>
        private void ScrollFittingControlsList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.HorizontalChange != 0)
            {
                RefreshStepFieldsAndSliders();
            }
        }

        #region Shows and their steps functions

        /// <summary>
        /// The new show gets ID count + 1 and has every fitting enabled. UpdateDMXBounds runs
        /// before the first step is built so the step's channel array gets the computed footprint
        /// instead of the zero set just above.
        /// </summary>
        private void mi_newShow_Click(object sender, RoutedEventArgs e)
        {
            Show newshow = new Show();
            newshow.showID = VM.list_Shows.Count() + 1;
            newshow.DisplayName = newshow.showID + ": " + newshow.showName;

            newshow.DmxFootprint = 0;
            foreach (FittingDetails fitting in VM.List_Fittings)
            {
                newshow.EnableDisableFitting(fitting.UID, true, VM.List_Fittings.ToList());
            }


            UpdateDMXBounds(newshow);

            ShowStep newStep = new ShowStep(newshow.DmxFootprint, 0);
            newStep.setFade(1);
            newStep.setWait(1);
            newshow.showSteps = new ObservableCollection<ShowStep> { newStep };
            VM.list_Shows.Add(newshow);
            VM.List_Shows_selIdx = VM.list_Shows.Count - 1;
            VM.List_Steps_selIdx = 0;
            VM.List_Sel_Show = newshow;
            // Both list boxes are refreshed because the shows and the selected show's steps both
            // change.
            lstbx_shows.Items.Refresh();
            lstbx_steps.Items.Refresh();

            EnableStepMenuBtns(true);
            EnableShowDetailFields(true);
            EnableStepDetailsFields(true);
        }


        /// <summary>
        /// The copy is appended and every show is then renumbered from 1 in list order, so the
        /// copy's ID is its position and not the source's ID.
        /// </summary>
        private void mi_showCpy_Click(object sender, RoutedEventArgs e)
        {
            if (VM.List_Sel_Show == null)
            {
                return;
            }
            Show newshow = new Show(VM.List_Sel_Show);
            VM.list_Shows.Add(newshow);
            ResetShowIdList();
            VM.List_Shows_selIdx = VM.list_Shows.Count - 1;
            VM.List_Steps_selIdx = 0;
        }

        private void mi_DelShow_Click(object sender, RoutedEventArgs e)
        {
            if (VM.List_Sel_Show == null)
            {
                return;
            }
            // The deleted show's step collection and the view model's step list are cleared before
            // removal; after removal the IDs are renumbered and the first show is selected.
            VM.List_Sel_Show.showSteps = null;
            VM.list_Steps = null;
            VM.list_Shows.Remove(VM.List_Sel_Show);
            ResetShowIdList();
            VM.List_Shows_selIdx = 0;
            // Once the last show is gone, the step menu items and the show and step fields are
            // disabled, since they all act on a selected show.
            if (VM.list_Shows.Count < 1)
            { //disable the menus and the txt boxs
                EnableStepMenuBtns(false);
                EnableShowDetailFields(false);
                EnableStepDetailsFields(false);
            }
        }

        /// <summary>
        /// On a new show, selection goes back to its first step, each fitting control's enable
        /// checkbox is set from that show's enable list, and run time, channel range and data
        /// blocks are recomputed and the block count stored on the show.
        /// </summary>
        private void lstbx_shows_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (VM.List_Shows_selIdx == -1)
            {
                return;
            }
            if (uC_FittingControls == null)
            {
                return;
            }
            //Selection changed event sets all the fittingControl checkboxs
            VM.List_Steps_selIdx = 0;
            foreach (UC_FittingControl uC_Fid in uC_FittingControls)
            {
                if (VM.List_Sel_Show.IsFittingEnabled(uC_Fid.uid))
                {
                    uC_Fid.EnableDisable(true);
                }
                else
                {
                    uC_Fid.EnableDisable(false);
                }
            }
            SetShowRunTime_txt(calcShowTime(VM.List_Sel_Show));
            UpdateDMXBounds(VM.List_Sel_Show);
            int usedMem = calc_NewMemoryUsage();
            VM.ShowInfo_MemUsage = "Data Blocks: " + usedMem;
            VM.List_Sel_Show.memoryUsed = usedMem;
        }
        #endregion

        #region Show Step Functions

        private void mi_newStep_Click(object sender, RoutedEventArgs e)
        {
            if (VM.List_Shows_selIdx == -1)
            {
                InfoMessage.Show("Cant add a step when no show is selected", "Error");
                return;
            }
            // The new step is sized by the show's current footprint and numbered with the current
            // step count, so it is appended as the last index.
            int DmxFootprint = VM.List_Sel_Show.DmxFootprint;
            int step = VM.List_Sel_Show.showSteps.Count;
            ShowStep newStep = new ShowStep(DmxFootprint, step);
            VM.List_Sel_Show.showSteps.Add(newStep);

            // Selects the new last step so it is the one being edited.
            VM.List_Steps_selIdx = VM.list_Steps.Count - 1;
            lstbx_steps.Items.Refresh();
        }

        private void mi_cpyStep_Click(object sender, RoutedEventArgs e)
        {
            if (VM.List_Shows_selIdx == -1)
            {
                InfoMessage.Show("Cant copy a step when no show is selected", "Error");
                return;
            }

            // Copies go in at the lowest selected position, ahead of the originals. Example: with
            // steps 2 and 4 selected, copies land at 2 and 3 and the originals move to 4 and 6.
            // With nothing selected the copy list is empty and nothing is inserted.
            int itemIter = 0;
            int minDex = 65536;
            foreach (ShowStep selStep in lstbx_steps.SelectedItems)
            {
                if (VM.list_Steps.IndexOf(selStep) < minDex)
                {
                    minDex = VM.list_Steps.IndexOf(selStep);
                }
            }
            itemIter += minDex;
            List<ShowStep> newlist = new List<ShowStep>();
            // The outer loop follows list order, so copies keep the order the steps have in the
            // show and not the order they were selected in.
            foreach (ShowStep step in VM.list_Steps)
            {
                foreach (var listitem in lstbx_steps.SelectedItems)
                {
                    ShowStep item = (ShowStep)listitem;
                    if (item.ID == step.ID)
                    {
                        ShowStep newStep = new ShowStep(step);
                        newlist.Add(newStep);
                    }
                }
            }

            foreach (ShowStep step in newlist)
            {
                VM.List_Sel_Show.showSteps.Insert(itemIter, step);
                itemIter++;
            }
            // Every step's index is rewritten after the insert, so each step's index equals its
            // position again.
            int stepIdx = 0;
            foreach (ShowStep step in VM.List_Sel_Show.showSteps)
            {
                step.setStepIdx(stepIdx);
                stepIdx++;
            }
            lstbx_steps.Items.Refresh();
        }

        private void mi_delStep_Click(object sender, RoutedEventArgs e)
        {
            if (VM.List_Steps_selIdx == -1)
            {
                return;
            }
            // At least one step must stay, so a selection that covers every step is refused.
            if (lstbx_steps.SelectedItems.Count >= VM.List_Sel_Show.showSteps.Count) //dont delete the last step
            {
                InfoMessage.Show("Shows need atleast one step!", "Error");
                return;
            }
            int sel_step = VM.list_Steps.IndexOf(VM.List_Sel_ShowStep);
            ObservableCollection<ShowStep> cpy_steps = new ObservableCollection<ShowStep>();
            // The keep or delete flags are indexed by each step's stored step index, which only
            // works because every insert, move and delete renumbers the steps so index and
            // position match.
            bool[] delItemStepCpy = new bool[VM.list_Steps.Count];
            for (int i = 0; i < delItemStepCpy.Length; i++)
            {
                delItemStepCpy[i] = false;
            }

            //update the selected items boolean array with the index of the step ie step 1 = idx 0;
            foreach (ShowStep item in lstbx_steps.SelectedItems)
            {
                delItemStepCpy[(item).step] = true;
            }
            //copy all false items into the new ObservableCollection
            for (int i = 0; i < delItemStepCpy.Length; i++)
            {
                if (delItemStepCpy[i] == false)
                {
                    cpy_steps.Add(VM.list_Steps[i]);
                }
            }

            //save the new ObserableCollection
            VM.list_Steps.Clear();
            VM.list_Steps = cpy_steps;
            //now adjust all the steps indexs to account for any steps deleted
            int stepidx = 0;
            foreach (ShowStep step in VM.List_Sel_Show.showSteps)
            {
                step.setStepIdx(stepidx);
                stepidx++;
            }
            // Selection moves to the step before the first deleted one and is clamped to the new
            // end. Example: deleting index 3 selects index 2; deleting index 0 gives -1, so no
            // step is selected.
            sel_step--;
            if (sel_step >= VM.list_Steps.Count)
            {
                sel_step = VM.list_Steps.Count - 1;
            }
            if (VM.list_Steps.Count() < 1)
            {
                sel_step = -1;
            }
            if (sel_step > -1)
            {
                VM.List_Sel_ShowStep = VM.list_Steps[sel_step];
            }
            lstbx_steps.Items.Refresh();
        }

        private void mi_ShiftUpStep_Click(object sender, RoutedEventArgs e)
        {
            if (VM.List_Shows_selIdx == -1)
            {
                return;
            }
            int stepi = VM.List_Steps_selIdx;
            // Only moves up when the step is not already first; the swap swaps the two steps and
            // the selection follows the moved step.
            if (stepi > 0)
            {
                ShowStep temp = VM.List_Sel_Show.showSteps[stepi - 1];
                VM.List_Sel_Show.showSteps[stepi - 1] = VM.List_Sel_Show.showSteps[stepi];
                VM.List_Sel_Show.showSteps[stepi] = temp;
                VM.List_Steps_selIdx = (stepi - 1);
            }

            //reset the ids
            int stepIdx = 0;
            foreach (ShowStep step in VM.List_Sel_Show.showSteps)
            {
                step.setStepIdx(stepIdx);
                stepIdx++;
            }
            lstbx_steps.Items.Refresh();
        }

        private void mi_ShiftDownStep_Click(object sender, RoutedEventArgs e)
        {
            if (VM.List_Shows_selIdx == -1)
            {
                return;
            }
            int stepi = VM.List_Steps_selIdx;
            // Only moves down when a step is selected and it is not the last one.
            if (stepi >= 0 && stepi < VM.list_Steps.Count - 1)
            {
                ShowStep temp = VM.List_Sel_Show.showSteps[stepi + 1];
                VM.List_Sel_Show.showSteps[stepi + 1] = VM.List_Sel_Show.showSteps[stepi];
                VM.List_Sel_Show.showSteps[stepi] = temp;
                VM.List_Steps_selIdx = (stepi + 1);
            }

            //reset the ids
            int stepIdx = 0;
            foreach (ShowStep step in VM.List_Sel_Show.showSteps)
            {
                step.setStepIdx(stepIdx);
                stepIdx++;
            }
            lstbx_steps.Items.Refresh();
        }

        /// <summary>
        /// Loads the whole RawChVals array of the selected step into every fitting control and
        /// hides controls that are outside grd_main, so only on-screen controls are shown.
        /// </summary>
        private void RefreshStepFieldsAndSliders()
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // Without a selected step or built controls there is nothing to show.
            if (VM.List_Sel_ShowStep == null)
            {
                return;
            }
            if (uC_FittingControls == null)
            {
                return;
            }
            foreach (UC_FittingControl uC_Fid in uC_FittingControls)
            {
                uC_Fid.setSliderVals(VM.List_Sel_ShowStep.RawChVals);
                if (IsUserVisible(uC_Fid, grd_main))
                {
                    uC_Fid.Hide(false);
                }
                else
                {
                    uC_Fid.Hide(true);
                }
            }
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                stopwatch.Stop();
            }), DispatcherPriority.Loaded);
        }

        private void lstbx_steps_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Dispatcher work waits while sliders are reloaded for the new step; the live view is
            // then pointed at the same step.
            using (this.Dispatcher.DisableProcessing())
            {
                if (VM.List_Sel_ShowStep == null)
                {
                    return;
                }
                // The step is not loaded until the live-view object exists, because the live-view
                // selection is updated in the same pass.
                if (GlobalSettings.UDP_liveView == null)
                {
                    return;
                }
                RefreshStepFieldsAndSliders();

                //Update the live view setting
                GlobalSettings.UDP_liveView.SelectedStep = VM.List_Sel_ShowStep;
            }
        }

        #endregion

        #region show fittings sliders functions 

        /// <summary>
        /// Writes every fitting control's slider values into the selected step's RawChVals.
        /// Universe 1 writes at DMXstart - 1 + i, and any other universe writes 512 higher.
        /// Example: a universe 2 fitting at start 1 writes slider 0 to index 512.
        /// </summary>
        private void SyncFittingControls2ShowStep()
        {
            if (VM.List_Shows_selIdx == -1)
            {
                return;
            }

            foreach (UC_FittingControl uC_Fid in uC_FittingControls)
            {
                int fitdmxstart = uC_Fid.DMXstart;
                int fitwithdmxchroom = uC_Fid.ChWidth;
                int[] currStepValArr = uC_Fid.slider_values;

                if (uC_Fid.fittingDetails.DMXUniverse == 1)
                {
                    
                    // If no step is selected, a new step is added first so there is an array to
                    // write into.
                    if (VM.List_Sel_ShowStep == null)
                    {
                        mi_newStep_Click(null, null);
                    }
                    for (int i = 0; i < fitwithdmxchroom; i++)
                    {
                        // Slider values are cut to a byte, so only values from 0 to 255 keep their
                        // value.
                        VM.List_Sel_ShowStep.RawChVals[(i) + (fitdmxstart) - 1] = (Byte)currStepValArr[i];
                    }
                }
                else
                {
                    
                    if (VM.List_Sel_ShowStep == null)
                    {
                        this.mi_newStep_Click(null, null);
                    }
                    for (int i = 0; i < fitwithdmxchroom; i++)
                    {
                        VM.List_Sel_ShowStep.RawChVals[i + fitdmxstart - 1 + 512] = (Byte)currStepValArr[i];
                    }
                }
            }
        }

        /// <summary>
        /// Runs when a fitting's sliders move. A linked control copies its values to every other
        /// linked control, then all controls are written into the selected step.
        /// </summary>
        private void UC_FittingControl_changed(object sender, EventArgs e)
        {
            if (VM.List_Shows_selIdx == -1)
            {
                return;
            }
            if (VM.List_Steps_selIdx == -1)
            {
                return;
            }
            UC_FittingControl uC_Fid = (UC_FittingControl)sender;

            int currStepChWidth = uC_Fid.ChWidth;
            int[] currStepValArr = uC_Fid.slider_values;
            // The copy loop uses the sender's channel width, so the sender's values are copied
            // slider by slider into the other linked controls by the same slider number.
            if (uC_Fid.linkedEnabled)
            {
                // A snapshot list is looped over so setting slider values cannot change the
                // collection while it is being enumerated.
                List<UC_FittingControl> cpyuCFittingControls = uC_FittingControls.ToList();
                foreach (UC_FittingControl cpyuCFittingControl in cpyuCFittingControls)
                {
                    if ((cpyuCFittingControl != uC_Fid) && cpyuCFittingControl.linkedEnabled)
                    {
                        for (int i = 0; i < currStepChWidth; i++)
                        {
                            cpyuCFittingControl.setSliderVals(i, currStepValArr[i]);
                        }
                    }
                }
            }
            SyncFittingControls2ShowStep();
        }

        /// <summary>
        /// Copies the fitting's enabled flag into the selected show's enable list, then recomputes
        /// the channel range and data blocks, since a disabled fitting no longer adds to the show's
        /// range.
        /// </summary>
        private void UC_FittingControlSettings_changed(object sender, EventArgs e)
        {
            if (VM.List_Shows_selIdx == -1)
            {
                return;
            }
            Show show = VM.list_Shows[VM.List_Shows_selIdx];
            UC_FittingControl uC_Fid = (UC_FittingControl)sender;
            if (uC_Fid.fittingDetails.isEnabled)
            {
                show.EnableDisableFitting(uC_Fid.uid, true, VM.List_Fittings.ToList());
            }
            else
            {
                show.EnableDisableFitting(uC_Fid.uid, false, VM.List_Fittings.ToList());
            }
            UpdateDMXBounds(show);
            int usedMem = calc_NewMemoryUsage();
            VM.ShowInfo_MemUsage = "Data Blocks: " + usedMem;
            VM.List_Sel_Show.memoryUsed = usedMem;
        }
        #endregion

        #region Right click functions 
        private void mi_LinkAll_Click(object sender, RoutedEventArgs e)
        {
            // Both the flag and the checkbox are set so the link state used by the handlers and
            // the one shown on screen agree.
            foreach (UC_FittingControl uC_Fid in this.uC_FittingControls) //this way the update is more visable
            {
                uC_Fid.linkedEnabled = true;
                uC_Fid.chkbx_Link.IsChecked = true;
            }
        }

        private void mi_UnLinkall_Click(object sender, RoutedEventArgs e)
        {
            foreach (UC_FittingControl uC_Fid in this.uC_FittingControls) //this way the update is more visable
            {
                uC_Fid.linkedEnabled = false;
                uC_Fid.chkbx_Link.IsChecked = false;
            }
        }

        /// <summary>
        /// Does nothing when there are no controls. After Tools.shiftLeft runs over the controls,
        /// the values they now hold are written into the selected step.
        /// </summary>
        private void mi_shiftLeft_Click(object sender, RoutedEventArgs e)
        {
            if (uC_FittingControls == null)
            {
                return;
            }
            if (uC_FittingControls.Count < 1)
            { //abort no fittings created
                return;
            }
            Tools tools = new Tools();
            tools.shiftLeft(uC_FittingControls.ToList(), true);
            SyncFittingControls2ShowStep();
        }

        private void mi_shiftRight_Click(object sender, RoutedEventArgs e)
        {
            if (uC_FittingControls == null)
            {
                return;
            }
            if (uC_FittingControls.Count < 1)
            { //abort no fittings created
                return;
            }
            Tools tools = new Tools();
            tools.shiftRight(uC_FittingControls.ToList(), true);
            SyncFittingControls2ShowStep();
        }

        /// <summary>
        /// Only linked controls are set to zero, then all controls are written into the selected
        /// step.
        /// </summary>
        private void mi_clear_Click(object sender, RoutedEventArgs e)
        {
            foreach (UC_FittingControl uC_Fid in uC_FittingControls)
            {
                if (uC_Fid.linkedEnabled == true)
                {
                    for (int i = 0; i < uC_Fid.ChWidth; i++)
                    {
                        uC_Fid.setSliderVals(i, 0);
                    }
                }
            }
            SyncFittingControls2ShowStep();
        }

        /// <summary>
        /// Reverses the order of a selected run of steps inside the show. The run must be unbroken:
        /// with 2, 3, 4 selected, (4 + 1) - 2 = 3 equals the count, while with 2 and 4 selected, 3
        /// is not 2 and the operation is refused.
        /// </summary>
        private void mi_StepOrderRev_Click(object sender, RoutedEventArgs e)
        {
            int itemIter = 65536;
            int maxitr = 0;
            List<ShowStep> temp_selected = new List<ShowStep>();

            foreach (ShowStep selStep in lstbx_steps.SelectedItems)
            {
                if (VM.list_Steps.IndexOf(selStep) < itemIter)
                {
                    itemIter = VM.list_Steps.IndexOf(selStep);
                }
                if (VM.list_Steps.IndexOf(selStep) > maxitr)
                {
                    maxitr = VM.list_Steps.IndexOf(selStep);
                }
            }
            if (((maxitr + 1) - itemIter) != lstbx_steps.SelectedItems.Count)
            { //abort can't reverse order of disjoint items
                InfoMessage.Show("Incomplete selection\n Reverse order needs a continuous selection of steps", "Error");
                return;
            }
            // Selected steps are collected in show order by ID, so the reversal follows their
            // positions and not the order they were clicked.
            foreach (ShowStep step in VM.list_Steps)
            {
                foreach (var listitem in lstbx_steps.SelectedItems)
                {
                    ShowStep item = (ShowStep)listitem;
                    if (item.ID == step.ID)
                    {
                        temp_selected.Add(step);
                    }
                }
            }

            // Swapping only the first half reverses the list. Example: with three steps, indexes 0
            // and 2 swap and the middle one stays.
            int cnt = temp_selected.Count / 2; //only need to do the first half of the set
            for (int i = 0; i < (cnt); i++)
            {
                ShowStep temp = temp_selected[(temp_selected.Count - 1) - i]; //move from right to center
                temp_selected[(temp_selected.Count - 1) - i] = temp_selected[i];
                temp_selected[i] = temp;
            }
            // Each position of the run is replaced in turn with the reversed step, starting at the
            // lowest selected index.
            foreach (ShowStep step in temp_selected)
            {

                VM.list_Shows[VM.List_Shows_selIdx].showSteps.RemoveAt(itemIter);
                VM.list_Shows[VM.List_Shows_selIdx].showSteps.Insert(itemIter, step);
                itemIter++;
            }

            //reset the ids
            int stepIdx = 0;
            foreach (ShowStep step in VM.List_Sel_Show.showSteps)
            {
                step.setStepIdx(stepIdx);
                stepIdx++;
            }
            lstbx_steps.Items.Refresh();
        }
        #endregion

        #region step info and show info stuff

        /// <summary>
        /// Applies the entered fade, hold and name to every selected step. A field is only applied
        /// when it parses or, for the name, is not empty, so a blank field leaves that value
        /// unchanged.
        /// </summary>
        private void btn_setStepVals_Click(object sender, RoutedEventArgs e)
        {
            if (VM.List_Shows_selIdx == -1)
            {
                return;
            }
            if (VM.List_Steps_selIdx == -1)
            {
                return;
            }
            foreach (ShowStep step in lstbx_steps.SelectedItems)
            {
                double fadetime = 0;

                if (double.TryParse(VM.StepInfo_FadeTime_Input, out fadetime))
                {
                    fadetime = double.Parse(VM.StepInfo_FadeTime_Input);
                    VM.StepInfo_CurrentStep_FadeTime = VM.StepInfo_FadeTime_Input;
                    step.setFade(fadetime);
                }
                double holdtime = 0;
                if (double.TryParse(VM.StepInfo_HoldTime_Input, out holdtime))
                {
                    holdtime = double.Parse(VM.StepInfo_HoldTime_Input);
                    VM.StepInfo_CurrentStep_HoldTime = VM.StepInfo_HoldTime_Input;
                    step.setWait(holdtime);
                }
                if (VM.StepInfo_StepNameInput != "" && VM.StepInfo_StepNameInput != null)
                {
                    step.setName(VM.StepInfo_StepNameInput);
                    VM.StepInfo_CurrentStepName = VM.StepInfo_StepNameInput;
                }
                lstbx_steps.Items.Refresh();

                Show currShow = VM.list_Shows[VM.List_Shows_selIdx];
                // Run time is recomputed for each step changed, so the total is current once the
                // loop ends.
                SetShowRunTime_txt(calcShowTime(currShow));
            }
        }

        /// <summary>
        /// Splits seconds into hours, minutes and seconds to three decimals. Example: 3725.5 gives
        /// 1 hour, then (int)125.5 / 60 = 2 minutes, then 5.5 seconds.
        /// </summary>
        private void SetShowRunTime_txt(double time_s)
        {
            VM.ShowLength_time = "";
            int hrs = (int)time_s / 3600;
            int mins = (int)(time_s - hrs * 3600) / 60;
            double sec = (time_s - hrs * 3600 - mins * 60);

            VM.ShowLength_time = hrs + " hrs " + mins + " mins " + Math.Round(sec, 3) + " secs";
        }

        /// <summary>
        /// Keeps the list label "ID: name" in step with the edited name.
        /// </summary>
        private void tb_showName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (VM.List_Shows_selIdx == -1)
            {
                return;
            }
            if (VM.list_Shows.Count < 1)
            {
                return;
            }
            Show currShow = VM.list_Shows[VM.List_Shows_selIdx];
            currShow.showName = VM.ShowName;
            currShow.DisplayName = currShow.showID + ": " + currShow.showName;
        }

        //User has entered text ensure its in range and then save it
        private void tb_showID_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (VM.List_Shows_selIdx == -1)
            {
                return;
            }
            if (VM.list_Shows.Count < 1)
            {
                return;
            }
            // Text that does not parse as an integer is ignored. Values over 255 are stored as 255
            // and the field is reset, so "300" becomes 255.
            Show currShow = VM.list_Shows[VM.List_Shows_selIdx];
            int within255 = 0;
            if (!int.TryParse(VM.ShowID, out within255))
            {
                return;
            }
            if (within255 > 255)
            {
                within255 = 255;
                VM.ShowID = "255";
            }
            currShow.showID = within255;
            currShow.DisplayName = currShow.showID + ": " + currShow.showName;
        }

        /// <summary>
        /// The selected combo index is stored on the show as its type number.
        /// </summary>
        private void cb_showType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (VM.List_Shows_selIdx == -1)
            {
                return;
            }
            if (uC_FittingControls == null)
            {
                return;
            }
            if (VM.list_Shows == null)
            {
                return;
            }
            if (VM.list_Shows.Count < 1)
            {
                return;
            }
            VM.list_Shows[VM.List_Shows_selIdx].showType = VM.ShowType_selIdx;
        }

        private void cb_showPriority_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (VM.List_Shows_selIdx == -1)
            {
                return;
            }
            if (VM.list_Shows.Count < 1)
            {
                return;
            }
            // The selected index equals the priority, since the combo box holds the choices 0 to 4
            // in order.
            VM.list_Shows[VM.List_Shows_selIdx].showPriority = VM.ShowPriority_selIdx;
        }

        /// <summary>
        /// Shows a channel from 1 to 1024 as a number, -1 as the all-disabled message and anything
        /// else as "Error"; start and end are checked separately.
        /// </summary>
        private void SetDmxBounds_DisplayTxt(int DMXstart, int DMXend)
        {
            if (DMXstart < 1025 && DMXstart > 0)
            {
                VM.ShowInfo_DMXStart = (DMXstart).ToString();
            }
            else if (DMXstart == -1)
            {
                VM.ShowInfo_DMXStart = "All Fittings Disabled!";
            }
            else
            {
                VM.ShowInfo_DMXStart = "Error";
            }
            if (DMXend < 1025 && DMXend > 0)
            {
                VM.ShowInfo_DMXEnd = (DMXend).ToString();
            }
            else if (DMXend == -1)
            {
                VM.ShowInfo_DMXEnd = "All Fittings Disabled!";
            }
            else
            {
                VM.ShowInfo_DMXEnd = "Error";
            }
        }
        #endregion

        #region Helper Functions
        private void EnableStepMenuBtns(bool enable)
        {
            mi_newStep.IsEnabled = enable;
            mi_cpyStep.IsEnabled = enable;
            mi_delStep.IsEnabled = enable;
            mi_ShiftUpStep.IsEnabled = enable;
            mi_ShiftDownStep.IsEnabled = enable;
        }

        private void EnableShowDetailFields(bool enable)
        {
            tb_showName.IsEnabled = enable;
            tb_showID.IsEnabled = enable;
            cb_showType.IsEnabled = enable;
            cb_showPriority.IsEnabled = enable;
            btnRefresh.IsEnabled = enable;
        }

        private void EnableStepDetailsFields(bool enable)
        {
            tb_stepName.IsEnabled = enable;
            tb_holdTime.IsEnabled = enable;
            tb_fadeTime.IsEnabled = enable;
            btn_setStepVals.IsEnabled = enable;
        }

        /// <summary>
        /// Works out how many 16-channel blocks the selected show's footprint needs, rounding up.
        /// Example: 40 channels gives 40 / 16 = 2 with 8 left over, so 3 blocks; 0 channels gives
        /// 0.
        /// </summary>
        private int calc_NewMemoryUsage()
        {
            const int chnlsPerBlock = 16;
            int chnlNeeded = VM.list_Shows[VM.List_Shows_selIdx].DmxFootprint;
            int memNeeded = chnlNeeded / chnlsPerBlock;
            if (chnlNeeded % chnlsPerBlock != 0)
            {
                memNeeded++;
            }
            if (chnlNeeded == 0)
            {
                memNeeded = 0;
            }
            return memNeeded;
        }

        /// <summary>
        /// Adds fade and wait over all steps and rounds to three decimals. A null show or step list
        /// counts as zero seconds.
        /// </summary>
        private double calcShowTime(Show show)
        {
            double seconds = 0;
            if (show == null)
            {
                return 0;
            }
            if (show.showSteps == null)
            {
                return 0;
            }
            foreach (ShowStep step in show.showSteps)
            {
                seconds += step.fadeSec + step.waitSec;
            }
            return Math.Round(seconds, 3);
        }

        /// <summary>
        /// Numbers shows from 1 in list order and rebuilds each label, replacing any IDs entered by
        /// hand.
        /// </summary>
        private void ResetShowIdList()
        {
            int i = 1;
            foreach (Show show in VM.list_Shows)
            {
                show.showID = i;
                show.DisplayName = i + ": " + show.showName;
                i++;
            }
        }

        /// <summary>
        /// Recomputes the show's start channel and footprint from enabled fittings, with
        /// non-universe-1 fittings shifted up by 512. Example: universe 1 at 10 with 6 channels
        /// plus universe 2 at 1 with 4 channels gives a start of 10 and a footprint of 517 - 10 =
        /// 507, shown as 10 to 516.
        /// </summary>
        private void UpdateDMXBounds(Show show)
        {
            if (show == null)
            {
                return;
            }
            int dmxstart, footprintstart, dmxend, footprintend, numDisabled;
            dmxstart = 1024;
            footprintstart = 0;

            dmxend = 1024;
            footprintend = 0;
            numDisabled = 0;
            foreach (FittingDetails fd in VM.List_Fittings)
            {
                if (fd.isEnabled)
                {
                    if (fd.DMXUniverse == 1)
                    {
                        if (fd.DMXStart < dmxend)
                        {
                            dmxend = fd.DMXStart;
                        }
                        if ((fd.DMXStart + fd.DMXFootprint) > footprintend)
                        {
                            footprintend = (fd.DMXStart + fd.DMXFootprint);
                        }
                    }
                    else
                    {
                        if ((fd.DMXStart + 512) < dmxend)
                        {
                            dmxend = (fd.DMXStart + 512);
                        }
                        if ((fd.DMXStart + 512 + fd.DMXFootprint) > footprintend)
                        {
                            footprintend = (fd.DMXStart + 512 + fd.DMXFootprint);
                        }
                    }
                }
                else
                {
                    numDisabled++;
                }
            }
            // When every fitting is disabled (or there are none) the show is set to start 0 with
            // no channels and both fields show the disabled message.
            if (VM.List_Fittings.Count == numDisabled)
            {
                SetDmxBounds_DisplayTxt(-1, -1);
                show.DmxStart = 0;
                show.DmxFootprint = 0;
                return; //don't update fields as they would get overwritten
            }
            show.DmxStart = dmxend;
            show.DmxFootprint = footprintend - dmxend;

            int start = dmxend;
            int end = footprintend - 1;
            SetDmxBounds_DisplayTxt(start, end);
        }

        /// <summary>
        /// Limits a time to the range 0 to 1500 and rounds it to the nearest 0.025. Example: 1.234
        /// / 0.025 = 49.36, which rounds to 49 and gives 1.225; text that does not parse gives 0.
        /// </summary>
        private double numberFadeWaitInputCheck(string number_str)
        {
            double num = 0;
            if (!double.TryParse(number_str, out num))
            {
                return 0;
            }
            if (num < 0)
            {
                return 0;
            }
            if (num > 1500)
            {
                return 1500;
            }
            num = (int)Math.Round(num / 0.025) * 0.025;
            return num;
        }
        #endregion

        #region Input checks

        //Text Restraints  
        private void tb_showName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only the typed text is checked against the allowed characters; once the bound name
            // is longer than 30 characters all further typing is blocked.
            e.Handled = !Regex.IsMatch(e.Text, "^[A-Za-z0-9\\.\\-_ ]*$");
            if (VM.ShowName.Length > 30)
            {
                e.Handled = true;
            }
        }

        private void tb_showID_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only digits can be typed; the 255 limit is applied in tb_showID_TextChanged.
            e.Handled = !Regex.IsMatch(e.Text, "^[0-9]*$");
        }

        private void tb_stepName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Regex.IsMatch(e.Text, "^[a-zA-Z0-9 ]*$");
            // The length is checked before the new text is added, so typing stops once the box
            // holds more than 14 characters.
            if (tb_stepName.Text.Length > 14)
            {
                e.Handled = true;
            }
        }

        private void tb_fadeTime_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Regex.IsMatch(e.Text, "^[0-9.]*$");
            // A second decimal point is refused, and typing stops once the box holds more than
            // five characters.
            if (e.Text == "." && tb_fadeTime.Text.IndexOf(".") != -1)
            {
                e.Handled = true;
            }
            if (tb_fadeTime.Text.Length > 5)
            {
                e.Handled = true;
            }
        }

        private void tb_holdTime_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Same limits as the fade box: digits and a single decimal point, and no typing once
            // more than five characters are present.
            e.Handled = !Regex.IsMatch(e.Text, "^[0-9.]*$");
            if (e.Text == "." && tb_holdTime.Text.IndexOf(".") != -1)
            {
                e.Handled = true;
            }
            if (tb_holdTime.Text.Length > 5)
            {
                e.Handled = true;
            }
        }
        #endregion

        #region Live View Stuff
        private void chkBx_LiveViewEnable_Checked(object sender, RoutedEventArgs e)
        {
            // Without an address the box is unchecked again. That fires the Unchecked handler,
            // which returns at once because the address is still null.
            if(GlobalSettings.UDP_liveView.IP_address == null)
            {
                InfoMessage.Show("Error LiveView has No connection", "Error");
                chkBx_LiveViewEnable.IsChecked = false;
                return;
            }
            // The live view is given the current show and step before it starts, and the playback
            // and step preview controls are enabled only while it runs.
            GlobalSettings.UDP_liveView.selectedShow = VM.List_Sel_Show;
            GlobalSettings.UDP_liveView.SelectedStep = VM.List_Sel_ShowStep;
            GlobalSettings.UDP_liveView.start();
            VM.ShowPreview_status = "Idle";

            btn_playbackStart.IsEnabled = true;
            btn_playbackStop.IsEnabled = true;
            chkBx_StepPreviewEnable.IsEnabled = true;
        }
        private void chkBx_LiveViewEnable_Unchecked(object sender, RoutedEventArgs e)
        {
            if (GlobalSettings.UDP_liveView.IP_address == null)
            {
                return;
            }
            GlobalSettings.UDP_liveView.stop();

            btn_playbackStart.IsEnabled = false;
            btn_playbackStop.IsEnabled = false;
            chkBx_StepPreviewEnable.IsEnabled = false;
            VM.ShowPreview_status = "Disabled";
        }
         /// <summary>
         /// Playback starts with the current show and step. Unchecking step preview afterwards
         /// fires its Unchecked handler, which stops the step preview.
         /// </summary>
         private void btn_playbackStart_Click(object sender, RoutedEventArgs e)
        {
            GlobalSettings.UDP_liveView.selectedShow = VM.List_Sel_Show;
            GlobalSettings.UDP_liveView.SelectedStep = VM.List_Sel_ShowStep;
            GlobalSettings.UDP_liveView.StartPlayback();
            chkBx_StepPreviewEnable.IsChecked = false;
        }

        private void btn_playbackStop_Click(object sender, RoutedEventArgs e)
        {
            GlobalSettings.UDP_liveView.StopPlayback();
        }

        private void chkBx_StepPreviewEnable_Checked(object sender, RoutedEventArgs e)
        {
            GlobalSettings.UDP_liveView.selectedShow = VM.List_Sel_Show;
            GlobalSettings.UDP_liveView.SelectedStep = VM.List_Sel_ShowStep;
            GlobalSettings.UDP_liveView.StartStepPreview();
        }

        private void chkBx_StepPreviewEnable_Unchecked(object sender, RoutedEventArgs e)
        {
            GlobalSettings.UDP_liveView.StopStepPreview();
        }

        /// <summary>
        /// Moves the step list selection to the step reported by the live view, so the list follows
        /// playback.
        /// </summary>
        private void LiveViewUpdateStepSelection(object sender, OnStepChangedArgs e)
        {
            VM.List_Steps_selIdx = e.currStep;
        }

        /// <summary>
        /// Leaving the page turns off both checkboxes, which fires their Unchecked handlers, stops
        /// the live view and puts the controls back in the disabled state; with no address nothing
        /// was started, so it returns.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            if (GlobalSettings.UDP_liveView.IP_address == null)
            {
                return;
            }
            chkBx_LiveViewEnable.IsChecked = false;
            chkBx_StepPreviewEnable.IsChecked = false;

            GlobalSettings.UDP_liveView.stop();

            btn_playbackStart.IsEnabled = false;
            btn_playbackStop.IsEnabled = false;
            chkBx_StepPreviewEnable.IsEnabled = false;
            VM.ShowPreview_status = "Disabled";
        }
        #endregion

        #region Function Generator Functions

        /// <summary>
        /// Needs a show with a step list. A window that has been closed or not yet shown is not
        /// loaded, so a new one is created and shown; one that is loaded gets focus.
        /// </summary>
        private void btn_FunctionGen_Click(object sender, RoutedEventArgs e)
        {
            if (VM.list_Shows.Count < 1)
            {
                InfoMessage.Show("No Show Selected", "Error!");
                return;
            }
            if (VM.List_Sel_Show == null)
            {
                InfoMessage.Show("No Show Selected", "Error!");
                return;
            }
            if (VM.list_Steps == null)
            {
                InfoMessage.Show("ShowStep list is null", "Error!");
                return;
            }
            if (_functionGen == null)
            {
                _functionGen = new FunctionGen();
            }
            if (_functionGen.IsLoaded)
            {
                _functionGen.Focus();
            }
            else
            {
                _functionGen = new FunctionGen();
                _functionGen.Show();
            }
        }
        private void btn_showPreview_Click(object sender, RoutedEventArgs e)
        {
            if (VM.list_Shows.Count < 1)
            {
                InfoMessage.Show("No Show Selected", "Error!");
                return;
            }
            if (VM.FittingControls.Count < 1)
            {
                InfoMessage.Show("No Fittings created", "Error!");
                return;
            }
            if (VM.List_Sel_Show == null)
            {
                InfoMessage.Show("No Show Selected", "Error!");
                return;
            }
            if (VM.list_Steps == null)
            {
                InfoMessage.Show("ShowStep list is null", "Error!");
                return;
            }
            if (VM.list_Steps.Count < 1)
            {
                InfoMessage.Show("No steps to preview", "Error!");
                return;
            }
            // An open preview window gets focus; otherwise a new one is created and shown.
            if (_previewPlayback != null && _previewPlayback.IsLoaded)
            {
                _previewPlayback.Focus();
            }
            else
            {
                _previewPlayback = new PreviewPlayback();
                _previewPlayback.Show();
            }
        }
        #endregion

        /// <summary>
        /// Enables every fitting both on its control and in the selected show's enable list, then
        /// recomputes channel range and data blocks.
        /// </summary>
        private void mi_EnableAllFittings_Click(object sender, RoutedEventArgs e)
        {
            foreach (UC_FittingControl fitting in VM.FittingControls)
            {
                fitting.EnableDisable(true);
                VM.List_Sel_Show.EnableDisableFitting(fitting.uid, true, VM.List_Fittings.ToList());
            }
            UpdateDMXBounds(VM.List_Sel_Show);
            int usedMem = calc_NewMemoryUsage();
            VM.ShowInfo_MemUsage = "Data Blocks: " + usedMem;
        }

        /// <summary>
        /// Disables every fitting on its control and in the selected show, which leaves the show
        /// with no channel range.
        /// </summary>
        private void mi_DisableAllFittings_Click(object sender, RoutedEventArgs e)
        {
            foreach (UC_FittingControl fitting in VM.FittingControls)
            {
                fitting.EnableDisable(false);
                VM.List_Sel_Show.EnableDisableFitting(fitting.uid,false, VM.List_Fittings.ToList());
            }
            UpdateDMXBounds(VM.List_Sel_Show);
            int usedMem = calc_NewMemoryUsage();
            VM.ShowInfo_MemUsage = "Data Blocks: " + usedMem;
        }

        private void lstbx_steps_KeyUp(object sender, KeyEventArgs e)
        {
            // The Delete key follows the same path as the delete menu item, including the rule
            // that at least one step must stay.
            if(e.Key == Key.Delete)
            {
                mi_delStep_Click(null, null);
            }
        }

        /// <summary>
        /// Recomputes run time, channel range and data blocks for the selected show and stores the
        /// block count on it.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            SetShowRunTime_txt(calcShowTime(VM.List_Sel_Show));
            UpdateDMXBounds(VM.List_Sel_Show);
            int usedMem = calc_NewMemoryUsage();
            VM.ShowInfo_MemUsage = "Data Blocks: " + usedMem;
            VM.List_Sel_Show.memoryUsed = usedMem;
        }

        /// <summary>
        /// The same recompute as the refresh button runs whenever the page gets focus, so changes
        /// made on other tabs show up; it is skipped while no show is selected.
        /// </summary>
        private void Page_GotFocus(object sender, RoutedEventArgs e)
        {
            if (VM.List_Sel_Show == null)
            {
                return;
            }
            SetShowRunTime_txt(calcShowTime(VM.List_Sel_Show));
            UpdateDMXBounds(VM.List_Sel_Show);
            int usedMem = calc_NewMemoryUsage();
            VM.ShowInfo_MemUsage = "Data Blocks: " + usedMem;
            VM.List_Sel_Show.memoryUsed = usedMem;

        }
    }
}
