/*
 * Loads all snippets once into snippetTreeData and binds either that collection or a filtered
 * regrouping of it to the tree, rebuilding the view on every filter keystroke. Selecting a snippet
 * node shows it in the reader and counts a view. Editing, restoring and saving the settings reload
 * everything from the database through LoadTree. Deleting changes the database and the loaded
 * collection in place and only rebuilds the view. New snippets and the catalogue open as modeless
 * windows and cause no reload here.
 */
using Microsoft.Win32;
using SnippetStore.Messages;
using SnippetStore.MongoClass;
using SnippetStore.RegistryClass;
using SnippetStore.SnipDatabase;
using SnippetStore.SnipFunctions;
using SnippetStore.SnipLanguageGr;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace SnippetStore;

/// <summary>
/// The snippet tree by language, the reader of the selected snippet and the commands that
/// add, edit, delete, catalogue, back up and restore snippets.
/// </summary>
public partial class MainWindow : Window
{
    private Tree tree = new Tree();
    private CodeBox codeBox = new CodeBox();

    /// <summary>
    /// The full tree as loaded; the filter shows a grouped copy of it.
    /// </summary>
    private ObservableCollection<SnipLanguageGroup> snippetTreeData = new ObservableCollection<SnipLanguageGroup>();

    /// <summary>
    /// The tree loads inside the constructor, so the load runs while App still shows its start
    /// window.
    /// </summary>
    public MainWindow()
    {
        InitializeComponent();
        LoadTree();
    }

    private void LoadTree()
    {
        // With an empty filter, no source collection and false, the builder is asked for the whole
        // tree. ShowFilteredTree calls it with the filter text, the loaded collection and true
        // instead.
        var loadedTree = tree.BuildSnippetGroupByLanguage("", null!, false);
        snippetTreeData = loadedTree ?? new ObservableCollection<SnipLanguageGroup>();
        txtConnectedDatabase.Text = tree.connectedDatabase;
        // The reader is cleared because the snippet it showed may not be in the reloaded tree.
        snippetReader.Document = null;
        ShowFilteredTree();
        // A null result is taken as an unreachable database: the empty tree is already bound
        // before the warning appears.
        if (loadedTree == null)
        {
            var msgBox = new MsgBox(MsgBox.DialogType.Warning, "The database can't be reached! Please check the connection string in Settings.");
            msgBox.ShowDialog();
        }
    }

    private void ShowFilteredTree()
    {
        // An empty filter binds the loaded collection itself, so in-place removals show at once.
        // Any other text binds a newly built collection, which must be rebuilt after every change.
        snippetTree.ItemsSource = txtFilter.Text == ""
            ? snippetTreeData
            : tree.BuildSnippetGroupByLanguage(txtFilter.Text, snippetTreeData, true);
    }

    private void txtFilter_TextChanged(object sender, TextChangedEventArgs e)
    {
        ShowFilteredTree();
    }

    private void snippetTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        // Language group nodes are ignored; each time a snippet node becomes selected, it is shown
        // and its view count is raised.
        if (e.NewValue is SnippetDatabase snippet)
        {
            codeBox.ReadSnippet(snippet, snippetReader);
            codeBox.IncreaseViewNumber(snippet.Id!);
        }
    }

    private void btnNew_Click(object sender, RoutedEventArgs e)
    {
        // No snippet is passed here, where btnEdit passes the selected one. Show returns at once,
        // so no reload follows.
        var newSnippet = new NewSnippet(null!, snippetTreeData) { Owner = this };
        newSnippet.Show();
    }

    private void btnEdit_Click(object sender, RoutedEventArgs e)
    {
        if (snippetTree.SelectedItem is SnippetDatabase snippet)
        {
            var editSnippet = new NewSnippet(snippet, snippetTreeData) { Owner = this };
            // The dialog is modal, and the reload after it runs whether or not anything was saved.
            editSnippet.ShowDialog();
            LoadTree();
        }
    }

    private void btnDelete_Click(object sender, RoutedEventArgs e)
    {
        if (snippetTree.SelectedItem is SnippetDatabase snippet)
        {
            var questionBox = new QuestionBox($"Do you want to delete the snippet {snippet.SnipName}?") { Owner = this };
            questionBox.ShowDialog();
            if (questionBox.QuestionResult == QuestionBox.QResult.OK)
            {
                codeBox.DeleteSnipet(snippet.Id!);
                // The database delete is mirrored in memory rather than reloaded. A language group
                // left with no snippets is dropped so that no empty node remains.
                var langGroup = snippetTreeData.First(g => g.Snippets.Contains(snippet));
                langGroup.Snippets.Remove(snippet);
                if (!langGroup.Snippets.Any())
                {
                    snippetTreeData.Remove(langGroup);
                }
                snippetReader.Document = null;
                // The filtered view is a separate collection, so it is rebuilt to lose the deleted
                // snippet.
                ShowFilteredTree();
            }
        }
    }

    private void btnCatalog_Click(object sender, RoutedEventArgs e)
    {
        new SnipCatalog { Owner = this }.Show();
    }

    private void btnBackup_Click(object sender, RoutedEventArgs e)
    {
        var saveFileDialog = new SaveFileDialog { Filter = "BSON files (*.bson)|*.bson", FileName = "backup.bson" };
        if (saveFileDialog.ShowDialog() == true)
        {
            // The chosen folder is written to the registry before the save call, which is given
            // only the file name.
            RegistryManagement.WriteStringRegistryKey("BackupLocation", Path.GetDirectoryName(saveFileDialog.FileName)!);
            MongoBackup.SaveLocalDataToBson(Path.GetFileName(saveFileDialog.FileName));
        }
    }

    private async void btnRestore_Click(object sender, RoutedEventArgs e)
    {
        var openFileDialog = new OpenFileDialog { Filter = "BSON files (*.bson)|*.bson" };
        if (openFileDialog.ShowDialog() == true)
        {
            await MongoBackup.LoadLocalDataToBson(openFileDialog.FileName);
            // The reload waits for the restore to finish.
            LoadTree();
        }
    }

    private void btnSettings_Click(object sender, RoutedEventArgs e)
    {
        // Only Save in the settings window sets DialogResult to true; any other close leaves the
        // tree as it is.
        if (new SettingsWindow { Owner = this }.ShowDialog() == true)
        {
            LoadTree();
        }
    }
}
