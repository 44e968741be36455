// Stand-in for the Xceed WPF Toolkit's DoubleUpDown: a text box holding a number that the Up and
// Down arrow keys spin by one.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit.PropertyGrid")]

namespace Xceed.Wpf.Toolkit
{
    public class SpinEventArgs : RoutedEventArgs
    {
    }

    public class DoubleUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double?), typeof(DoubleUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public double? Value
        {
            get => (double?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public double Minimum { get; set; } = double.MinValue;

        public event EventHandler<SpinEventArgs>? Spinned;

        public event RoutedPropertyChangedEventHandler<object>? ValueChanged;

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var upDown = (DoubleUpDown)d;
            if (e.NewValue is double value && !(double.TryParse(upDown.Text, out var shown) && shown == value))
            {
                upDown.Text = value.ToString(CultureInfo.CurrentCulture);
            }
            upDown.ValueChanged?.Invoke(upDown, new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue));
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            Value = double.TryParse(Text, out var value) ? Math.Max(value, Minimum) : null;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                // The step here is fixed at one and only Minimum bounds it; Xceed's DoubleUpDown
                // steps by its Increment property, also clamps to a Maximum, and its SpinEventArgs
                // carries the spin direction, which this empty class lacks.
                Value = Math.Max((Value ?? 0) + (e.Key == Key.Up ? 1 : -1), Minimum);
                Spinned?.Invoke(this, new SpinEventArgs());
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
