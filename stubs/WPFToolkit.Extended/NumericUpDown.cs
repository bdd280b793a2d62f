// Stand-in for NumericUpDown of the WPFToolkit.Extended library, which no registry here serves: a text
// box for a number whose Text and Value are kept in step.
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Windows.Controls
{
    public class NumericUpDown : TextBox
    {
        public double Minimum { get; set; }

        public double Maximum { get; set; }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(NumericUpDown),
                new FrameworkPropertyMetadata(0.0, OnValueChanged));

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NumericUpDown)d).Text = e.NewValue.ToString();
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            double value;
            if (double.TryParse(Text, out value))
                Value = value;
        }
    }
}
