// Stand-in for a MongoDB server, for the tests: it listens on 127.0.0.1 on a free port, speaks the
// wire protocol that MongoDB.Driver uses (OP_QUERY for the first handshake, OP_MSG after it),
// keeps documents in memory by database and collection, and answers only the commands that the
// program sends: hello/isMaster, ping, find, aggregate ($match, $limit), insert, update ($set,
// $inc, replacement), delete, dbStats, endSessions and killCursors.
using System.Net;
using System.Net.Sockets;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace MongoStandIn;

public sealed class MongoStandInServer : IDisposable
{
    private const int OpReply = 1, OpQuery = 2004, OpMsg = 2013;

    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
    private readonly Dictionary<string, List<BsonDocument>> _collections = new();
    private int _lastRequestId;

    public MongoStandInServer()
    {
        _listener.Start();
        _ = AcceptAsync();
    }

    public string ConnectionString => $"mongodb://127.0.0.1:{((IPEndPoint)_listener.LocalEndpoint).Port}/?directConnection=true";

    public void Dispose() => _listener.Stop();

    private async Task AcceptAsync()
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await _listener.AcceptTcpClientAsync();
            }
            catch (Exception)
            {
                return;
            }
            _ = ServeAsync(client);
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        using (client)
        {
            var stream = client.GetStream();
            var header = new byte[16];
            try
            {
                while (true)
                {
                    await stream.ReadExactlyAsync(header);
                    var body = new byte[BitConverter.ToInt32(header, 0) - 16];
                    await stream.ReadExactlyAsync(body);
                    var requestId = BitConverter.ToInt32(header, 4);
                    var opCode = BitConverter.ToInt32(header, 12);
                    if (opCode == OpQuery)
                    {
                        // flags, full collection name ("db.$cmd"), skip and return count, query
                        var nameEnd = Array.IndexOf(body, (byte)0, 4);
                        var database = System.Text.Encoding.UTF8.GetString(body, 4, nameEnd - 4).Split('.')[0];
                        var reply = Run(database, ReadDocument(body, nameEnd + 9)).ToBson();
                        var payload = new byte[20 + reply.Length];
                        BitConverter.GetBytes(1).CopyTo(payload, 16);
                        reply.CopyTo(payload, 20);
                        await stream.WriteAsync(Frame(OpReply, requestId, payload));
                    }
                    else if (opCode == OpMsg)
                    {
                        var flags = BitConverter.ToInt32(body, 0);
                        // With the checksum flag set, the last four bytes are cut off but never
                        // verified, unlike a MongoDB server, which checks them.
                        var command = ReadMessage(body, (flags & 1) != 0 ? body.Length - 4 : body.Length);
                        var reply = Run(command["$db"].AsString, command).ToBson();
                        if ((flags & 2) == 0)
                        {
                            await stream.WriteAsync(Frame(OpMsg, requestId, [0, 0, 0, 0, 0, .. reply]));
                        }
                    }
                    else
                    {
                        return;
                    }
                }
            }
            catch (Exception)
            {
                // The client closed the connection, or sent what the stand-in does not read.
            }
        }
    }

    private static BsonDocument ReadDocument(byte[] data, int position) =>
        BsonSerializer.Deserialize<BsonDocument>(data[position..(position + BitConverter.ToInt32(data, position))]);

    /// <summary>
    /// The body section is the command; each document sequence becomes an array in it under the
    /// sequence's name, as the command would hold it inline.
    /// </summary>
    private static BsonDocument ReadMessage(byte[] body, int end)
    {
        var command = new BsonDocument();
        var sequences = new List<BsonElement>();
        var position = 4;
        while (position < end)
        {
            var kind = body[position++];
            var size = BitConverter.ToInt32(body, position);
            if (kind == 0)
            {
                command = ReadDocument(body, position);
            }
            else
            {
                var nameEnd = Array.IndexOf(body, (byte)0, position + 4);
                var documents = new BsonArray();
                for (var next = nameEnd + 1; next < position + size; next += BitConverter.ToInt32(body, next))
                {
                    documents.Add(ReadDocument(body, next));
                }
                sequences.Add(new BsonElement(System.Text.Encoding.UTF8.GetString(body, position + 4, nameEnd - position - 4), documents));
            }
            position += size;
        }
        return command.AddRange(sequences);
    }

    private byte[] Frame(int opCode, int responseTo, byte[] payload)
    {
        var message = new byte[16 + payload.Length];
        BitConverter.GetBytes(message.Length).CopyTo(message, 0);
        BitConverter.GetBytes(Interlocked.Increment(ref _lastRequestId)).CopyTo(message, 4);
        BitConverter.GetBytes(responseTo).CopyTo(message, 8);
        BitConverter.GetBytes(opCode).CopyTo(message, 12);
        payload.CopyTo(message, 16);
        return message;
    }

    private BsonDocument Run(string database, BsonDocument command)
    {
        var name = command.GetElement(0).Name;
        var ns = $"{database}.{command[0]}";
        lock (_collections)
        {
            switch (name)
            {
                case "hello":
                case "isMaster":
                case "ismaster":
                    return new BsonDocument
                    {
                        { "helloOk", true }, { "isWritablePrimary", true }, { "ismaster", true },
                        { "maxBsonObjectSize", 16 * 1024 * 1024 }, { "maxMessageSizeBytes", 48000000 },
                        { "maxWriteBatchSize", 100000 }, { "localTime", DateTime.UtcNow },
                        { "logicalSessionTimeoutMinutes", 30 }, { "connectionId", 1 },
                        { "minWireVersion", 0 }, { "maxWireVersion", 21 }, { "readOnly", false }, { "ok", 1 }
                    };
                case "ping":
                case "endSessions":
                case "killCursors":
                    return new BsonDocument("ok", 1);
                case "find":
                    // Only filter and limit are honoured; sort, skip and projection are ignored.
                    // Every match goes back in the first batch with cursor id 0, where a MongoDB
                    // server pages large results through its cursor.
                    var found = Matching(Collection(ns), command.GetValue("filter", new BsonDocument()).AsBsonDocument);
                    var limit = command.GetValue("limit", 0).ToInt32();
                    return Cursor(ns, limit > 0 ? found.Take(limit) : found);
                case "aggregate":
                    return Cursor(ns, Aggregate(ns, command["pipeline"].AsBsonArray));
                case "insert":
                    // A document without an _id is stored without one; a MongoDB server adds an
                    // ObjectId.
                    var documents = command["documents"].AsBsonArray.Select(d => d.AsBsonDocument.DeepClone().AsBsonDocument).ToList();
                    Collection(ns).AddRange(documents);
                    return new BsonDocument { { "n", documents.Count }, { "ok", 1 } };
                case "update":
                    var updated = 0;
                    foreach (var statement in command["updates"].AsBsonArray.Select(u => u.AsBsonDocument))
                    {
                        var targets = Matching(Collection(ns), statement["q"].AsBsonDocument);
                        // The upsert flag is ignored: a statement that matches nothing changes
                        // nothing, unlike a MongoDB server, which would insert.
                        foreach (var target in statement.GetValue("multi", false).ToBoolean() ? targets : targets.Take(1))
                        {
                            Update(target, statement["u"].AsBsonDocument);
                            updated++;
                        }
                    }
                    return new BsonDocument { { "n", updated }, { "nModified", updated }, { "ok", 1 } };
                case "delete":
                    var deleted = 0;
                    foreach (var statement in command["deletes"].AsBsonArray.Select(d => d.AsBsonDocument))
                    {
                        var targets = Matching(Collection(ns), statement["q"].AsBsonDocument);
                        foreach (var target in statement["limit"].ToInt32() == 1 ? targets.Take(1) : targets)
                        {
                            Collection(ns).Remove(target);
                            deleted++;
                        }
                    }
                    return new BsonDocument { { "n", deleted }, { "ok", 1 } };
                case "dbStats":
                    return DatabaseStats(database);
                default:
                    return new BsonDocument { { "ok", 0 }, { "errmsg", $"no such command: '{name}'" }, { "code", 59 }, { "codeName", "CommandNotFound" } };
            }
        }
    }

    private List<BsonDocument> Collection(string ns)
    {
        if (!_collections.TryGetValue(ns, out var documents))
        {
            _collections[ns] = documents = new List<BsonDocument>();
        }
        return documents;
    }

    private static BsonDocument Cursor(string ns, IEnumerable<BsonDocument> documents) => new BsonDocument
    {
        { "cursor", new BsonDocument { { "firstBatch", new BsonArray(documents) }, { "id", 0L }, { "ns", ns } } },
        { "ok", 1 }
    };

    /// <summary>
    /// Equality on top-level fields, written plainly or with $eq; a missing field equals null.
    /// </summary>
    private static List<BsonDocument> Matching(IEnumerable<BsonDocument> documents, BsonDocument filter) =>
        documents.Where(document => filter.All(condition =>
        {
            // Any operator other than $eq is compared as a literal subdocument, so {$gt: 1}
            // matches only a field holding that very document, where a MongoDB server evaluates
            // the operator.
            var expected = condition.Value is BsonDocument { ElementCount: 1 } op && op.GetElement(0).Name == "$eq" ? op[0] : condition.Value;
            return document.GetValue(condition.Name, BsonNull.Value).Equals(expected);
        })).ToList();

    private IEnumerable<BsonDocument> Aggregate(string ns, BsonArray pipeline)
    {
        var documents = (IEnumerable<BsonDocument>)Collection(ns);
        foreach (var stage in pipeline.Select(s => s.AsBsonDocument.GetElement(0)))
        {
            // An unknown stage throws; ServeAsync catches it and drops the connection without a
            // reply, where a MongoDB server answers with an error document.
            documents = stage.Name switch
            {
                "$match" => Matching(documents, stage.Value.AsBsonDocument),
                "$limit" => documents.Take(stage.Value.ToInt32()),
                _ => throw new NotSupportedException($"The stand-in has no {stage.Name} stage.")
            };
        }
        return documents.ToList();
    }

    private static void Update(BsonDocument target, BsonDocument update)
    {
        if (!update.GetElement(0).Name.StartsWith('$'))
        {
            var id = target["_id"];
            target.Clear();
            target.Add("_id", id).AddRange(update.Where(e => e.Name != "_id"));
            return;
        }
        // Operators other than $set and $inc, such as $unset or $push, are skipped silently,
        // unlike a MongoDB server, which applies them.
        foreach (var field in update.GetValue("$set", new BsonDocument()).AsBsonDocument)
        {
            target[field.Name] = field.Value;
        }
        foreach (var field in update.GetValue("$inc", new BsonDocument()).AsBsonDocument)
        {
            var current = target.GetValue(field.Name, 0);
            target[field.Name] = current.IsInt32 && field.Value.IsInt32 ? current.AsInt32 + field.Value.AsInt32
                : current.IsDouble || field.Value.IsDouble ? current.ToDouble() + field.Value.ToDouble()
                : (BsonValue)(current.ToInt64() + field.Value.ToInt64());
        }
    }

    /// <summary>
    /// Sizes are the BSON sizes of what is held; each collection has its _id index, whose size is
    /// that of the ids.
    /// </summary>
    private BsonDocument DatabaseStats(string database)
    {
        var collections = _collections.Where(c => c.Key.StartsWith(database + ".")).Select(c => c.Value).ToList();
        var documents = collections.SelectMany(c => c).ToList();
        long dataSize = documents.Sum(d => d.ToBson().Length);
        long indexSize = documents.Sum(d => new BsonDocument("_id", d["_id"]).ToBson().Length);
        // storageSize equals dataSize and indexes counts one per collection, where a MongoDB
        // server reports its storage engine's own figures.
        return new BsonDocument
        {
            { "db", database }, { "collections", collections.Count }, { "views", 0 }, { "objects", documents.Count },
            { "avgObjSize", documents.Count == 0 ? 0 : dataSize / documents.Count }, { "dataSize", dataSize },
            { "storageSize", dataSize }, { "indexes", collections.Count }, { "indexSize", indexSize },
            { "totalSize", dataSize + indexSize }, { "scaleFactor", 1 }, { "ok", 1 }
        };
    }
}
