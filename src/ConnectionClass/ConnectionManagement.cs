using MongoDB.Bson;
using MongoDB.Driver;
using SnippetStore.RegistryClass;

namespace SnippetStore.ConnectionClass
{
    /// <summary>
    /// Opens the program's database on the local connection string kept in the registry.
    /// </summary>
    public class ConnectionManagement
    {
        public IMongoDatabase GetDatabase()
        {
            var client = new MongoClient(RegistryManagement.ReadStringRegistryKey("MongoConStringLocal"));
            return client.GetDatabase("SnippetStore-wpf-comp");
        }

        public IMongoCollection<T> GetCollection<T>(string collectionName)
        {
            return GetDatabase().GetCollection<T>(collectionName);
        }

        /// <summary>
        /// True only when a server answers a ping; a missing or malformed string, or no answer
        /// within three seconds, gives false.
        /// </summary>
        public bool PingConnection(string? connectionString)
        {
            try
            {
                var settings = MongoClientSettings.FromConnectionString(connectionString);
                settings.ServerSelectionTimeout = TimeSpan.FromSeconds(3);
                settings.ConnectTimeout = TimeSpan.FromSeconds(3);
                new MongoClient(settings).GetDatabase("admin").RunCommand<BsonDocument>(new BsonDocument("ping", 1));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
