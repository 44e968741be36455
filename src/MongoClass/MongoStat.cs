using MongoDB.Bson;
using MongoDB.Driver;

namespace SnippetStore.MongoClass
{
    public class MongoStat
    {
        private readonly IMongoDatabase _database;

        public MongoStat(IMongoDatabase database)
        {
            _database = database;
        }

        /// <summary>
        /// The server's dbStats as name, collections, data size, storage size, index size, total
        /// size and document count.
        /// </summary>
        public List<BsonValue> DatabaseStat()
        {
            var stats = _database.RunCommand<BsonDocument>(new BsonDocument("dbStats", 1));
            return new List<BsonValue>
            {
                stats["db"], stats["collections"], stats["dataSize"], stats["storageSize"],
                stats["indexSize"], stats["totalSize"], stats["objects"]
            };
        }
    }
}
