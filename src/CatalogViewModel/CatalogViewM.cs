/*
 * Backs a catalog window. It loads every snippet document from the "SnippetStore-wpf-comp"
 * collection and fills in display-only values: position, compressed and uncompressed sizes,
 * compression ratio and age. When OpenSnippetCommand runs, it opens the chosen snippet in its own
 * SnipView window. The constructor starts the load without awaiting it, so Snippets is empty at
 * first and is later replaced by a new collection; the setter then raises PropertyChanged so bound
 * views switch to it. Load and open failures are shown in a warning MsgBox rather than thrown.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using SnippetStore.ConnectionClass;
using SnippetStore.Messages;
using SnippetStore.MongoClass;
using SnippetStore.SnipDatabase;
using Xceed.Wpf.Toolkit;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows;
using static System.Runtime.InteropServices.JavaScript.JSType;
using System.Data.Common;
using System.Windows.Controls;
using SnippetStore.CompressionClass;
using System.Windows.Automation.Peers;

namespace SnippetStore.CatalogViewModel
{
    public class CatalogViewM: INotifyPropertyChanged
    {
        private ConnectionManagement conMgmnt = new ConnectionManagement();

        /// <summary>
        /// Backing store for Snippets. LoadSnippetsAsync replaces it as a whole rather than filling
        /// it item by item.
        /// </summary>
        private ObservableCollection<SnippetDatabase> _snippets { get; set; } = new ObservableCollection<SnippetDatabase>();

        public ObservableCollection<SnippetDatabase> Snippets
        {
            get => _snippets;
            set
            {
                _snippets = value;
                OnPropertyChanged(nameof(Snippets));
            }
        }

        public ICommand OpenSnippetCommand { get; }

        public ICollectionView SnippetView { get; }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        

        public CatalogViewM()
        {               
            // Not awaited, so the constructor returns before the query finishes. Any load failure
            // is reported by the method's own dialog.
            LoadSnippetsAsync();

            OpenSnippetCommand = new RelayCommand(OpenSnippet);
        }

        private void OpenSnippet(object obj) 
        {
            // A parameter that is not a SnippetDatabase, including null, does nothing.
            if(obj is SnippetDatabase snippetSelected)
            {
                try
                {
                    var snipView = new SnipView(snippetSelected.Id);
                    snipView.Title = $"{snipView.Title} - {snippetSelected.SnipName}";
                    snipView.Show();
                }
                catch (Exception ex)
                {
                    var msgBox = new MsgBox(MsgBox.DialogType.Warning, $"Faliled to open document! {ex.Message}");
                    msgBox.ShowDialog();
                }
            }
        }

        public async Task LoadSnippetsAsync()
        {
            try
            {
                var collection = conMgmnt.GetCollection<SnippetDatabase>("SnippetStore-wpf-comp");
                var dataFind = await collection.Find(_ => true).ToListAsync();
                var snipIndex = 0;
                Snippets.Clear();
                // The new collection holds the same objects as dataFind, so the loop below fills
                // values on the items already in Snippets.
                Snippets = new ObservableCollection<SnippetDatabase>(dataFind);

                var now = DateTime.Now;

                foreach (var snippet in dataFind)
                {
                    var uncompressed = CompressionManagement.Decompress(snippet.SnipCode).Result;

                    // SnipIndex follows query order starting at 0, so the third document returned
                    // gets 2. Size is the stored compressed length, and the decompressed result's
                    // length becomes SizeUncompressed.
                    snippet.SnipIndex = snipIndex++;
                    snippet.Size = snippet.SnipCode.Length;
                    snippet.SizeUncompressed = uncompressed.Length;
                    // Share of space saved. A Size of 300 and an uncompressed length of 1000 give
                    // 0.7. An uncompressed length of 0 gives 0.
                    snippet.CompRatio = snippet.SizeUncompressed == 0 ? 0M : 1M - ((decimal)snippet.Size / (decimal)snippet.SizeUncompressed);
                    // Fractional days since creation, measured from one time taken before the loop
                    // so every snippet uses the same reference point. A snippet created 36 hours
                    // earlier gives 1.5.
                    snippet.Age = (now - snippet.SnipCreatedDate).TotalDays;
                }
            }
            catch (Exception ex)
            {
                var msgBox = new MsgBox(MsgBox.DialogType.Warning, $"Failed to read snippets! {ex.Message}");
                msgBox.ShowDialog();
            }
        }
    }
}
