/*
 * Stores and reads per-user settings under HKEY_CURRENT_USER\SOFTWARE\SnippetStore-wpf. Plain
 * string values sit directly in that key. The code box colour and embedded font go into the
 * EmbeddedFontSettings subkey, and the general font goes into FontSettings. Each reader falls back
 * to fixed defaults (white, Arial, 12) when the key or value is absent, so reads made before any
 * write still return usable values.
 */
namespace SnippetStore.RegistryClass;

using Microsoft.Win32;


// Class for reading and writing Registry
class RegistryManagement
{
    public static void WriteStringRegistryKey(string registryKey, string registryValue)
    {
        // CreateSubKey opens the key or creates it if it is missing, so the first write also
        // creates the application's key.
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\SnippetStore-wpf"))
        {
            if (key == null)
            {
                return;
            }

            key.SetValue(registryKey, registryValue);

        }
    }
    public static string ReadStringRegistryKey(string registryKey)
    {
        // Stays null when either the key or the named value does not exist, so callers must handle
        // null.
        string registryvalue = null;

        using (RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\SnippetStore-wpf"))
        {
            if (key != null)
            {

                object value = key.GetValue(registryKey);
                if (value != null)
                {
                    registryvalue = value.ToString();
                }
            }
        }

        return registryvalue;
    }

    public static void WriteCodeBoxColor((int? r, int? g, int? b) rgbValue)
    {
        string subKeyPath = @"SOFTWARE\SnippetStore-wpf\EmbeddedFontSettings";
        // The colour components are written as separate values in the same subkey that holds the
        // embedded font settings.
        RegistryKey key = Registry.CurrentUser.CreateSubKey(subKeyPath);

        if (key != null)
        {
            // Write values to the "EmbeddedFontSettings" subkey
            key.SetValue("CodeBoxRed", rgbValue.r);
            key.SetValue("CodeBoxGreen", rgbValue.g);
            key.SetValue("CodeBoxBlue", rgbValue.b);
            
            key.Close();
        }
    }

    public static (int? r, int? g, int? b) ReadCodeBoxColor()
    {
        (int? r, int? g, int? b) colorValue = (default, default, default);

        string subKeyPath = @"SOFTWARE\SnippetStore-wpf\EmbeddedFontSettings";
        RegistryKey key = Registry.CurrentUser.OpenSubKey(subKeyPath);

        // A missing component defaults to 255, so a subkey with only CodeBoxRed set to 0 reads
        // back as (0, 255, 255).
        if (key != null)
        {
            // Read values from the "EmbeddedFontSettings" subkey
            colorValue.r = (int?)(key.GetValue("CodeBoxRed", 255));
            colorValue.g = (int?)(key.GetValue("CodeBoxGreen", 255));
            colorValue.b = (int?)(key.GetValue("CodeBoxBlue", 255));

            key.Close();

            return colorValue;
        }

        // No subkey at all means white.
        return (255, 255, 255);
    }

    public static void WriteEmbeddedFontFamilyType(string? fontFamily, double fontSize)
    {
        string subKeyPath = @"SOFTWARE\SnippetStore-wpf\EmbeddedFontSettings";
        RegistryKey key = Registry.CurrentUser.CreateSubKey(subKeyPath);
        if (key != null)
        {
            // Write values to the "EmbeddedFontSettings" subkey
            key.SetValue("FontFamily", fontFamily);
            // The size is saved as text and parsed back by ReadEmbeddedFontFamilyType.
            key.SetValue("FontSize", fontSize.ToString());
            key.Close();
        }
    }
    public static (string? fontFamily, double fontSize) ReadEmbeddedFontFamilyType()
    {
        string subKeyPath = @"SOFTWARE\SnippetStore-wpf\EmbeddedFontSettings";
        RegistryKey key = Registry.CurrentUser.OpenSubKey(subKeyPath);
        if (key != null)
        {
            // Read values from the "EmbeddedFontSettings" subkey
            string? fontFamily = key.GetValue("FontFamily", "Arial").ToString();
            // Unparseable text falls back to 12.0, so "14.5" yields 14.5 and "abc" yields 12.0.
            double fontSize = double.TryParse(key.GetValue("FontSize", "12").ToString(), out double s) ? s : 12.0;
            key.Close();
            return (fontFamily, fontSize);
        }
        return ("Arial", 12.0);
    }

    public static void WriteFontFamilyType(string? fontFamily, double fontSize)
    {        
        // Same layout as the embedded font methods but in the separate FontSettings subkey, so the
        // two fonts are stored independently.
        string subKeyPath = @"SOFTWARE\SnippetStore-wpf\FontSettings";
        RegistryKey key = Registry.CurrentUser.CreateSubKey(subKeyPath);
        if (key != null)
        {
            // Write values to the "FontSettings" subkey
            key.SetValue("FontFamily", fontFamily);
            key.SetValue("FontSize", fontSize.ToString());
            key.Close();
        }
    }
    public static (string? fontFamily, double fontSize) ReadFontFamilyType()
    {
        string subKeyPath = @"SOFTWARE\SnippetStore-wpf\FontSettings";
        RegistryKey key = Registry.CurrentUser.OpenSubKey(subKeyPath);

       if (key != null)
       {
            // Read values from the "FontSettings" subkey
            string? fontFamily = key.GetValue("FontFamily", "Arial").ToString();
            // Same parse-or-12.0 fallback as the embedded font reader.
            double fontSize = double.TryParse(key.GetValue("FontSize", "12").ToString(), out double s) ? s : 12.0;
            key.Close();
            return (fontFamily, fontSize);
       }
       return ("Arial", 12.0);
    }

}
