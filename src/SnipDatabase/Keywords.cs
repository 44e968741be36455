/*
 * MongoDB document model for a keyword; the string Id is stored as an ObjectId.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace SnippetStore.SnipDatabase;

public class Keywords
{
    [BsonId]
    [BsonRepresentation(BsonType.ObjectId)]
    public string? Id { get; set; }

    [BsonElement("Keyword")]
    public string? Keyword { get; set; }
}
