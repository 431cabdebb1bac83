/*
 * A numeric spinner that holds a double and shows it in txtNum. The buttons add or subtract Step
 * (default 1) and clamp the result to MinValue..MaxValue (default 0..100), and setting either
 * bound pulls the current value inside it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zenmedex.UserControls
{
    /// <summary>
    /// Interaction logic for NumericUpDown.xaml
    /// </summary>
    public partial class NumericUpDown : UserControl
    {
        double _numValue;
        double _minValue;
        private double _step = 1;
        private double _maxValue = 100;

        /// <summary>
        /// Setting NumValue refreshes the text but does not clamp; callers clamp afterwards.
        /// </summary>
        public double NumValue { get => _numValue; set {
                _numValue = value;
                txtNum.Text = _numValue.ToString(); } }

        public double Step { get => _step; set => _step = value; }

        public double MinValue { get => _minValue; 
            set { _minValue = value; if (NumValue < _minValue) { NumValue = _minValue; } } }
        public double MaxValue { get => _maxValue; 
            set { _maxValue = value; if (NumValue > _maxValue) { NumValue = _maxValue; } } }


        public NumericUpDown()
        {
            InitializeComponent();
            txtNum.Text = _numValue.ToString();
        }

        private void cmdUp_Click(object sender, RoutedEventArgs e)
        {
            // The value steps first and is then clamped: 99.5 with a step of 1 becomes 100.5, then
            // 100.
            NumValue += _step;
            if (NumValue > _maxValue) NumValue = _maxValue;
        }

        private void cmdDown_Click(object sender, RoutedEventArgs e)
        {
            NumValue -= _step;
            if (NumValue < _minValue) NumValue = _minValue;
        }

        private void txtNum_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void txtNum_TextInput(object sender, TextCompositionEventArgs e)
        {
            if (txtNum == null) { return; }
            // A parsed number is kept as it is, without clamping to the bounds.
            if (Double.TryParse(txtNum.Text, out double newValue))
            {
                _numValue = newValue;
                txtNum.Text = _numValue.ToString();
                return;
            }
            else
            {
                // Text that does not parse makes the value snap to the nearest multiple of Step: 7
                // with a step of 5 gives Math.Round(1.4) = 1, so the value becomes 5.
                _numValue = Math.Round(_numValue / _step, 0) * _step;
                txtNum.Text = _numValue.ToString();
            }
        }
    }
}
