/*
 * Builds a new WPF block from the editor's selected text and hands it to InsertBlock. InsertBlock
 * deletes the selection and places the block after the top-level block that held the caret, or at
 * the document's end. The code box takes its font and colour from the registry; the list and
 * hyperlink blocks take the font passed in. Every method returns the same RichTextBox it was
 * given.
 */
using SnippetStore.RegistryClass;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace SnippetStore.SnipFunctions
{
    /// <summary>
    /// Turns the selection of the snippet editor into a code box, a bulleted list or a hyperlink.
    /// Each new block is placed after the top-level block that holds the selection.
    /// </summary>
    public class RichTextObjectManagement
    {
        public RichTextBox CreateCodeBoxParagraph(RichTextBox richTextBox)
        {
            var (fontFamily, fontSize) = RegistryManagement.ReadEmbeddedFontFamilyType();
            var (r, g, b) = RegistryManagement.ReadCodeBoxColor();
            // The selection becomes plain text in one run, so any formatting it had is lost.
            var codeBox = new Paragraph(new Run(richTextBox.Selection.Text))
            {
                FontFamily = new FontFamily(fontFamily),
                FontSize = fontSize,
                Background = new SolidColorBrush(Color.FromRgb((byte)(r ?? 255), (byte)(g ?? 255), (byte)(b ?? 255))),
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(5)
            };
            return InsertBlock(richTextBox, codeBox);
        }

        public RichTextBox CreateListParagraph(RichTextBox richTextBox, FontFamily fontFamily, double fontSize)
        {
            var list = new List { MarkerStyle = TextMarkerStyle.Disc, FontFamily = fontFamily, FontSize = fontSize };
            // Empty lines are dropped: a selection "a\r\n\r\nb" gives two items, "a" and "b". An
            // empty selection inserts a list with no items.
            foreach (var line in richTextBox.Selection.Text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                list.ListItems.Add(new ListItem(new Paragraph(new Run(line))));
            }
            return InsertBlock(richTextBox, list);
        }

        /// <summary>
        /// The link is an inline of a top-level paragraph, where the viewers attach their
        /// navigation handlers.
        /// </summary>
        public RichTextBox CreateHiperlinkParagraph(RichTextBox richTextBox, FontFamily fontFamily, double fontSize)
        {
            var address = richTextBox.Selection.Text.Trim();
            var hyperlink = new Hyperlink(new Run(address));
            // Only an absolute address gets a target; text without a scheme stays a link that
            // navigates nowhere.
            if (Uri.TryCreate(address, UriKind.Absolute, out var uri))
            {
                hyperlink.NavigateUri = uri;
            }
            return InsertBlock(richTextBox, new Paragraph(hyperlink) { FontFamily = fontFamily, FontSize = fontSize });
        }

        private static RichTextBox InsertBlock(RichTextBox richTextBox, Block block)
        {
            // The selected text is deleted first, so it is moved into the new block rather than
            // copied. The selection then collapses to the caret.
            richTextBox.Selection.Text = string.Empty;
            DependencyObject? current = richTextBox.Selection.Start.Paragraph;
            // Climbs until the parent is the document. A caret in a list item goes Paragraph,
            // ListItem, List, so the block lands after the whole list; a table cell likewise
            // climbs to its Table.
            while (current is TextElement element && element.Parent is not FlowDocument)
            {
                current = element.Parent;
            }
            if (current is Block topLevel)
            {
                richTextBox.Document.Blocks.InsertAfter(topLevel, block);
            }
            else
            {
                // Reached when the caret is not in any paragraph; the block then goes at the end.
                richTextBox.Document.Blocks.Add(block);
            }
            return richTextBox;
        }
    }
}
