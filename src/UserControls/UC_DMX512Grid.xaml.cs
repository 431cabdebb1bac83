/*
 * Draws the 512 channels as a 16 by 32 grid and overlays one block per id to show which channels
 * it uses. AddBlock places a block by channel start and width, splitting it at a row end into
 * further blocks that share the same id. A click on any block selects every piece with that id and
 * raises SelectionChanged with the id as sender. modifyBlock checks the range, then deletes and
 * re-adds the id's pieces, and SelBlock recolours all blocks so that just one id is highlighted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Zenmedex.UserControls
{
    /// <summary>
    /// Interaction logic for UC_DMX512Grid.xaml
    /// </summary>
    public partial class UC_DMX512Grid : UserControl
    {
        /// <summary>
        /// One drawn piece of a block; an id that crosses a row end owns more than one entry in
        /// dmxBlocks.
        /// </summary>
        private struct DMXBlock
        {
            public Border MainBlock;
            public int UID;
            public int channelStart;
            public int channelWidth;
            public ToolTip toolTip;
        }
        List<DMXBlock> dmxBlocks = new List<DMXBlock>();

        public UC_DMX512Grid()
        {
            InitializeComponent();

            int counter = 1;

            // Cells are numbered 1 to 512 row by row, so channel n sits at row (n-1)/32 and column
            // (n-1)%32.
            for (int i = 0; i < 16; i++)
            {
                for (int ii = 0; ii < 32; ii++)
                {
                    Border bdr = new Border();
                    bdr.BorderBrush = Brushes.Black;
                    bdr.BorderThickness = new Thickness(0.25, 0.25, 0.25, 0.25);
                    grid_DMXgrid.Children.Add(bdr);
                    Grid.SetColumn(bdr, ii);
                    Grid.SetRow(bdr, i);

                    TextBlock TXTblock = new TextBlock();
                    TXTblock.Text = counter.ToString();
                    TXTblock.FontSize = 9;
                    TXTblock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#aaaaaa"));
                    TXTblock.HorizontalAlignment = HorizontalAlignment.Left;
                    TXTblock.VerticalAlignment = VerticalAlignment.Top;
                    bdr.Child = TXTblock;
                    counter++;
                }
            }
        }


        private static string BlockColour = "#3a3a3a";
        private static string BlockSelectedColour = "#ffdd01";
        public event EventHandler? SelectionChanged;




        public void AddBlock(int channelStart, int width, int uid)
        {

            int depth = 0;
            AddBlock_p(channelStart, width, uid, depth);
        }
        private void AddBlock_p(int channelStart, int width, int uid, int depth)
        {
            // Caps the recursion at 32 nested splits.
            if (depth > 32) return;

            DMXBlock block = new DMXBlock();
            block.channelStart = channelStart;
            block.channelWidth = width;
            block.UID = uid;

            // The row of the first channel: a start of 30 with width 5 is on row 0, and channel 33
            // is the first on row 1.
            int channelStartPage = (channelStart - 1) / 32;


            for (int i = channelStart; i < channelStart + width; i++)
            {
                // At the first channel on a later row, the rest is added as its own block from
                // that channel: a start of 30 with width 5 recurses with start 33 and width 2.
                if ((i - 1) / 32 != channelStartPage)
                {
                    depth++;
                    AddBlock_p(i, width - (i - channelStart), uid, depth);
                    break;
                }
            }


            Border bdr = new Border();
            block.MainBlock = bdr;
            bdr.BorderBrush = Brushes.Black;
            bdr.BorderThickness = new Thickness(0.5, 0.5, 0.5, 0.5);
            bdr.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(BlockColour));
            // The id is stored as the Border's Uid string so that a click can find its block.
            bdr.Uid = uid.ToString();
            grid_DMXgrid.Children.Add(bdr);
            Grid.SetColumn(bdr, (channelStart - 1) % 32);
            Grid.SetRow(bdr, (channelStart - 1) / 32);
            Grid.SetColumnSpan(bdr, width);

            TextBlock TXTblock = new TextBlock();
            TXTblock.Text = "ID:" + uid.ToString();
            TXTblock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(BlockSelectedColour));
            TXTblock.FontSize = 12;
            TXTblock.VerticalAlignment = VerticalAlignment.Top;
            TXTblock.HorizontalAlignment = HorizontalAlignment.Left;
            TXTblock.Margin = new Thickness(3, 0, 0, 0);
            bdr.Child = TXTblock;

            ToolTip toolTip = new ToolTip();
            toolTip.Content = uid.ToString();
            bdr.ToolTip = toolTip;
            block.toolTip = toolTip;

            // Every piece gets the click handler, so clicking any part selects the whole id.
            bdr.MouseDown += BorderChange;

            dmxBlocks.Add(block);
        }

        private void BorderChange(object sender, MouseButtonEventArgs e)
        {

            Border bdr = (Border)sender;
            foreach (DMXBlock block in dmxBlocks.ToList())
            {
                // Selection is deferred to the dispatcher at Background priority, while the event
                // is raised right away with the id as sender.
                if (block.MainBlock.Uid == bdr.Uid)
                {
                    Application.Current.Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() => SelBlock(block.UID)));
                    SelectionChanged?.Invoke(block.UID, e);
                    break;
                }
            }

          

        }


        public void DelBlock(int uid)
        {
            int index = 0;
            List<int> indicies = new List<int>();
            // Collects every piece with this id and takes it off the grid before the list is
            // touched.
            foreach (DMXBlock block in dmxBlocks)
            {
                if (block.UID == uid)
                {
                    grid_DMXgrid.Children.Remove(block.MainBlock);
                    indicies.Add(index);
                }
                index++;
            }
            // Each match removes the entry at the first matched index; the pieces that one
            // AddBlock call adds sit next to each other in the list.
            foreach (int indexes in indicies)
            {
                dmxBlocks.RemoveAt(indicies[0]);
            }
        }


        public void SelBlock(int uid)
        {
            // Blocks with this id get the selected fill, dark text and a thicker border; all
            // others get the plain fill and light text.
            foreach (DMXBlock block in dmxBlocks.ToList())
            {
                if (block.UID == uid)
                {
                    block.MainBlock.BorderBrush = Brushes.Black;
                    block.MainBlock.BorderThickness = new Thickness(1, 1, 1, 1);
                    block.MainBlock.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(BlockSelectedColour));
                    ((TextBlock)(block.MainBlock.Child)).Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(BlockColour));
                }
                else
                {
                    block.MainBlock.BorderBrush = Brushes.Black;
                    block.MainBlock.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(BlockColour));
                    block.MainBlock.BorderThickness = new Thickness(0.5, 0.5, 0.5, 0.5);
                    ((TextBlock)(block.MainBlock.Child)).Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(BlockSelectedColour));
                }
            }
        }


        public int modifyBlock(int channelStart, int width, int uid)
        {
            // Returns 1 and changes nothing for a range outside channels 1 to 512, such as a start
            // of 510 with width 4, which ends at 513; returns 0 after redrawing.
            if (channelStart < 1) return 1;
            if (width < 1) return 1;
            if (width > 512) return 1;

            if (channelStart + width - 1 > 512) return 1;

            DelBlock(uid);
            AddBlock(channelStart, width, uid);
            return 0;
        }
    }
}
