using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Diagnostics;
using System.IO;
using SnippetStore.MongoClass;
using SnippetStore.ConnectionClass;
using SnippetStore.SnipDatabase;
using MongoDB.Driver;
using SnippetStore.CompressionClass;


namespace SnippetStore.SnipFunctions
{

    /// <summary>
    /// This class get the snippets from database, decompress them with the method from
    /// CompressionClass and converts the compressed xaml (RichTextBox) to
    /// an embedable FlowDocument.
    /// </summary>
    public class CodeBox
    {
        /// <summary>
        /// Kept as a field, so a later call whose SnipName is null reuses the id from the previous
        /// call.
        /// </summary>
        private string snippetID;

        //connection management instance
        private ConnectionManagement conMgmnt = new ConnectionManagement();

        /// <summary>
        /// Get an snipet, decompress it and convert it.
        /// </summary>
        /// <param name="snippet"></param>
        /// <param name="codeBox"></param>
        public async void ReadSnippet(SnippetDatabase snippet, FlowDocumentReader codeBox)
        {
            var collection = conMgmnt.GetCollection<SnippetDatabase>("SnippetStore-wpf-comp");
            MongoSnipStore snipStore = new MongoSnipStore(collection);
            
            // With no name, no lookup is done and whatever id is already in the field is used.
            if(snippet.SnipName != null)
            {
                snippetID = await snipStore.GetMongoIdFromSnipetNameAsync(snippet.SnipName);
            }
            // If the name lookup returns null, nothing is shown and the reader keeps its previous
            // document.
            if(snippetID != null)
            {
                //first get the selected snippet code
                var mongodbContent = await snipStore.GetCodeSnipetByIdAsync(snippetID);

                //next decompress the code

                var decompCode = await CompressionManagement.Decompress(mongodbContent);
                using MemoryStream stream = new MemoryStream(decompCode);
                FlowDocument updatedDocument = new();
                // Spanning the whole empty document lets Load replace its full content with the
                // stored package.
                TextRange textRange = new(updatedDocument.ContentStart, updatedDocument.ContentEnd);

                //convert the xaml code to an embedable
                textRange.Load(stream, DataFormats.XamlPackage);

                // Must come after Load, since the hyperlinks exist only once the package has been
                // read.
                AttachHyperlinkEventHandlers(updatedDocument);
                //return code ready for display
                codeBox.Document = updatedDocument;
            }
        }

        /// <summary>
        /// hyperlink in code are by default of FlowDocument, not of RichTextBox
        /// RichTextBox opens hyperlink by default. We need mannual set work
        /// around it.
        /// </summary>
        /// <param name="document"></param>
        private void AttachHyperlinkEventHandlers(FlowDocument document)
        {
            // Only hyperlinks that are direct inlines of top-level paragraphs get a handler; links
            // nested deeper are not reached.
            foreach (var block in document.Blocks)
            {
                if (block is Paragraph paragraph)
                {
                    foreach (var inline in paragraph.Inlines)
                    {
                        if (inline is Hyperlink hyperlink)
                        {
                            hyperlink.RequestNavigate += Hyperlink_RequestNavigate;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Open website in a browser.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = e.Uri.AbsoluteUri,
                UseShellExecute = true
            });
            // Handled stops the document's own navigation once the link has been passed to the
            // shell.
            e.Handled = true; // Prevent the hyperlink from handling the click event
        }

        /// <summary>
        /// Increase the number of view.
        /// </summary>
        /// <param name="snippetId"></param>
        public async void IncreaseViewNumber(string snippetId)
        {
            var collection = conMgmnt.GetCollection<SnippetDatabase>("SnippetStore-wpf-comp");
            MongoSnipStore snipStore = new MongoSnipStore(collection);
            await snipStore.IncreaseViewAsync(snippetId);
        }

        /// <summary>
        /// Delete a snippet
        /// </summary>
        /// <param name="snippetId"></param>
        public async void DeleteSnipet(string snippetId)
        {
            var collection = conMgmnt.GetCollection<SnippetDatabase>("SnippetStore-wpf-comp");
            MongoSnipStore snipStore = new MongoSnipStore(collection);
            await snipStore.DropDataByIdAsync(snippetId);
        }
    }
}
