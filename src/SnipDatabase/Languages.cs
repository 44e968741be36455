/*
 * MongoDB document model for a programming language, stored under the element name "Programming
 * language".
 */
using MongoDB.Bson.Serialization.Attributes;

namespace SnippetStore.SnipDatabase;

public class Languages
{
    [BsonId]
    [BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)]
    public string? Id { get; set; }

    [BsonElement("Programming language")]
    public string? Language { get; set; }
}
