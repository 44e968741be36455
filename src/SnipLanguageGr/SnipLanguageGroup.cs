/*
 * Pairs a language string with a collection of snippet records that raises change notifications
 * when items are added or removed.
 */
using SnippetStore.SnipDatabase;
using System.Collections.ObjectModel;

namespace SnippetStore.SnipLanguageGr
{
    public class SnipLanguageGroup
    {
       
        public string Language { get; set; }
     
        /// <summary>
        /// Starts empty rather than null, so items can be added without first assigning a
        /// collection.
        /// </summary>
        public ObservableCollection<SnippetDatabase> Snippets { get; set; } = new ObservableCollection<SnippetDatabase>();
    }
}
