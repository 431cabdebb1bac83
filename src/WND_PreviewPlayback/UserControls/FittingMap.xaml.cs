/*
 * Lays out one box per fitting from the global fitting list on a canvas, plus a background image,
 * and lets the user move and resize them with the mouse. The constructor builds the fitting nodes
 * in a grid and then takes the size and position saved in the project file for any matching UID. A
 * left-button press on a rectangle or on the image picks a drag mode from where the cursor sits
 * inside that element. cvs_MouseMove then applies that mode to the selected node until the button
 * is released or the cursor leaves the canvas. _currentDragAction, _selectedFittingNode and
 * _initialRectangle_cursorLocation carry that state between the handlers, and left-Ctrl clicks use
 * the same fields to copy one node's size onto others.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Zenmedex.objects_classes;

namespace Zenmedex.WND_PreviewPlayback.UserControls
{
    /// <summary>
    /// Interaction logic for FittingMap.xaml
    /// </summary>
    public partial class FittingMap : UserControl
    {

        // Draggable Nodes
        private DragType _currentDragAction;
        /// <summary>
        /// Cursor offset from the grabbed element's top-left corner at press time, so a move keeps
        /// the same point of the node under the cursor.
        /// </summary>
        private Point _initialRectangle_cursorLocation;
        /// <summary>
        /// Node being dragged, or the size source while left-Ctrl copying; it can be a fitting node
        /// or the background image node.
        /// </summary>
        private objects_classes.MapNode _selectedFittingNode;
        private objects_classes.MapNode _BackgroundImageNode;
        private PreviewPlayback_VM _VM;
        private bool _copyNodeModeActive = false;
        private bool _copyNodeFirstSelected = false;

        /// <summary>
        /// None is 0, the default for the field, so no drag is active until a press sets one.
        /// </summary>
        private enum DragType
        {
            None = 0,
            Move,
            RightEdge,
            BottomEdge,
            BottomRightCorner
        }

        public FittingMap()
        {
            InitializeComponent();
            _VM = GlobalSettings.PP_VM;
            this.DataContext = _VM;

            // Grid layout: each node advances x by 125 before placement, so the first node sits at
            // (125,125); x goes past 2500 only on the 21st node, which wraps to x=125, y=250,
            // giving 20 nodes per row.
            double x = 0;
            double y = 125;

            GlobalSettings.PP_VM.fittingNodes.Clear();
            foreach (FittingDetails fd in GlobalSettings.viewModel.List_Fittings)
            {
                x = x + 125;
                if (x > 2500)
                {
                    x = 125;
                    y = y + 125;
                }
                objects_classes.MapNode node = new objects_classes.MapNode();
                node.Name = fd.NameID;
                node.Width = 100;
                node.Height = 100;
                node.X = x;
                node.Y = y;
                node.UID = fd.UID;
                node.Colour = Color.FromRgb(0, 0, 0);
                GlobalSettings.PP_VM.fittingNodes.Add(node);
            }

            // Saved nodes whose UID matches no current fitting are ignored, and fittings with no
            // saved entry keep their grid position; a match copies size and position but not
            // colour.
            foreach (objects_classes.MapNode mapNode in GlobalSettings.projectFile.fittingMapNodes)
            {
                foreach (objects_classes.MapNode fittingNode in GlobalSettings.PP_VM.fittingNodes)
                {
                    if (mapNode.UID == fittingNode.UID)
                    {
                        fittingNode.Width = mapNode.Width;
                        fittingNode.Height = mapNode.Height;
                        fittingNode.X = mapNode.X;
                        fittingNode.Y = mapNode.Y;
                    }
                }
            }

            _BackgroundImageNode = GlobalSettings.projectFile.ProjectPreview_BackgroundImageNode;
            FittingMapUserImage.Source = null;
            FittingMapUserImage.DataContext = _BackgroundImageNode;

            // Without an existing file the image source stays null, but the node still serves as
            // the image's DataContext.
            if (System.IO.File.Exists(GlobalSettings.projectFile.ProjectPreview_BackgroundImageLocation))
            {
                BitmapImage bi = new BitmapImage(new Uri(GlobalSettings.projectFile.ProjectPreview_BackgroundImageLocation));
                FittingMapUserImage.Source = bi;
                _BackgroundImageNode.Opacity = .3;
            }
        }

        /// <summary>
        /// Sizes the background node to the bitmap's Width and Height and resets opacity to 0.3,
        /// replacing any earlier size or opacity.
        /// </summary>
        public void SetBackgroundImage(string FileLoc)
        {
            BitmapImage bi = new BitmapImage(new Uri(FileLoc));
            FittingMapUserImage.Source = bi;
            _BackgroundImageNode.Width = bi.Width;
            _BackgroundImageNode.Height = bi.Height;
            _BackgroundImageNode.Opacity = .3;
        }

        public void SetBackgroundImageOpacity(double opacity)
        {
            _BackgroundImageNode.Opacity = opacity;
        }

        public void RemoveBackgroundImage()
        {
            FittingMapUserImage.Source = null;
        }

        /// <summary>
        /// Sets the colour on every node with that UID, not only the first one found.
        /// </summary>
        public void SetFittingColour(int UID, Color color)
        {
            foreach (objects_classes.MapNode mapNode in _VM.fittingNodes)
            {
                if (UID == mapNode.UID)
                {
                    mapNode.Colour = color;
                }
            }
        }

        /// <summary>
        /// Does nothing unless a left-button press on a rectangle or the image has set a drag mode;
        /// the selected node's X, Y, Width and Height are written directly here.
        /// </summary>
        private void cvs_MouseMove(object sender, MouseEventArgs e)
        {
            if (_currentDragAction != DragType.None)
            {
                var cursorPosition = e.GetPosition(cvs);

                switch (_currentDragAction)
                {
                    case DragType.Move:
                        // Subtracting the grab offset keeps the clicked point under the cursor: a
                        // node at left 300 clicked at x=320 has offset 20, so moving the cursor to
                        // x=420 puts X at 400.
                        var newRectPositionX = cursorPosition.X - _initialRectangle_cursorLocation.X;
                        var newRectPositionY = cursorPosition.Y - _initialRectangle_cursorLocation.Y;

                        if (newRectPositionX < 0)
                            newRectPositionX = 0.0;
                        // The right clamp runs after the left one, so for a node wider than the
                        // canvas it wins and X can end up negative.
                        if ((newRectPositionX + (_selectedFittingNode.Width)) > cvs.ActualWidth)
                            newRectPositionX = cvs.ActualWidth - (_selectedFittingNode.Width);

                        // The top is clamped to 20, not 0, so a node's Y never goes below 20 while
                        // being moved.
                        if (newRectPositionY - 20 < 0)
                            newRectPositionY = 20;
                        if ((newRectPositionY + (_selectedFittingNode.Height)) > cvs.ActualHeight)
                            newRectPositionY = cvs.ActualHeight - (_selectedFittingNode.Height);

                        _selectedFittingNode.X = newRectPositionX;
                        _selectedFittingNode.Y = newRectPositionY;
                        break;
                    case DragType.RightEdge:
                        // Width is measured from the node's left edge to the cursor, with a floor
                        // of 30: a node at X=200 with the cursor at 215 gets width 30, not 15.
                        var newWidth = cursorPosition.X - _selectedFittingNode.X;
                        if (newWidth < 30) newWidth = 30;
                        _selectedFittingNode.Width = newWidth;
                        break;
                    case DragType.BottomEdge:
                        var newHeight = cursorPosition.Y - _selectedFittingNode.Y;
                        if (newHeight < 30) newHeight = 30;
                        _selectedFittingNode.Height = newHeight;
                        break;
                    case DragType.BottomRightCorner:
                        var newHeight2 = cursorPosition.Y - _selectedFittingNode.Y;
                        if (newHeight2 < 30) newHeight2 = 30;
                        _selectedFittingNode.Height = newHeight2;

                        var newWidth2 = cursorPosition.X - _selectedFittingNode.X;
                        if (newWidth2 < 30) newWidth2 = 30;
                        _selectedFittingNode.Width = newWidth2;
                        break;
                }
            }
        }

        /// <summary>
        /// The override cursor is kept during a drag so the resize or move cursor stays visible if
        /// the pointer runs ahead of the rectangle.
        /// </summary>
        private void Rectangle_MouseLeave(object sender, MouseEventArgs e)
        {
            var rectangle = (Rectangle)sender;
            rectangle.Stroke = Brushes.Transparent;
            if (_currentDragAction == DragType.None)
                Mouse.OverrideCursor = null;
        }

        private void rectangle_MouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            _currentDragAction = DragType.None;
        }

        /// <summary>
        /// A left-Ctrl press never sets a drag mode, so copying sizes cannot also move a node.
        /// </summary>
        private void rectangle_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            var rectangle = (Rectangle)sender;

            objects_classes.MapNode node = (objects_classes.MapNode)rectangle.DataContext;
            
            // The first left-Ctrl click stores the size source; every later left-Ctrl click copies
            // that width and height onto the clicked node until a plain click clears
            // _copyNodeFirstSelected.
            if(Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                if (_copyNodeFirstSelected)
                {
                    node.Width = _selectedFittingNode.Width;
                    node.Height = _selectedFittingNode.Height;
                }
                else
                {
                    _copyNodeFirstSelected = true;
                    _selectedFittingNode = node;
                }
            }
            else
            {
                _copyNodeFirstSelected = false;
                _selectedFittingNode = node;

                // Removing and re-adding moves the clicked node to the end of fittingNodes.
                _VM.fittingNodes.Remove(node);
                _VM.fittingNodes.Add(node);

                var rectanglePosition = new Point();
                // Offset of the cursor inside the rectangle, read from its attached Canvas.Left
                // and Canvas.Top; UpdateDragType reads it and the Move case in cvs_MouseMove
                // reuses it.
                rectanglePosition.X = e.GetPosition(cvs).X - Canvas.GetLeft(rectangle);
                rectanglePosition.Y = e.GetPosition(cvs).Y - Canvas.GetTop(rectangle);
                _initialRectangle_cursorLocation = rectanglePosition;

                _currentDragAction = UpdateDragType(_initialRectangle_cursorLocation, rectangle);
            }
        }

        /// <summary>
        /// While the button is held, the border and cursor show the active drag mode; otherwise
        /// they preview the mode a press at the current cursor position would pick.
        /// </summary>
        private void rectangle_mouseMove(object sender, MouseEventArgs e)
        {
            var rectangle = (Rectangle)sender;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                UpdateRectangleCursor(_currentDragAction);
                UpdateRectangleBorder(_currentDragAction, rectangle);
            }
            else
            {
                var tempDragType = UpdateDragType(e.GetPosition(rectangle), rectangle);
                UpdateRectangleBorder(tempDragType, rectangle);
                UpdateRectangleCursor(tempDragType);
            }
        }
        /// <summary>
        /// DragType.None leaves the cursor as it is; clearing it is done by the leave and button-up
        /// handlers.
        /// </summary>
        private void UpdateRectangleCursor(DragType dragType)
        {
            switch (dragType)
            {
                case DragType.RightEdge:
                    Mouse.OverrideCursor = Cursors.SizeWE;
                    break;
                case DragType.BottomEdge:
                    Mouse.OverrideCursor = Cursors.SizeNS;
                    break;
                case DragType.BottomRightCorner:
                    Mouse.OverrideCursor = Cursors.SizeNWSE;
                    break;
                case DragType.Move:
                    Mouse.OverrideCursor = Cursors.SizeAll;
                    break;
            }
        }

        /// <summary>
        /// Resize modes get a yellow border and also set the resize cursor; Move gets a white
        /// border; None leaves the stroke as it is.
        /// </summary>
        private void UpdateRectangleBorder(DragType dragType, Rectangle rectangle)
        {
            switch (dragType)
            {
                case DragType.RightEdge:
                    rectangle.Stroke = Brushes.Yellow;
                    rectangle.StrokeThickness = 3;
                    Mouse.OverrideCursor = Cursors.SizeWE;
                    break;
                case DragType.BottomEdge:
                    rectangle.Stroke = Brushes.Yellow;
                    rectangle.StrokeThickness = 3;
                    Mouse.OverrideCursor = Cursors.SizeNS;
                    break;
                case DragType.BottomRightCorner:
                    rectangle.Stroke = Brushes.Yellow;
                    rectangle.StrokeThickness = 3;
                    Mouse.OverrideCursor = Cursors.SizeNWSE;
                    break;
                case DragType.Move:
                    rectangle.Stroke = Brushes.White;
                    rectangle.StrokeThickness = 3;
                    break;
            }
        }

        /// <summary>
        /// A point in the last 5% of the rectangle's Width or Height counts as that edge, and a
        /// point in both counts as the corner: for a 100-wide, 100-tall rectangle, (97, 40) gives
        /// RightEdge and (97, 98) gives BottomRightCorner. This overload reads the declared Width
        /// and Height.
        /// </summary>
        private DragType UpdateDragType(Point p, Rectangle rectangle)
        {

            bool InBottomRight = false;
            bool InBottom = false;

            if (p.X > rectangle.Width - rectangle.Width * EdgeDetectionPercent)
            {
                InBottomRight = true;
            }

            if (p.Y > rectangle.Height - rectangle.Height * EdgeDetectionPercent)
            {
                InBottom = true;
            }

            if (InBottom && InBottomRight)
                return DragType.BottomRightCorner;
            else if (InBottomRight)
                return DragType.RightEdge;
            else if (InBottom)
                return DragType.BottomEdge;
            else
                return DragType.Move;
        }

        /// <summary>
        /// Fraction of the element's width or height, measured from its right or bottom edge, that
        /// counts as a resize handle.
        /// </summary>
        private const double EdgeDetectionPercent = 0.05;


        /// <summary>
        /// As with the rectangles, the cursor is left in place while a drag is running.
        /// </summary>
        private void BackgroundImage_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_currentDragAction == DragType.None)
                Mouse.OverrideCursor = null;
        }

        private void BackgroundImage_MouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            _currentDragAction = DragType.None;
        }

        /// <summary>
        /// Same press logic as for rectangles but without the reordering step; selecting the
        /// background node lets cvs_MouseMove move or resize it, and left-Ctrl copying can pass
        /// sizes between the image and fitting nodes.
        /// </summary>
        private void BackgroundImage_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            var image = (Image)sender;

            objects_classes.MapNode node = (objects_classes.MapNode)image.DataContext;

            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                if (_copyNodeFirstSelected)
                {
                    node.Width = _selectedFittingNode.Width;
                    node.Height = _selectedFittingNode.Height;
                }
                else
                {
                    _copyNodeFirstSelected = true;
                    _selectedFittingNode = node;
                }
            }
            else
            {
                _copyNodeFirstSelected = false;
                _selectedFittingNode = node;

                var rectanglePosition = new Point();
                rectanglePosition.X = e.GetPosition(cvs).X - Canvas.GetLeft(image);
                rectanglePosition.Y = e.GetPosition(cvs).Y - Canvas.GetTop(image);
                _initialRectangle_cursorLocation = rectanglePosition;

                _currentDragAction = UpdateDragType(_initialRectangle_cursorLocation, image);
            }

        }

        /// <summary>
        /// Only the cursor changes here; the image gets no highlight border.
        /// </summary>
        private void BackgroundImage_mouseMove(object sender, MouseEventArgs e)
        {
            var image = (Image)sender;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                UpdateRectangleCursor(_currentDragAction);
            }
            else
            {
                var tempDragType = UpdateDragType(e.GetPosition(image), image);
                UpdateRectangleCursor(tempDragType);
            }

        }

        /// <summary>
        /// Same edge test as the Rectangle overload, but it uses the rendered ActualWidth and
        /// ActualHeight of the image.
        /// </summary>
        private DragType UpdateDragType(Point p, Image image)
        {

            bool InBottomRight = false;
            bool InBottom = false;

            if (p.X > image.ActualWidth - (image.ActualWidth * EdgeDetectionPercent))
            {
                InBottomRight = true;
            }

            if (p.Y > image.ActualHeight - (image.ActualHeight * EdgeDetectionPercent))
            {
                InBottom = true;
            }

            if (InBottom && InBottomRight)
                return DragType.BottomRightCorner;
            else if (InBottomRight)
                return DragType.RightEdge;
            else if (InBottom)
                return DragType.BottomEdge;
            else
                return DragType.Move;
        }

        /// <summary>
        /// Releasing the button anywhere on the canvas ends the drag, even if the element under the
        /// cursor is not the one being dragged.
        /// </summary>
        private void cvs_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _currentDragAction = DragType.None;
            Mouse.OverrideCursor = null;

        }

        /// <summary>
        /// Leaving the canvas ends any drag, so a later move back onto it does not resume the drag.
        /// </summary>
        private void cvs_MouseLeave(object sender, MouseEventArgs e)
        {
            _currentDragAction = DragType.None;
            Mouse.OverrideCursor = null;
        }
    }
}
