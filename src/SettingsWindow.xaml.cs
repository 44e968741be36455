/*
 * Builds a Properties object from the registry values, hands it to the property grid for editing
 * in place, and shows the stored code box colour in a picker. Save writes each value back and sets
 * DialogResult to true, which closes the window and is the signal MainWindow waits for before
 * reloading its tree.
 */
using SnippetStore.RegistryClass;
using System.Windows;
using System.Windows.Media;

namespace SnippetStore;

/// <summary>
/// Shows the registry settings in a property grid and writes them back on Save.
/// </summary>
public partial class SettingsWindow : Window
{
    /// <summary>
    /// The grid edits this instance directly, so Save reads the user's changes from it.
    /// </summary>
    private PropertyClass.Properties properties;

    public SettingsWindow()
    {
        InitializeComponent();

        var (editorFont, editorFontSize) = RegistryManagement.ReadFontFamilyType();
        var (codeboxFont, codeboxFontSize) = RegistryManagement.ReadEmbeddedFontFamilyType();
        properties = new PropertyClass.Properties
        {
            localConString = RegistryManagement.ReadStringRegistryKey("MongoConStringLocal"),
            cloudConString = RegistryManagement.ReadStringRegistryKey("MongoConStringCloud"),
            isUseLocalDb = RegistryManagement.ReadStringRegistryKey("UseLocalDb") == bool.TrueString,
            defaultSnipetEditorFont = editorFont!,
            defaultSnipetEditorFontSize = editorFontSize.ToString(),
            defaultCodeboxFont = codeboxFont!,
            defaultCodeboxFontSize = codeboxFontSize.ToString()
        };
        settingsGrid.SelectedObject = properties;

        var (r, g, b) = RegistryManagement.ReadCodeBoxColor();
        // A missing colour component falls back to 255, so an unset colour shows as white.
        codeBoxColorPicker.SelectedColor = Color.FromRgb((byte)(r ?? 255), (byte)(g ?? 255), (byte)(b ?? 255));
    }

    private void btnSave_Click(object sender, RoutedEventArgs e)
    {
        // Null strings are written as empty text.
        RegistryManagement.WriteStringRegistryKey("MongoConStringLocal", properties.localConString ?? "");
        RegistryManagement.WriteStringRegistryKey("MongoConStringCloud", properties.cloudConString ?? "");
        RegistryManagement.WriteStringRegistryKey("UseLocalDb", properties.isUseLocalDb.ToString());
        // A size that is not a number is stored as 12, the size the readers fall back to.
        RegistryManagement.WriteFontFamilyType(properties.defaultSnipetEditorFont,
            double.TryParse(properties.defaultSnipetEditorFontSize, out var editorFontSize) ? editorFontSize : 12.0);
        RegistryManagement.WriteEmbeddedFontFamilyType(properties.defaultCodeboxFont,
            double.TryParse(properties.defaultCodeboxFontSize, out var codeboxFontSize) ? codeboxFontSize : 12.0);
        // The stored colour is left unchanged when the picker holds no colour.
        if (codeBoxColorPicker.SelectedColor is Color color)
        {
            RegistryManagement.WriteCodeBoxColor((color.R, color.G, color.B));
        }
        DialogResult = true;
    }
}
