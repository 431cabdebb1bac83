/*
 * Lets the user patch lighting fittings onto two DMX universes of 512 channels and edit each
 * fitting's name, start address, footprint, universe and channel names. All state lives in the
 * shared view model: its fitting list and selected fitting, which the two DMX grid controls draw
 * as blocks keyed by each fitting's UID. Selection runs both ways, with list selection
 * highlighting a block and a click on a grid block setting the selected fitting. The Add menu is
 * built from the .512Fit XML files in the fitting library folder under AppData, and saving a
 * fitting writes one of those files and rebuilds the menu. Each change to start, footprint or
 * universe is pushed to the matching grid with modifyBlock.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Documents;
using System.Collections.Generic;
using Zenmedex.Dialogs;
using Zenmedex.objects_classes;
using Zenmedex.UserControls;
using System.Text.RegularExpressions;
using System;
using System.Xml;
using System.IO;
using System.Diagnostics;

namespace Zenmedex
{
    /// <summary>
    /// Interaction logic for FittingConfig.xaml
    /// </summary>
    public partial class FittingConfig : Page
    {
        /// <summary>
        /// Shared view model from GlobalSettings, so fittings and selection outlive this page and
        /// every handler works through it.
        /// </summary>
        ViewModel VM;

        public FittingConfig()
        {
            VM = GlobalSettings.viewModel;
            VM.Sel_Fitting = null; //Page_init selects one: a fitting left selected would reach the handlers before the controls exist
            // Set before InitializeComponent so the XAML bindings resolve against the view model
            // as the controls are created.
            DataContext = VM;
            // Must run before Page_init, which uses the grids, the menu and the combo boxes that
            // this call creates.
            InitializeComponent();
            Page_init();
        }

        private void Page_init()
        {
            addFittingMenu_pop();

            // The grids raise these events with the chosen block's UID as the sender.
            DMXGrid1.SelectionChanged += DMXGrid1_SelectionChanged;
            DMXGrid2.SelectionChanged += DMXGrid2_SelectionChanged;

            // Runs after the selection was cleared in the constructor, so the universe handler
            // finds no fitting and returns early.
            cb_DMXuniverse.SelectedIndex = 0;

            // Redraws blocks for fittings already in the shared list; universe 1 goes to the first
            // grid and any other value goes to the second.
            foreach (FittingDetails fd in VM.List_Fittings)
            {
                if (fd.DMXUniverse == 1)
                    DMXGrid1.AddBlock(fd.DMXStart, fd.DMXFootprint, fd.UID);
                else
                    DMXGrid2.AddBlock(fd.DMXStart, fd.DMXFootprint, fd.UID);
            }
            // With an empty list nothing is selected, and the fitting selection stays null.
            if (VM.List_Fittings.Count > 0)
                LSTBX_FittingsList.SelectedIndex = 0;

        }
        /// <summary>
        /// Rebuilds the Add menu with "New" first and then one item per library file. Every item
        /// shares AddFittingToItemList, which tells them apart only by Header. The menu is cleared
        /// first so that calling this again after a save does not duplicate items.
        /// </summary>
        void addFittingMenu_pop()
        {
            menu_AddFitting.Items.Clear();
            MenuItem MI;

            MI = new MenuItem();
            MI.Header = "New";
            MI.Click += AddFittingToItemList;
            menu_AddFitting.Items.Add(MI);

            // Path of the fitting library folder inside the roaming AppData folder.
            string fitLibPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            fitLibPath += ("\\Soldalin Technologies Australia\\Zenmedex\\Fitting Library\\");
            //check if path exists
            if (Directory.Exists(fitLibPath))
            {
                //read filenames of all fittings
                string[] fileNames = Directory.GetFiles(fitLibPath, "*.512Fit");
                for (int i = 0; i < fileNames.Length; i++)
                {
                    // Keeps the last path segment, then strips the extension, so a file "Par
                    // 64.512Fit" becomes the menu header "Par 64".
                    string[] splitS = fileNames[i].Split('\\');
                    string fileName = splitS[splitS.Length - 1];
                    fileName = Path.GetFileNameWithoutExtension(fileName);
                    MI = new MenuItem();
                    MI.Header = fileName;
                    MI.Click += AddFittingToItemList;
                    menu_AddFitting.Items.Add(MI);
                }
            }
            else //if not exists, create
            {
                // On a missing folder the user is told, the folder is created, and the menu holds
                // only "New".
                InfoMessage.Show("Cant Find Fitting Library, Creating....", "Error", false);
                //create the dirctory
                Directory.CreateDirectory(fitLibPath);
            }

            return;
        }
        /// <summary>
        /// To create a new fitting and add to the Item List, based on the menuitem selected
        /// </summary>
        private void AddFittingToItemList(object sender, RoutedEventArgs e)
        {
            // The UID is taken before the fitting is built so it cannot clash with any fitting
            // already in the list.
            int uid = GetUID();
            var header = ((MenuItem)sender).Header;
            FittingDetails newFitting = null;

            if (header.ToString() == "New") //brand new fitting, lib entry doesnt exist
            {
                newFitting = new FittingDetails(uid);
            }
            else// load from fitting library
            {
                XmlDocument fittingXMLdoc = new XmlDocument();
                //read predefined fixture and update control
                //get the path of our AppData
                string P = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                //build the path to the wanted fitting in the fitting library
                P = P + ("\\Soldalin Technologies Australia\\Zenmedex\\Fitting Library\\" + header.ToString() + ".512Fit");
                // The path is rebuilt from the clicked header; Load throws if the file has gone or
                // is not valid XML, and nothing here catches it.
                fittingXMLdoc.Load(P);
                newFitting = new FittingDetails(fittingXMLdoc, uid);
            }
            // The fitting is added to the list first, then its block is drawn on the grid for its
            // universe.
            VM.List_Fittings.Add(newFitting);
            if (newFitting.DMXUniverse == 1)
                DMXGrid1.AddBlock(newFitting.DMXStart, newFitting.DMXFootprint, newFitting.UID);
            else
                DMXGrid2.AddBlock(newFitting.DMXStart, newFitting.DMXFootprint, newFitting.UID);
            // Show creation is enabled once any fitting exists; deleting the last fitting turns it
            // off again.
            VM.TabEnable_ShowCreation = true;
        }

        private void LSTBX_FittingsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Null when there is no selection, such as after the last fitting is deleted.
            if (VM.Sel_Fitting == null)
                return;

            // Both grids are told, because the fitting's block lives on only one of them.
            DMXGrid1.SelBlock(VM.Sel_Fitting.UID);
            DMXGrid2.SelBlock(VM.Sel_Fitting.UID);
        }

        private void LSTBX_FittingsList_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // Reuses the menu handler, which ignores its sender and args, so passing null is
                // fine.
                menu_Delete_Click(null, null);
            }
        }
        private void DMXGrid1_SelectionChanged(object _sender, EventArgs e)
        {
            // The grid sends the UID boxed as the sender; the cast throws if it is not an int.
            int sel_UID = (int)_sender;
            // Linear search; a UID with no matching fitting leaves the selection unchanged.
            foreach (FittingDetails fittingDetails in VM.List_Fittings)
            {
                if (fittingDetails.UID == sel_UID)
                {
                    VM.Sel_Fitting = fittingDetails;
                    return;
                }
            }
        }
        private void DMXGrid2_SelectionChanged(object _sender, EventArgs e)
        {
            // Same lookup as for the first grid; UIDs are unique across both universes.
            int sel_UID = (int)_sender;
            foreach (FittingDetails fittingDetails in VM.List_Fittings)
            {
                if (fittingDetails.UID == sel_UID)
                {
                    VM.Sel_Fitting = fittingDetails;
                    return;
                }
            }
        }

        /// <summary>
        /// The copy gets a new UID and a suffixed name, so "Par" copied with UID 4 becomes "Par-4".
        /// It keeps the original's universe and start, so its block is drawn over the original's
        /// channels.
        /// </summary>
        private void menu_Copy_Click(object _sender, RoutedEventArgs e)
        {
            if (VM.Sel_Fitting != null)
            {
                FittingDetails fittingDetails = VM.Sel_Fitting;
                int uid = GetUID();
                FittingDetails newFittingDetails = new FittingDetails(fittingDetails, uid);
                string savedName = newFittingDetails.Name;
                savedName = savedName + "-" + uid.ToString();
                newFittingDetails.setName(savedName);
                VM.List_Fittings.Add(newFittingDetails);
                if (newFittingDetails.DMXUniverse == 1)
                    DMXGrid1.AddBlock(newFittingDetails.DMXStart, newFittingDetails.DMXFootprint, newFittingDetails.UID);
                else
                    DMXGrid2.AddBlock(newFittingDetails.DMXStart, newFittingDetails.DMXFootprint, newFittingDetails.UID);
            }
        }

        /// <summary>
        /// The block is removed before the fitting, because its UID and universe are read from the
        /// selected fitting.
        /// </summary>
        private void menu_Delete_Click(object _sender, RoutedEventArgs e)
        {
            if (VM.Sel_Fitting != null)
            {
                //remove block from the DMX grid
                if (VM.Sel_Fitting.DMXUniverse == 1)
                    DMXGrid1.DelBlock(VM.Sel_Fitting.UID);
                else
                    DMXGrid2.DelBlock(VM.Sel_Fitting.UID);

                //kill off any old channel values for the removed fitting
                FittingDetails fd = VM.Sel_Fitting;
                foreach (Show CurrentShow in VM.list_Shows)
                    foreach (ShowStep CurrentStep in CurrentShow.showSteps)
                    {
                        // Zeroes the fitting's channels in every step of every show. The index
                        // adds 512 for universe 2, so universe 2 with start 10 and footprint 3
                        // clears indexes 521 to 523.
                        int s = fd.DMXStart; int l = fd.DMXFootprint;
                        for (int i  = s - 1;i < s - 1 + l; i++)
                            CurrentStep.RawChVals[i + 512 * (fd.DMXUniverse - 1)] = 0;
                    }

                // Selects the entry before the deleted one; deleting the first entry gives -1 and
                // the selection is not reassigned here.
                int ind = VM.List_Fittings.IndexOf(VM.Sel_Fitting);
                ind = ind - 1;
                VM.List_Fittings.Remove(VM.Sel_Fitting);
                if (ind > -1)
                    VM.Sel_Fitting = VM.List_Fittings[ind];

            }
            // Runs even when nothing was selected, so show creation is turned off whenever the
            // list is empty.
            if (VM.List_Fittings.Count < 1)
                VM.TabEnable_ShowCreation = false;
        }

        private void menu_SaveFitting_Click(object _sender, RoutedEventArgs e)
        {
            if (VM.Sel_Fitting == null)
            {
                InfoMessage.Show("No fitting Selected", "Error", false);
                return;
            }
            
            // A fitting with an empty name is not written, but the menu is still rebuilt.
            if (VM.Sel_Fitting.Name != "")
            {
                string P = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                P = P + "\\Soldalin Technologies Australia\\Zenmedex\\Fitting Library\\" + VM.Sel_Fitting.Name + ".512Fit";

                if (File.Exists(P))
                { 
                    // Only an explicit false cancels; a true or a null result goes on to save.
                    bool? dialogResult = InfoMessage.Show( "Do you want to overwrite?", "This fitting name already exists", true);
                    if (dialogResult == false)
                        return;
                }
                // Save replaces any existing file of that name.
                VM.Sel_Fitting.FittingToXMLDoc().Save(P);
            }
            
            // Rebuilt so a newly saved fitting shows up in the Add menu.
            addFittingMenu_pop();
            return;
        }

        private void menu_OpenFittingLib_Click(object _sender, RoutedEventArgs e)
        {
            var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            
            path += "\\Soldalin Technologies Australia\\Zenmedex\\Fitting Library";

            // Opens Windows Explorer at the library folder.
            Process.Start("explorer.exe", path);

        }
        /// <summary>
        /// Packs fittings back to back in list order, with a separate counter per universe.
        /// Footprints 3, 4 and 1 in universe 1 get starts 1, 4 and 8.
        /// </summary>
        private void menu_AutoPatch_Click(object _sender, RoutedEventArgs e)
        {
            int startAddressU1 = 1;
            int startAddressU2 = 1;

            foreach (FittingDetails fd in VM.List_Fittings)
            {
                if (fd.DMXUniverse == 1)
                {
                    fd.DMXStart = startAddressU1;
                    startAddressU1 += fd.DMXFootprint;
                    DMXGrid1.modifyBlock(fd.DMXStart, fd.DMXFootprint, fd.UID);
                }
                else
                {
                    fd.DMXStart = startAddressU2;
                    startAddressU2 += fd.DMXFootprint;
                    DMXGrid2.modifyBlock(fd.DMXStart, fd.DMXFootprint, fd.UID);
                }
            }
        }

        private void tb_FittingName_PreviewTextInput(object _sender, TextCompositionEventArgs e)
        {
            string text = e.Text;
            // e.Text holds only the newly typed characters, and setting Handled rejects them.
            // Fitting names allow letters, digits, underscore, space, hyphen and parentheses,
            // since they become library file names.
            Regex pattern = new Regex(@"^[a-zA-Z0-9_ \-()]*$");
            e.Handled = !pattern.IsMatch(text);
        }
        private void tb_FittingName_TextChanged(object _sender, TextChangedEventArgs e)
        {
        }
        private void tb_ManufacturerName_PreviewTextInput(object _sender, TextCompositionEventArgs e)
        {
            string text = e.Text;
            // Manufacturer names allow only letters, digits and underscore, with no spaces.
            Regex pattern = new Regex(@"^[a-zA-Z0-9_]*$");
            e.Handled = !pattern.IsMatch(text);
        }
        private void tb_FittingType_PreviewTextInput(object _sender, TextCompositionEventArgs e)
        {
            string text = e.Text;
            Regex pattern = new Regex(@"^[a-zA-Z0-9_]*$");
            e.Handled = !pattern.IsMatch(text);
        }
        private void tb_DMXFootprint_PreviewTextInput(object _sender, TextCompositionEventArgs e)
        {
            string text = e.Text;
            // Anchored only at the start, so typed input is accepted when its first character is a
            // digit.
            Regex pattern = new Regex(@"^[0-9]");
            e.Handled = !pattern.IsMatch(text);
        }



        /// <summary>
        /// Reads the footprint from the selected fitting and redraws its block; a nonzero result
        /// from modifyBlock is reported as a bad DMX configuration. An empty input is skipped.
        /// </summary>
        private void tb_DMXFootprint_TextChanged(object _sender, TextChangedEventArgs e)
        {
            if (VM.List_Fittings.Count < 1)
                return;
            if (VM.Sel_Fitting == null || VM.Input_DMXFootprint == "")
                return;

            if (VM.Sel_Fitting.DMXUniverse == 1)
            { if (DMXGrid1.modifyBlock(VM.Sel_Fitting.DMXStart, VM.Sel_Fitting.DMXFootprint, VM.Sel_Fitting.UID) != 0) InfoMessage.Show("Modifyblock: DMX config wrong", "Error!", false); }
            else
            { if (DMXGrid2.modifyBlock(VM.Sel_Fitting.DMXStart, VM.Sel_Fitting.DMXFootprint, VM.Sel_Fitting.UID) != 0) InfoMessage.Show("Modifyblock: DMX config wrong", "Error!", false); }

        }

        private void tb_DMXFootprint_KeyUp(object _sender, KeyEventArgs e)
        {
            // Non-numeric text is ignored. Up raises the value to at most 512 and Down lowers it
            // to at least 1, by rewriting the box text.
            if (!int.TryParse(tb_DMXFootprint.Text, out _))
                return;
            if (e.Key == Key.Up && int.Parse(tb_DMXFootprint.Text) < 512)
            {
                int num = int.Parse(tb_DMXFootprint.Text);
                num++;
                tb_DMXFootprint.Text = num.ToString();
            }
            if (e.Key == Key.Down && int.Parse(tb_DMXFootprint.Text) > 1)
            {
                int num = int.Parse(tb_DMXFootprint.Text);
                num--;
                tb_DMXFootprint.Text = num.ToString();
            }
            return;
        }
        private void tb_DMXStart_PreviewTextInput(object _sender, TextCompositionEventArgs e)
        {
            string text = e.Text;
            Regex pattern = new Regex(@"^[0-9]");
            e.Handled = !pattern.IsMatch(text);
        }

        private void tb_DMXStart_TextChanged(object _sender, TextChangedEventArgs e)
        {
            if (VM.List_Fittings.Count < 1)
                return;
            if (VM.Sel_Fitting == null)
                return;

            // A start below 1 is clamped to 1 in both model and input, and the grid is not updated
            // on this pass.
            if (VM.Sel_Fitting.DMXStart < 1) { VM.Sel_Fitting.DMXStart = 1; VM.Input_DMXStart = "1"; return; }

            if (VM.Sel_Fitting != null)
            {
                if (VM.Sel_Fitting.DMXUniverse == 1)
                { if (DMXGrid1.modifyBlock(VM.Sel_Fitting.DMXStart, VM.Sel_Fitting.DMXFootprint, VM.Sel_Fitting.UID) != 0) InfoMessage.Show("Modifyblock: DMX config wrong", "Error!", false); }
                else
                { if (DMXGrid2.modifyBlock(VM.Sel_Fitting.DMXStart, VM.Sel_Fitting.DMXFootprint, VM.Sel_Fitting.UID) != 0) InfoMessage.Show("Modifyblock: DMX config wrong", "Error!", false); }
            }
        }

        private void tb_DMXStart_KeyUp(object _sender, KeyEventArgs e)
        {
            //Fast up and down changes via up and down key
            if (VM.Sel_Fitting == null)
                return;
            // Edits the model directly and mirrors the value into Input_DMXStart, keeping the
            // start between 1 and 512.
            if (e.Key == Key.Up && VM.Sel_Fitting.DMXStart < 512)
            {
                VM.Sel_Fitting.DMXStart++;
                VM.Input_DMXStart = VM.Sel_Fitting.DMXStart.ToString();
            }
            if (e.Key == Key.Down && VM.Sel_Fitting.DMXStart > 1)
            {
                VM.Sel_Fitting.DMXStart--;
                VM.Input_DMXStart = VM.Sel_Fitting.DMXStart.ToString();
            }
            return;
        }

        private void cb_DMXuniverse_SelectionChanged(object _sender, SelectionChangedEventArgs e)
        {
            // Returns while the grids are not yet created, or when nothing is selected, as during
            // Page_init.
            if (DMXGrid2 == null || DMXGrid1 == null || VM.Sel_Fitting == null || VM.List_Fittings.Count < 1)
                return;

            // Removes the block from the other grid and then places it on the target grid at the
            // fitting's start and footprint.
            if (VM.Sel_Fitting.DMXUniverse == 1)
            {
                DMXGrid2.DelBlock(VM.Sel_Fitting.UID);
                DMXGrid1.modifyBlock(VM.Sel_Fitting.DMXStart, VM.Sel_Fitting.DMXFootprint, VM.Sel_Fitting.UID);
            }
            else
            {
                DMXGrid1.DelBlock(VM.Sel_Fitting.UID);
                DMXGrid2.modifyBlock(VM.Sel_Fitting.DMXStart, VM.Sel_Fitting.DMXFootprint, VM.Sel_Fitting.UID);
            }
        }

        private void cb_ChannelConfig_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (VM.Sel_Fitting == null)
                return;
            // The footprint box is editable only for the custom configuration, index 4.
            tb_DMXFootprint.IsEnabled = cb_ChannelConfig.SelectedIndex == 4;
            if (VM.Sel_Fitting.ChConfig_ID == cb_ChannelConfig.SelectedIndex)
                return; //the combo shows the fitting's own config (a fitting was selected): keep its footprint and names
            VM.Sel_Fitting.ChConfig_ID = cb_ChannelConfig.SelectedIndex;

            // Presets 0 to 3 fix the footprint and overwrite the first channel names, which needs
            // ChannelNameList to hold at least that many entries. Items.Refresh redraws the name
            // grid so the new names appear.
            switch (cb_ChannelConfig.SelectedIndex)
            {
                case 0: //1 chnl dim only
                    tb_DMXFootprint.IsEnabled = false;
                    VM.Sel_Fitting.DMXFootprint = 1;
                    VM.Input_DMXFootprint = "1";
                    VM.Sel_Fitting.ChannelNameList[0].Name = "DIM";
                    dg_ChannelNames.Items.Refresh();
                    
                    break;
                case 1: //2 chnl dim + CCT
                    tb_DMXFootprint.IsEnabled = false;
                    VM.Sel_Fitting.DMXFootprint = 2;
                    VM.Input_DMXFootprint = "2";
                    VM.Sel_Fitting.ChannelNameList[0].Name = "DIM";
                    VM.Sel_Fitting.ChannelNameList[1].Name = "CCT";
                    dg_ChannelNames.Items.Refresh();
                    break;
                case 2: //3 chnl RGB
                    tb_DMXFootprint.IsEnabled = false;
                    VM.Sel_Fitting.DMXFootprint = 3;
                    VM.Input_DMXFootprint = "3";
                    VM.Sel_Fitting.ChannelNameList[0].Name = "RED";
                    VM.Sel_Fitting.ChannelNameList[1].Name = "GREEN";
                    VM.Sel_Fitting.ChannelNameList[2].Name = "BLUE";
                    dg_ChannelNames.Items.Refresh();
                    break;
                case 3: //4 chnl RGBW
                    tb_DMXFootprint.IsEnabled = false;
                    VM.Sel_Fitting.DMXFootprint = 4;
                    VM.Input_DMXFootprint = "4";
                    VM.Sel_Fitting.ChannelNameList[0].Name = "RED";
                    VM.Sel_Fitting.ChannelNameList[1].Name = "GREEN";
                    VM.Sel_Fitting.ChannelNameList[2].Name = "BLUE";
                    VM.Sel_Fitting.ChannelNameList[3].Name = "WHITE";
                    dg_ChannelNames.Items.Refresh();
                    break;
                case 4: //custom
                    tb_DMXFootprint.IsEnabled = true;
                    break;
            }
        }

        private void dg_ChannelNames_PreviewTextInput(object _sender, TextCompositionEventArgs e)
        {
            string text = e.Text;
            // Channel names allow letters, digits and underscore only.
            Regex pattern = new Regex(@"^[a-zA-Z0-9_]*$");
            e.Handled = !pattern.IsMatch(text);
        }

        /// <summary>
        /// Returns one more than the highest UID in use, starting from 1. UIDs 2, 5 and 3 give 6,
        /// and an empty list gives 1. The UID of a deleted fitting can come back if it was the
        /// highest.
        /// </summary>
        private int GetUID()
        {
            int _uid = 1;
            foreach (FittingDetails fittingDetails in VM.List_Fittings)
                if (fittingDetails.UID >= _uid)
                    _uid = fittingDetails.UID + 1;
            return _uid;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
