/*
 * A WPF window for creating a snippet or editing an existing one. The rich text editor's formatted
 * content is saved as a XAML package, compressed, and written to a MongoDB collection. The
 * constructor starts loading languages, applies the font settings stored in the registry, and for
 * an existing snippet fills the form and locks its name and language. The snippet names loaded at
 * construction drive the duplicate-name check on the name box. On save, new snippets are added to
 * the tree collection the caller passed in, so they appear wherever that collection is bound.
 * Toolbar handlers format the current selection, and caret moves sync the toolbar back.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Xceed.Wpf.Toolkit;
using SnippetStore.RegistryClass;
using System.Windows.Media;
using SnippetStore.ConnectionClass;
using SnippetStore.MongoClass;
using SnippetStore.SnipDatabase;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Markup;
using SnippetStore.SnipLanguageGr;
using SnippetStore.SnipFunctions;
using SnippetStore.CompressionClass;
using SnippetStore.Messages;
using System.Windows.Documents.Serialization;
using System.Windows.Threading;
using System.Data.SqlTypes;
using MongoDB.Driver;


namespace SnippetStore
{
    /// <summary>
    /// Interaction logic for NewSnippet.xaml
    /// </summary>
    public partial class NewSnippet : Window
    {
        /// <summary>
        /// Each database method builds its own store from this object and passes it a collection
        /// name.
        /// </summary>
        ConnectionManagement conMgmnt = new ConnectionManagement();
        /// <summary>
        /// Both edit fields are set together at the end of LoadEditbleDataAsync; SaveButton_Click
        /// uses them to choose an update over an insert.
        /// </summary>
        private bool _editMode;
        private string? _editableId;
        /// <summary>
        /// Starts as an empty list, so a name check that runs before PrepareSnipNameList finds no
        /// match. After an insert the new name is appended, so typing that name again is blocked.
        /// </summary>
        List<string> _snipNames = new List<string>();
        /// <summary>
        /// This is the caller's own collection instance, not a copy, so adding or removing groups
        /// here changes the caller's tree.
        /// </summary>
        ObservableCollection<SnipLanguageGroup> _snippetTreeData;
        /// <summary>
        /// The value is 16 × 1024 × 1024 bytes. It is compared only with the compressed editor
        /// content, not with the whole stored document.
        /// </summary>
        private int _maxDocumentSize = 16777216;
        
        
        public NewSnippet(SnippetDatabase snippet, ObservableCollection<SnipLanguageGroup> snippetTreeData)
        {
            InitializeComponent();
            // The task is not awaited, so the constructor may continue before the language list is
            // filled; it is kept for the continuation below.
            var languagesLoaded = UpdateLanguages();
            // Fonts are applied to the still empty document; an edited snippet's loaded content
            // then replaces it with its own saved formatting.
            ApplyFontSettingsToRichTextBox();
            if (snippet != null)
            {
                // Not awaited: the name, language and keywords are set at once, but the document
                // load and the edit-mode fields follow only after decompression finishes.
                LoadEditbleDataAsync(snippet);
                // The language is selected again once the list has been filled, since an item
                // that is not in the list cannot be selected.
                languagesLoaded.ContinueWith(_ => NewSnippetLanguage.SelectedItem = snippet.SnipLanguage, TaskScheduler.FromCurrentSynchronizationContext());
                this.Title = "Edit snippet - " + snippet.SnipName;
                
            }
            // The name box was already filled by LoadEditbleDataAsync while the list was still
            // empty, so an edited snippet's own name is not flagged as a duplicate.
            PrepareSnipNameList();
            TimerInit();
            _snippetTreeData = snippetTreeData;
        }

        private void TimerInit()
        {

            // The timer is created locally and is stopped when the window closes. Each tick
            // recompresses the whole document to refresh progSize, so the cost of a tick grows
            // with the document size.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(15);
            timer.Tick += Timer_Tick;
            Closed += (s, e) => timer.Stop();
            timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            progSize.IsEnabled = true;
            // This is the same compressed length that SaveButton_Click compares against
            // _maxDocumentSize.
            progSize.Value = CompressionManagement.Compress(GetRichTextBoxContent(newSnippetCodeBox)).Length;
        }

        private void PrepareSnipNameList()
        {
            MongoSnipStore mongoSnipStore = new MongoSnipStore(conMgmnt.GetCollection<SnippetDatabase>("SnippetStore-wpf-comp"));            
            // Only the names are kept. The check in NewSnippetSnipName_TextChanged uses
            // List.Contains, which is an exact, case-sensitive match.
            _snipNames = mongoSnipStore.GetSnipets().AsQueryable().Select(l => l.SnipName).ToList();
            
        }

        private async Task LoadEditbleDataAsync(SnippetDatabase snippet)
        {
            NewSnippetSnipName.Text = snippet.SnipName;
            NewSnippetLanguage.SelectedItem = snippet.SnipLanguage;
            foreach (string keyword in snippet.SnipKeywords)
            {
                lbSnipKeywords.Items.Add(keyword);    
                

            }
            // Reverses the save path: decompression yields the XAML package bytes that
            // GetRichTextBoxContent produced before compression.
            using (MemoryStream ms = new MemoryStream(await CompressionManagement.Decompress(snippet.SnipCode)))
            {
                // Loading over the full range replaces the whole document, including the font
                // applied in ApplyFontSettingsToRichTextBox.
                new TextRange(newSnippetCodeBox.Document.ContentStart, newSnippetCodeBox.Document.ContentEnd).Load(ms, DataFormats.XamlPackage);                                                                                                                           
            }
                        
            // With name and language locked, an edit cannot rename or move a snippet, so the tree
            // grouping stays valid without being updated.
            NewSnippetLanguage.IsEnabled = false;
            NewSnippetSnipName.IsEnabled = false;
            _editMode = true;    
            _editableId = snippet.Id;

        }


        private void ApplyFontSettingsToRichTextBox()
        {
            // The font list is sorted by family name, and the stored font name is set as combo
            // text rather than as a selected item.
            AddNewSnipFontFamilyList.ItemsSource = Fonts.SystemFontFamilies.OrderBy(f => f.Source);
            var (fontName, fontSize) = RegistryManagement.ReadFontFamilyType();
            AddNewSnipFontFamilyList.Text = fontName; 
            AddNewSnipFontSize.Text = fontSize.ToString();            
            // Selecting everything first makes the stored font and size apply to the whole
            // document, not just at the caret.
            newSnippetCodeBox.SelectAll();
            newSnippetCodeBox.Selection.ApplyPropertyValue(Block.FontFamilyProperty, fontName);
            newSnippetCodeBox.Selection.ApplyPropertyValue(Block.FontSizeProperty, fontSize);
        }

        private async Task UpdateLanguages()
        {
            MongoLanguage mongoLanguage = new MongoLanguage(conMgmnt.GetCollection<Languages>("Languages"));
            var listFromDb = await mongoLanguage.GetLanguagesAsync();
            // Clearing first means a repeated call does not duplicate entries; null names from the
            // database are skipped.
            NewSnippetLanguage.Items.Clear();
            foreach (string language in listFromDb)
            {
                if (language != null)
                    NewSnippetLanguage.Items.Add(language);
            }


        }

        public void DeleteSnippetFromTree(string snippetId)
        {

            //Iterate through all language groups and remove the snippet from the relevant group
            foreach (var langGroup in _snippetTreeData.ToList())
            {
                var snippetToRemove = langGroup.Snippets.FirstOrDefault(s => s.Id == snippetId);
                if (snippetToRemove != null)
                {
                    // Only the first match is removed. For example, a group whose only snippet has
                    // this id ends up empty and is then removed as a group.
                    langGroup.Snippets.Remove(snippetToRemove);
                    //if language group contains snippets, exit the loop
                    if (langGroup.Snippets.Any())
                        break;
                    //if removed the last snippet of the Group, remove the Group group      
                    _snippetTreeData.Remove(langGroup);
                    break;

                }



            }
        }

        private async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            
            
            MongoSnipStore mongoSnipStore = new MongoSnipStore(conMgmnt.GetCollection<SnippetDatabase>("SnippetStore-wpf-comp"));
            SnippetDatabase snippet = new SnippetDatabase();

            // A compressed length of exactly 16777216 bytes passes; one byte more shows the size
            // message and nothing is saved.
            if (CompressionManagement.Compress(GetRichTextBoxContent(newSnippetCodeBox)).Length <= _maxDocumentSize)
            {

                // A name of only spaces passes this check, since only the empty string is
                // rejected.
                if (NewSnippetLanguage.SelectedItem != null && NewSnippetSnipName.Text != "" && lbSnipKeywords.Items.Count > 0)
                {
                    /* Save snippet to DB*/
                    snippet.SnipLanguage = NewSnippetLanguage.Text;
                    snippet.SnipName = NewSnippetSnipName.Text;
                    foreach (var keyword in lbSnipKeywords.Items)
                    {
                        if (keyword != null)
                            snippet.SnipKeywords.Add(keyword.ToString()!);
                    }
                    snippet.SnipCode = CompressionManagement.Compress(GetRichTextBoxContent(newSnippetCodeBox));
                    // Set on both the insert and the edit path.
                    snippet.SnipCreatedDate = DateTime.Now;

                    if (_editMode)
                    {
                        if (_editableId != null)
                        {

                            // After the update the window closes; the reset steps after this
                            // branch still run on the closed window.
                            await mongoSnipStore.SaveModifyAsync(snippet, _editableId);

                            newSnippetCodeBox.Document.Blocks.Clear();
                            NewSnippetSnipName.Text = string.Empty;
                            this.Close();
                        }
                    }
                    else if (_snipNames != null)
                    {
                        // The view count starts at zero only for new snippets; edits do not set
                        // it.
                        snippet.NoOfView = 0;
                        await mongoSnipStore.AddSnippetAsync(snippet);
                        // Appending the name makes the name box mark it as taken if it is typed
                        // again in this window.
                        _snipNames.Add(snippet.SnipName);
                        //Add new item to snippetTreeData
                        var langGroup = _snippetTreeData.FirstOrDefault(g => g.Language == NewSnippetLanguage.Text);


                        if (langGroup != null)
                        {

                            langGroup.Snippets.Add(snippet);
                        }
                        else
                        {
                            SnipLanguageGroup snipLanguageList = new SnipLanguageGroup
                            {
                                Language = NewSnippetLanguage.Text,
                                Snippets = new ObservableCollection<SnippetDatabase>
                                {
                                     snippet
                                }
                            };
                            _snippetTreeData.Add(snipLanguageList);

                        }
                    }
                    // Keywords and language are not cleared, so a following snippet starts with
                    // them.
                    newSnippetCodeBox.Document.Blocks.Clear();
                    NewSnippetSnipName.Text = string.Empty;
                    newSnippetCodeBox.FontFamily = new System.Windows.Media.FontFamily(AddNewSnipFontFamilyList.Text);
                    // double.Parse needs the size box text to be a number.
                    newSnippetCodeBox.FontSize = double.Parse(AddNewSnipFontSize.Text);
                }
                else
                {
                    MsgBox newMsgBox = new MsgBox(MsgBox.DialogType.Information, "Please check and fill following : Language, Snippet name and Keyword");
                    newMsgBox.ShowDialog();
                }
            }
            else
            {
                MsgBox newMsgBox = new MsgBox(MsgBox.DialogType.Information, $"The document exceeds the maximum size allowed by the database ({_maxDocumentSize} bytes) and cannot be saved. Please reduce its size and try again.");
                newMsgBox.ShowDialog();
            }
        }



        /// <summary>
        /// Saves the full content in XAML package format, the same format LoadEditbleDataAsync
        /// reads back. This is the input to both the size check and the stored code.
        /// </summary>
        private byte[] GetRichTextBoxContent(System.Windows.Controls.RichTextBox richTextBox)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                var textRange = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
                textRange.Save(memoryStream, DataFormats.XamlPackage);
                return memoryStream.ToArray();
            }
        }

        private void NewSnippetSnipName_TextChanged(object sender, TextChangedEventArgs e)
        {

            // FindName returns null until the template is applied, which is why each border use is
            // guarded.
            var border = (Border)NewSnippetSnipName.Template.FindName("SnipNameBorder", NewSnippetSnipName);


            if (_snipNames != null)
            {
                if (_snipNames.Contains(NewSnippetSnipName.Text))
                {
                    // Set the background color to red
                    if (border != null)
                        border.Background = new SolidColorBrush(Colors.IndianRed);
                    // A taken name disables the add button; the red border shows why.
                    btnAddSnippet.IsEnabled = false;
                }
                else
                {

                    if (border != null)
                        border.Background = new SolidColorBrush(Color.FromRgb(238, 245, 253));
                    btnAddSnippet.IsEnabled = true;
                }
            }

        }


        private void btnAddKeyword_Click(object sender, RoutedEventArgs e)
        {
            // Empty text is skipped. Duplicate or whitespace-only keywords are still accepted.
            if (NewSnippetKeywords.Text != null && NewSnippetKeywords.Text != "")
            {
                lbSnipKeywords.Items.Add(NewSnippetKeywords.Text);
                NewSnippetKeywords.Text = string.Empty;
            }
        }

        private void btnRemoveKeyword_Click(object sender, RoutedEventArgs e)
        {
            if (lbSnipKeywords.SelectedItem != null)
            {
                lbSnipKeywords.Items.Remove(lbSnipKeywords.SelectedItem);
            }
        }

        private void AddNewSnipFontFamilyList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (newSnippetCodeBox.Selection != null)
            {
                // Uses the combo's selected value, so typing a font name without selecting it
                // changes nothing here.
                newSnippetCodeBox.Selection.ApplyPropertyValue(Block.FontFamilyProperty, AddNewSnipFontFamilyList.SelectedValue);
            }
        }


        private void btnCodeBox_Click(object sender, RoutedEventArgs e)
        {
            RichTextObjectManagement codeBoxCreator = new RichTextObjectManagement();

            // The returned box replaces the field that every other handler formats and saves.
            newSnippetCodeBox = codeBoxCreator.CreateCodeBoxParagraph(newSnippetCodeBox);
        }

        private void btnList_Click(object sender, RoutedEventArgs e)
        {


            RichTextObjectManagement listCreator = new RichTextObjectManagement();

            // No font selected throws; an empty size box takes the editor's size.
            newSnippetCodeBox = listCreator.CreateListParagraph(newSnippetCodeBox, (System.Windows.Media.FontFamily)AddNewSnipFontFamilyList.SelectedItem, AddNewSnipFontSize.Value ?? newSnippetCodeBox.FontSize);
        }

        private void colorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color?> e)
        {
            if (newSnippetCodeBox.Selection != null)
            {
                newSnippetCodeBox.Selection.ApplyPropertyValue(Block.ForegroundProperty, new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)e.NewValue));
            }
        }

        private void btnBold_Click(object sender, RoutedEventArgs e)
        {
            if (newSnippetCodeBox.Selection != null)
            {

                // Clicking toggles IsChecked from false to true before this runs, so Bold is
                // applied; resetting it to false makes every click apply bold again.
                // btnNormal_Click removes it.
                newSnippetCodeBox.Selection.ApplyPropertyValue(Block.FontWeightProperty, this.btnBold.IsChecked == true ? FontWeights.Bold : FontWeights.Normal);
                btnBold.IsChecked = false;
            }
        }

        private void btnItalic_Checked(object sender, RoutedEventArgs e)
        {
            if (newSnippetCodeBox.Selection != null)
            {

                // Runs on Checked, so each press applies italic; the reset to false raises
                // Unchecked, not Checked, so this handler does not run again.
                newSnippetCodeBox.Selection.ApplyPropertyValue(Block.FontStyleProperty, this.btnItalic.IsChecked == true ? FontStyles.Italic : FontStyles.Normal);
                btnItalic.IsChecked = false;
            }
        }

        private void btnNormal_Click(object sender, RoutedEventArgs e)
        {
            if (newSnippetCodeBox.Selection != null)
            {
                TextRange selection = newSnippetCodeBox.Selection;

                // Only style and weight are reset; family, size, color and alignment stay.
                selection.ApplyPropertyValue(Block.FontStyleProperty, FontStyles.Normal);
                selection.ApplyPropertyValue(Block.FontWeightProperty, FontWeights.Normal);

            }
        }

        private void btnLeftAlign_Click(object sender, RoutedEventArgs e)
        {
            if (newSnippetCodeBox.Selection != null)
            {

                // Text alignment is a paragraph property, so it affects every paragraph the
                // selection touches, even partly.
                newSnippetCodeBox.Selection.ApplyPropertyValue(Block.TextAlignmentProperty, System.Windows.TextAlignment.Left);
            }
        }

        private void btnCenterAlign_Click(object sender, RoutedEventArgs e)
        {
            if (newSnippetCodeBox.Selection != null)
            {
                newSnippetCodeBox.Selection.ApplyPropertyValue(Block.TextAlignmentProperty, System.Windows.TextAlignment.Center);
            }
        }

        private void btnRightAlign_Click(object sender, RoutedEventArgs e)
        {
            if (newSnippetCodeBox.Selection != null)
            {
                newSnippetCodeBox.Selection.ApplyPropertyValue(Block.TextAlignmentProperty, System.Windows.TextAlignment.Right);
            }
        }


        private void newSnippetCodeBox_SelectionChanged(object sender, RoutedEventArgs e)
        {

            TextPointer textPointer = newSnippetCodeBox.CaretPosition;
            TextRange textRange = new TextRange(textPointer, textPointer);
            object fontObj = textRange.GetPropertyValue(Block.FontFamilyProperty);
            object pointObj = textRange.GetPropertyValue(Block.FontSizeProperty);
            object colorObj = textRange.GetPropertyValue(Block.ForegroundProperty);
            String? fontName = (fontObj as System.Windows.Media.FontFamily)?.Source;

            // A value that is not a double leaves the size null, so the toolbar is not synced.
            double? selectedFontSize = (pointObj is double) ? (double)pointObj : null;
            var brush = colorObj as SolidColorBrush;
            // A non-solid brush gives a null color.
            var selectedFontColor = (brush != null) ? brush.Color : (Color?)null;

            // The toolbar is only synced when both the font and the size are known and nothing is
            // selected, since its change handlers apply the values to the selection. The catch
            // falls back to fixed defaults if setting a control value throws.
            if (fontName != null && selectedFontSize != null && newSnippetCodeBox.Selection.IsEmpty)
            {
                try
                {
                    AddNewSnipFontFamilyList.Text = fontName;
                    AddNewSnipFontSize.Value = selectedFontSize;
                    colorPicker.SelectedColor = selectedFontColor;
                }
                catch
                {
                    AddNewSnipFontFamilyList.Text = "Cascadia Code";
                    AddNewSnipFontSize.Value = 14;
                    colorPicker.SelectedColor = selectedFontColor;
                }
            }

        }

        private void ChangeFontSize()
        {

            // An empty selection or size box is skipped, so changing the size with only a caret
            // does not affect text typed afterwards. Spinned and ValueChanged can both fire for one
            // spin, which applies the same value twice.
            if (newSnippetCodeBox != null &&
                newSnippetCodeBox.Selection != null &&
                !newSnippetCodeBox.Selection.IsEmpty &&
                AddNewSnipFontSize.Value != null)
            {

                // Applies only to a non-empty selection, so text typed at the caret keeps its
                // current size.
                newSnippetCodeBox.Selection.ApplyPropertyValue(Block.FontSizeProperty, Convert.ToDouble(AddNewSnipFontSize.Value));
            }
        }
        private void AddNewSnipFontSize_Spinned(object sender, SpinEventArgs e)
        {
            ChangeFontSize();
        }

        private void AddNewSnipFontSize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ChangeFontSize();
        }

        private void btnLink_Click(object sender, RoutedEventArgs e)
        {
            RichTextObjectManagement hlinkCreator = new RichTextObjectManagement();

            // Uses the same font and size arguments as btnList_Click, and the returned box again
            // replaces the field.
            newSnippetCodeBox = hlinkCreator.CreateHiperlinkParagraph(newSnippetCodeBox, (System.Windows.Media.FontFamily)AddNewSnipFontFamilyList.SelectedItem, AddNewSnipFontSize.Value ?? newSnippetCodeBox.FontSize);
        }
    }
}
