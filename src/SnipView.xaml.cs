using SnippetStore.CompressionClass;
using SnippetStore.ConnectionClass;
using SnippetStore.MongoClass;
using SnippetStore.SnipDatabase;
using Xceed.Wpf.Toolkit;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Runtime.CompilerServices;
using MongoDB.Driver;

namespace SnippetStore
{
    /// <summary>
    /// Interaction logic for SnipView.xaml
    /// Shows a snippet.
    /// </summary>
    public partial class SnipView : Window
    {
        //connection management instance
        private ConnectionManagement conMgmnt = new ConnectionManagement();

        /// <summary>
        /// The snippet is loaded from the constructor, and the window appears before the load
        /// finishes.
        /// </summary>
        public SnipView(string documentId)
        {
            InitializeComponent();
            ReadSnippet(documentId);
        }

        /// <summary>
        /// Get an snipet, decompress it and convert it.
        /// </summary>
        /// <param name="snippetID"></param>
        public async void ReadSnippet(string snippetID)
        {
            var collection = conMgmnt.GetCollection<SnippetDatabase>("SnippetStore-wpf-comp");
            MongoSnipStore snipStore = new MongoSnipStore(collection);

            // A null id leaves the reader without a document.
            if (snippetID != null)
            {
                //first get the selected snippet code
                var mongodbContent = await snipStore.GetCodeSnipetByIdAsync(snippetID);

                //next decompress the code
                var decompCode = await CompressionManagement.Decompress(mongodbContent);
                using MemoryStream stream = new MemoryStream(decompCode);

                // The document is built and filled before it is handed to the reader, so the
                // reader never shows it half loaded.
                FlowDocument updatedDocument = new();
                // A range from ContentStart to ContentEnd of the empty document makes Load replace
                // the whole content.
                TextRange textRange = new(updatedDocument.ContentStart, updatedDocument.ContentEnd);

                //convert the xaml code to an embedable
                textRange.Load(stream, DataFormats.XamlPackage);
                // Handlers must be attached after Load, because Load creates new Hyperlink
                // objects.
                AttachHyperlinkEventHandlers(updatedDocument);

                //return code ready for display
                SnipViewReader.Document = updatedDocument;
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
            // Only hyperlinks directly inside top-level paragraphs are reached; links in lists,
            // tables, sections or nested spans get no handler.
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
            // Marking the event handled stops the document's own navigation after the browser has
            // been started.
            e.Handled = true; // Prevent the hyperlink from handling the click event
        }
    }
}
