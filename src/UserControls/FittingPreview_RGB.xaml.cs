/*
 * Shows a colour swatch driven by three consecutive channels, starting at the channel given to the
 * constructor, and lets the user drag the control around its parent. SetChVal stores one byte per
 * colour and repaints the swatch. The mouse handlers hooked in the constructor move the control
 * with a TranslateTransform, and the offset saved on button release is added to the next drag, so
 * moves build on each other.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Zenmedex.UserControls
{
    /// <summary>
    /// Interaction logic for FittingPreview_RGB.xaml
    /// </summary>
    public partial class FittingPreview_RGB : UserControl
    {
        /// <summary>
        /// mousePosition is where the press happened relative to the parent; prevX and prevY hold
        /// the offset left by the last finished drag.
        /// </summary>
        protected bool isDragging;
        private Point mousePosition;
        double prevX;
        double prevY;

        int Chstart;
        byte RED;
        byte GREEN;
        byte BLUE;

        public FittingPreview_RGB(int chstart)
        {
            InitializeComponent();
            MouseLeftButtonDown += UserControl_MouseLeftButtonDown;
            MouseLeftButtonUp += UserControl_MouseLeftButtonUp;
            MouseMove += UserControl_MouseMove;
            this.Chstart = chstart;
        }

        public void setName(string name)
        {
            lbl_name.Content = name;
        }

        public void SetChVal(int ch, byte val)
        {
            // A channel maps by its distance from Chstart: 0 is red, 1 is green, 2 is blue, so
            // Chstart 10 with ch 11 sets green. Any other channel changes no byte, but the swatch
            // is still repainted.
            if(ch - Chstart == 0)
            {
                RED = val;
            }
            if(ch - Chstart == 1)
            {
                GREEN = val;
            }
            if(ch - Chstart == 2)
            {
                BLUE = val;
            }
            setColour(RED, GREEN, BLUE);
        }
            private void setColour(byte r, byte g, byte b)
            {
                lbl_colour.Background = new SolidColorBrush(Color.FromRgb(r , g, b));
            }

            private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
            {
                isDragging = true;
                var draggableControl = sender as UserControl;
                mousePosition = e.GetPosition(this.Parent as UIElement);
                // Capturing the mouse keeps move and release events arriving even when the pointer
                // leaves the control.
                draggableControl.CaptureMouse();
            }

            private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
            {
                isDragging = false;
                var draggableControl = sender as UserControl;
                var transform = draggableControl.RenderTransform as TranslateTransform;
                if(transform != null) {
                    // Saving the offset here lets the next drag start from where this one ended.
                    prevX = transform.X;
                    prevY = transform.Y;
                }
                draggableControl.ReleaseMouseCapture();
            }

            private void UserControl_MouseMove(object sender, MouseEventArgs e)
            {
                var draggableControl = sender as UserControl;

                if (isDragging && draggableControl != null)
                {
                    Point currentPosition = e.GetPosition(this.Parent as UIElement);
                TranslateTransform transform = draggableControl.RenderTransform as TranslateTransform;
                    if (transform == null)
                    {
                        transform = new TranslateTransform();
                        draggableControl.RenderTransform = transform;
                    }
                    // The offset is the pointer's travel since the press plus the saved offset: a
                    // saved (20,0), a press at (100,50) and the pointer at (110,60) give (30,10).
                    transform.X = (currentPosition.X - mousePosition.X);
                    transform.Y = (currentPosition.Y - mousePosition.Y);
                    if (prevX != 0 || prevY != 0) {
                        transform.X += prevX;
                        transform.Y += prevY; 
                        }
                }
            }
        }
    }
