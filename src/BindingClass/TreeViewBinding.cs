/*
 * Builds lists of snippets grouped by language for a tree view. It either filters groups already
 * held in memory against a search text, or loads every document from a MongoDB collection at
 * startup. Both paths drop snippets whose language is null or empty and group the rest by
 * language. Each group's snippets go into a new ObservableCollection, so the result shares no
 * collection with its input. TreeViewBindingModell is a plain holder for id, keywords, language
 * and name.
 */
using MongoDB.Driver;
using SnippetStore.ConnectionClass;
using SnippetStore.SnipDatabase;
using SnippetStore.SnipLanguageGr;
using System.Collections.ObjectModel;

namespace SnippetStore.BindingClass
{
    public class TreeViewBinding
    {
        public ConnectionManagement conMgmnt = new ConnectionManagement();

        /// <summary>
        /// A snippet matches when its name or any keyword contains filterText, ignoring case; a
        /// null name counts as no match. With filter "sort", a C# snippet named "QuickSort" and a
        /// Python snippet with keyword "Sorting" come back as two groups of one. A language whose
        /// snippets all fail gets no group at all.
        /// </summary>
        public List<SnipLanguageGroup> GetGroupedSnippets(
     string filterText,
     ObservableCollection<SnipLanguageGroup> snippetTreeData)
        {
            return snippetTreeData
                .SelectMany(group => group.Snippets) // Flatten all snippets
                .Where(s => !string.IsNullOrEmpty(s.SnipLanguage) && // Exclude null/empty SnipLanguage
                            ((s.SnipName?.Contains(filterText, StringComparison.OrdinalIgnoreCase) ?? false) ||  // Check SnipName
                             s.SnipKeywords.Any(keyword => keyword.Contains(filterText, StringComparison.OrdinalIgnoreCase)))) // Check SnipKeywords
                .ToList() // Materialize query
                .GroupBy(s => s.SnipLanguage) // Group by SnipLanguage
                .Select(g => new SnipLanguageGroup
                {
                    Language = g.Key,
                    Snippets = new ObservableCollection<SnippetDatabase>(g.ToList())
                })
                .ToList(); // Materialize grouping
        }

        /// <summary>
        /// The whole collection is read into memory first, so filtering and grouping run in
        /// process. Unlike the search path, keywords are not checked and snippets with a null name
        /// are dropped.
        /// </summary>
        public List<SnipLanguageGroup> GetGroupedSnippetsAtStartup()
        {
            return conMgmnt.GetCollection<SnippetDatabase>("SnippetStore-wpf-comp").AsQueryable()
                .ToList() // Materialize query to avoid LINQ translation issues
                .Where(s => !string.IsNullOrEmpty(s.SnipLanguage) && s.SnipName != null) // Exclude null/empty SnipLanguage and null SnipName
                .GroupBy(s => s.SnipLanguage) // Group by SnipLanguage
                .Select(g => new SnipLanguageGroup
                {
                    Language = g.Key,
                    Snippets = new ObservableCollection<SnippetDatabase>(g.ToList())
                })
                .ToList(); // Materialize grouping
        }
    } 
    public class TreeViewBindingModell
    {
        public string? Id { get; set; }
        public List<string> SnipKeywords { get; set; } = new List<string>();
        public string? SnipLanguage { get; set; }
        public string? SnipName { get; set; }
    }
}
