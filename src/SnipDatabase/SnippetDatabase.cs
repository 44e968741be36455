using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace SnippetStore.SnipDatabase;

/// <summary>
/// One stored snippet. The element names are the ones a backup file must hold to be restored;
/// the catalogue's figures at the end are computed and not stored.
/// </summary>
public class SnippetDatabase
{
    [BsonId]
    [BsonRepresentation(BsonType.ObjectId)]
    public string? Id { get; set; }

    [BsonElement("Programming language")]
    public string? SnipLanguage { get; set; }

    [BsonElement("Snippet name")]
    public string? SnipName { get; set; }

    [BsonElement("Keywords")]
    public List<string> SnipKeywords { get; set; } = new List<string>();

    [BsonElement("Short description")]
    public string? SnipDescription { get; set; }

    /// <summary>
    /// The RichTextBox content as a GZip-compressed XamlPackage.
    /// </summary>
    [BsonElement("Code snippet")]
    public byte[] SnipCode { get; set; } = Array.Empty<byte>();

    [BsonElement("Issue date")]
    [BsonDateTimeOptions(Kind = DateTimeKind.Local)]
    public DateTime SnipCreatedDate { get; set; }

    [BsonElement("Number of view")]
    public int NoOfView { get; set; }

    [BsonIgnore]
    public int SnipIndex { get; set; }

    [BsonIgnore]
    public int Size { get; set; }

    [BsonIgnore]
    public int SizeUncompressed { get; set; }

    [BsonIgnore]
    public decimal CompRatio { get; set; }

    [BsonIgnore]
    public double Age { get; set; }
}
