/*
 * Builds the snippet catalog window. The constructor loads the layout, fills the statistics text
 * blocks from one MongoStat call, then sets a catalog view model as data context. The statistics
 * arrive as a list read by position.
 */
using SnippetStore.CatalogViewModel;
using SnippetStore.ConnectionClass;
using SnippetStore.MongoClass;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MongoDB.Bson;

namespace SnippetStore
{
    /// <summary>
    /// Interaction logic for the snippet catalog window.
    /// Shows a list of snippets.
    /// </summary>
    public partial class SnipCatalog : Window
    {
        //connection management instance
        private ConnectionManagement conMgmnt = new ConnectionManagement();
        public SnipCatalog()
        {
            // This must run before UpdateDbStats, which writes to the named text blocks it
            // creates.
            InitializeComponent();

            //update database statistics
            UpdateDbStats();

            DataContext = new CatalogViewM();
        }
        /// <summary>
        /// Get database statistics
        /// </summary>
        private void UpdateDbStats()
        {
            MongoStat mongoStat = new MongoStat(conMgmnt.GetDatabase());
            // Indexes 0 to 6 are read below, so the list needs at least seven entries in this
            // order.
            List<BsonValue> statInfo = mongoStat.DatabaseStat();
            dbName.Text = $"Database name : {statInfo[0]}";
            noOfColls.Text += $"Number of collections : {statInfo[1].ToInt64():N0}";
            // Integer division truncates bytes to kilobytes, so 1536 bytes shows as 1 KBytes.
            dbSize.Text = $"Database size : {statInfo[2].ToInt64() / 1024:N0} KBytes";
            dbStorageSize.Text = $"Database storage size : {statInfo[3].ToInt64() / 1024:N0} KBytes";
            dbIndexSize.Text = $"Database index size : {statInfo[4].ToInt64() / 1024:N0} KBytes";
            dbTotalSize.Text = $"Database total size : {statInfo[5].ToInt64() / 1024:N0} KBytes";
            dbCountDoc.Text = $"Document number : {statInfo[6].ToInt64():N0}";
        }
    }
}
