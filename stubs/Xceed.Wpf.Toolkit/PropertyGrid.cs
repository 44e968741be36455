// Stand-in for the Xceed WPF Toolkit's PropertyGrid: the selected object's public properties,
// grouped by [Category] and labelled by [DisplayName], each bound two-way to a text box (string)
// or a check box (bool).
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    public class PropertyGrid : ContentControl
    {
        private object? selectedObject;

        public object? SelectedObject
        {
            get => selectedObject;
            set
            {
                selectedObject = value;
                var panel = new StackPanel();
                var properties = value?.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance) ?? [];
                foreach (var category in properties.GroupBy(p => p.GetCustomAttribute<CategoryAttribute>()?.Category ?? "Misc"))
                {
                    var rows = new Grid();
                    rows.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    rows.ColumnDefinitions.Add(new ColumnDefinition());
                    foreach (var property in category)
                    {
                        // Every property that is not a bool gets a plain text box here, numbers
                        // included, whereas the Xceed grid picks typed editors such as numeric
                        // up-downs, enum drop-downs and colour pickers.
                        Control editor = property.PropertyType == typeof(bool) ? new CheckBox() : new TextBox();
                        editor.SetBinding(editor is CheckBox ? CheckBox.IsCheckedProperty : TextBox.TextProperty,
                            new Binding(property.Name) { Source = value, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                        var label = new Label { Content = property.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? property.Name };
                        rows.RowDefinitions.Add(new RowDefinition());
                        Grid.SetRow(label, rows.RowDefinitions.Count - 1);
                        Grid.SetRow(editor, rows.RowDefinitions.Count - 1);
                        Grid.SetColumn(editor, 1);
                        rows.Children.Add(label);
                        rows.Children.Add(editor);
                    }
                    panel.Children.Add(new GroupBox { Header = category.Key, Content = rows });
                }
                Content = new ScrollViewer { Content = panel };
            }
        }
    }
}
