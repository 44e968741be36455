/*
 * Holds the editable application options (the database choice, the connection strings, and the
 * fonts for the snippet editor and code box) as plain auto-properties. The Category and
 * DisplayName attributes group and label them for a property-grid style editor.
 */
using System.ComponentModel;

namespace SnippetStore.PropertyClass;

public class Properties
{
    [Category("Database")]
    [DisplayName("Use local database")]
    public bool isUseLocalDb
    {get; set;}
    
    [Category("Database")]
    [DisplayName("Connection string for cloud db.")]
    public string cloudConString
    { get; set; }

    [Category("Database")]
    [DisplayName("Connection string for local db.")]
    public string localConString
    { get; set; }

    [Category("Snippet editor")]
    [DisplayName("Default snipet editor font")]
    public string defaultSnipetEditorFont
    {get;set;}

    /// <summary>
    /// Font sizes are kept as strings, so callers must parse them before use.
    /// </summary>
    [Category("Snippet editor")]
    [DisplayName("Default snipet editor font size")]
    public string defaultSnipetEditorFontSize
    { get; set; }

    [Category("Codebox")]
    [DisplayName("Default codebox font")]
    public string defaultCodeboxFont
    { get; set; }

    [Category("Codebox")]
    [DisplayName("Default codebox font size")]
    public string defaultCodeboxFontSize
    { get; set; }
}
