/*
 * Reads every document of the language collection and returns just their Language values, nulls
 * included, in the order the server returns them.
 */
using MongoDB.Driver;
using SnippetStore.SnipDatabase;

namespace SnippetStore.MongoClass
{
    public class MongoLanguage
    {
        private readonly IMongoCollection<Languages> _collection;

        public MongoLanguage(IMongoCollection<Languages> collection)
        {
            _collection = collection;
        }

        public async Task<List<string?>> GetLanguagesAsync()
        {
            var languages = await _collection.Find(Builders<Languages>.Filter.Empty).ToListAsync();
            return languages.Select(l => l.Language).ToList();
        }
    }
}
