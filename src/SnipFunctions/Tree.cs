/*
 * Builds the snippet tree grouped by language, but only after the local MongoDB connection string
 * read from the registry answers a ping. On success it records "Local" in connectedDatabase and
 * either filters the already loaded data or performs the startup load. On failure it returns null
 * and leaves connectedDatabase unchanged, so callers must check for null.
 */
using SnippetStore.BindingClass;
using SnippetStore.ConnectionClass;
using SnippetStore.RegistryClass;
using SnippetStore.SnipLanguageGr;
using System.Collections.ObjectModel;

namespace SnippetStore.SnipFunctions;

public class Tree
{
    TreeViewBinding twb = new TreeViewBinding();
    ConnectionManagement conMgmnt = new ConnectionManagement();


    public string connectedDatabase { get; private set; }


    //Read collection
    public ObservableCollection<SnipLanguageGroup> BuildSnippetGroupByLanguage(string filterText, ObservableCollection<SnipLanguageGroup> snipetTreeData, bool isDataLoaded)
    {
        if (conMgmnt.PingConnection(RegistryManagement.ReadStringRegistryKey("MongoConStringLocal")))
        {
            connectedDatabase = "Local";

            if (isDataLoaded)
            {                
                return new ObservableCollection<SnipLanguageGroup>(twb.GetGroupedSnippets(filterText, snipetTreeData));
            }
            else
            {
                return new ObservableCollection<SnipLanguageGroup>(twb.GetGroupedSnippetsAtStartup());
            }
        }
        else
        {
            return null;
        }
    }
}
