// Stand-in for the Xceed WPF Toolkit's ColorPicker: a drop-down of the named WPF colours.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Setting a colour that matches none of the named Colors leaves no item selected while
    /// SelectedColor keeps it; the Xceed picker is not limited to the named WPF colours.
    /// </summary>
    public class ColorPicker : ComboBox
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            nameof(SelectedColor), typeof(Color?), typeof(ColorPicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public Color? SelectedColor
        {
            get => (Color?)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        public event RoutedPropertyChangedEventHandler<Color?>? SelectedColorChanged;

        public ColorPicker()
        {
            foreach (var property in typeof(Colors).GetProperties())
            {
                var color = (Color)property.GetValue(null)!;
                Items.Add(new ComboBoxItem
                {
                    Content = new Rectangle { Width = 40, Height = 14, Fill = new SolidColorBrush(color) },
                    Tag = color,
                    ToolTip = property.Name
                });
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedItem is ComboBoxItem item)
            {
                SelectedColor = (Color)item.Tag;
            }
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (ColorPicker)d;
            picker.SelectedItem = picker.Items.Cast<ComboBoxItem>().FirstOrDefault(i => e.NewValue is Color c && c.Equals(i.Tag));
            picker.SelectedColorChanged?.Invoke(picker, new RoutedPropertyChangedEventArgs<Color?>((Color?)e.OldValue, (Color?)e.NewValue));
        }
    }
}
