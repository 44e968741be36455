/*
 * Wraps one snippet collection, addressing documents by the Id string; every method is
 * asynchronous except the full listing at the end.
 */
using MongoDB.Driver;
using SnippetStore.SnipDatabase;

namespace SnippetStore.MongoClass
{
    /// <summary>
    /// Reads and writes snippets in the snippet collection.
    /// </summary>
    public class MongoSnipStore
    {
        private readonly IMongoCollection<SnippetDatabase> _collection;

        public MongoSnipStore(IMongoCollection<SnippetDatabase> collection)
        {
            _collection = collection;
        }

        public async Task AddSnippetAsync(SnippetDatabase snippet)
        {
            await _collection.InsertOneAsync(snippet);
        }

        /// <summary>
        /// Null when no snippet has that name.
        /// </summary>
        public async Task<string?> GetMongoIdFromSnipetNameAsync(string snipName)
        {
            // Names are not unique here; when several snippets share a name, the one the server
            // returns first gives the id.
            var snippet = await _collection.Find(s => s.SnipName == snipName).FirstOrDefaultAsync();
            return snippet?.Id;
        }

        public async Task<byte[]> GetCodeSnipetByIdAsync(string snippetId)
        {
            var snippet = await _collection.Find(s => s.Id == snippetId).FirstOrDefaultAsync();
            return snippet.SnipCode;
        }

        public async Task IncreaseViewAsync(string snippetId)
        {
            // The increment happens on the server, so no read is needed; an id with no match
            // changes nothing and raises no error.
            await _collection.UpdateOneAsync(s => s.Id == snippetId, Builders<SnippetDatabase>.Update.Inc(s => s.NoOfView, 1));
        }

        /// <summary>
        /// Writes the edited keywords, code and date onto the stored snippet; its name, language
        /// and views stay.
        /// </summary>
        public async Task SaveModifyAsync(SnippetDatabase snippet, string snippetId)
        {
            var update = Builders<SnippetDatabase>.Update
                .Set(s => s.SnipKeywords, snippet.SnipKeywords)
                .Set(s => s.SnipCode, snippet.SnipCode)
                .Set(s => s.SnipCreatedDate, snippet.SnipCreatedDate);
            // An id with no match updates nothing, silently.
            await _collection.UpdateOneAsync(s => s.Id == snippetId, update);
        }

        public async Task DropDataByIdAsync(string snippetId)
        {
            // Deletes at most one document.
            await _collection.DeleteOneAsync(s => s.Id == snippetId);
        }

        public List<SnippetDatabase> GetSnipets()
        {
            // Loads the whole collection into memory and blocks until it arrives.
            return _collection.Find(Builders<SnippetDatabase>.Filter.Empty).ToList();
        }
    }
}
