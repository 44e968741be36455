/*
 * Backs up and restores the local MongoDB database "SnippetStore-wpf-comp", whose connection
 * string and backup folder come from registry keys. SaveLocalDataToBson dumps the snippet
 * collection and the "Languages" collection into two files of back-to-back BSON documents.
 * LoadLocalDataToBson reads one such file and decides from the first document's field names which
 * collection it belongs to. It then empties that collection and inserts everything read. Both
 * methods report success or failure through MsgBox dialogs instead of throwing.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using SnippetStore.Messages;
using SnippetStore.RegistryClass;
using SnippetStore.SnipDatabase;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using static System.Runtime.InteropServices.JavaScript.JSType;

namespace SnippetStore.MongoClass
{
    public static class MongoBackup
    {

        /// <summary>
        /// Declared async void, so callers cannot await it or observe its exceptions. That is why
        /// every outcome is shown in a dialog here.
        /// </summary>
        public static async void SaveLocalDataToBson(string fileName)
        {
            try
            {
                var client = new MongoClient(RegistryManagement.ReadStringRegistryKey("MongoConStringLocal"));
                var database = client.GetDatabase("SnippetStore-wpf-comp");

                var collectionSnippets = database.GetCollection<SnippetDatabase>("SnippetStore-wpf-comp");
                // Both collections are read in full, synchronously, before any file is created.
                var dataSnippets = collectionSnippets.Find(Builders<SnippetDatabase>.Filter.Empty).ToList();

                var collectionLanguages = database.GetCollection<Languages>("Languages");
                var dataLanguages = collectionLanguages.Find(Builders<Languages>.Filter.Empty).ToList();

                string baseBackupLocation = RegistryManagement.ReadStringRegistryKey("BackupLocation");

                // With fileName "x.bson" this gives "<BackupLocation>\languages-x.bson" and, on
                // the next line, "<BackupLocation>\snippets-x.bson". File.Create overwrites an
                // existing file of that name.
                var backupLanguage = $"{baseBackupLocation}\\languages-{fileName}";
                var backupLocation = $"{baseBackupLocation}\\snippets-{fileName}";

                using (var fileStream = File.Create(backupLocation))
                {
                    // Documents are written with no separator. Each BSON document begins with its
                    // own length, which is what lets LoadLocalDataToBson split the file again.
                    foreach (var document in dataSnippets)
                    {
                        var documentBytes = document.ToBson();
                        await fileStream.WriteAsync(documentBytes, 0, documentBytes.Length);
                    }
                }

                using (var fileStream = File.Create(backupLanguage))
                {
                    foreach (var document in dataLanguages)
                    {
                        var documentBytes = document.ToBson();
                        await fileStream.WriteAsync(documentBytes, 0, documentBytes.Length);
                    }
                }

                var msgBox = new MsgBox(MsgBox.DialogType.Information, "Your backup has been completed!");
                msgBox.ShowDialog();
            }
            catch (Exception ex)
            {
                var msgBox = new MsgBox(MsgBox.DialogType.Warning, $"Faliled to write BSON data file! {ex.Message}");
                msgBox.ShowDialog();
            }
        }

        public static async Task LoadLocalDataToBson(string fileName)
        {
            List<BsonDocument> documents = new List<BsonDocument>();

            try
            {
                using (var fileStream = File.OpenRead(fileName))
                {
                    // Each Deserialize call consumes exactly one document and advances the stream,
                    // so the loop ends at end of file. A truncated or non-BSON file throws and is
                    // caught below.
                    while (fileStream.Position < fileStream.Length)
                    {
                        var document = BsonSerializer.Deserialize<BsonDocument>(fileStream);
                        documents.Add(document);
                    }
                }
            }
            catch (Exception ex)
            {
                var msgBox = new MsgBox(MsgBox.DialogType.Warning, $"Failed to read BSON file! {ex.Message}");
                msgBox.ShowDialog();
                // A read failure returns before the database is opened, so no collection is
                // touched.
                return;
            }

            //check if is not an database and if is included proper fieldss 
            try
            {
                var client = new MongoClient(RegistryManagement.ReadStringRegistryKey("MongoConStringLocal"));
                var database = client.GetDatabase("SnippetStore-wpf-comp");

                var snippetsCollection = database.GetCollection<BsonDocument>("SnippetStore-wpf-comp");
                var languagesCollection = database.GetCollection<BsonDocument>("Languages");

                // Only the first document's field names decide the target collection. Later
                // documents are inserted without being checked.
                List<string> dataFieldNames = documents.Count() > 0 ? documents[0].Names.ToList() : new List<string>();

                if (documents.Count() > 0 && isLanguageDatabase(dataFieldNames))
                {
                    // The target collection is emptied before the insert, so a restore replaces
                    // its content instead of merging with it. A file with zero documents reaches
                    // the warning branch and deletes nothing.
                    EmptyLangCollection();
                    await languagesCollection.InsertManyAsync(documents);
                }
                else if(documents.Count() > 0 && isSnippetDatabase(dataFieldNames)) 
                {
                    EmptySnipCollection();
                    await snippetsCollection.InsertManyAsync(documents);
                }
                else
                {
                    var msgBox = new MsgBox(MsgBox.DialogType.Warning, $"We didn't found any documents in the selected file or the selected file is not compatibile with Snipet Store! {fileName}");
                    msgBox.ShowDialog();
                    return;
                }
            }
            catch (Exception ex)
            {
                var msgBox = new MsgBox(MsgBox.DialogType.Warning, $"Faliled to write database! {ex.Message}");
                msgBox.ShowDialog();
            }            
        }

        /// <summary>
        /// True only for exactly two field names, "_id" and "Programming language". A document with
        /// any extra field fails.
        /// </summary>
        private static bool isLanguageDatabase(List<string> dataFieldNames)
        {
            bool isLanguageDatabase = false;
            var firstField = "_id";
            var secondField = "Programming language";

            if (dataFieldNames.Count() == 2 && dataFieldNames.Contains(firstField) && dataFieldNames.Contains(secondField))
            {
                isLanguageDatabase = true;
            }

            return isLanguageDatabase;
        }

        /// <summary>
        /// Same test as isLanguageDatabase, applied to the eight snippet fields. A snippet document
        /// also contains "_id" and "Programming language", but its eight names fail the count of
        /// two, so the language test, checked first, cannot claim it.
        /// </summary>
        private static bool isSnippetDatabase(List<string> dataFieldNames)
        {
            bool isSnippetDatabase = false;

            var firstField = "_id";
            var secondField = "Programming language";
            var thirdField = "Snippet name";
            var fourthField = "Keywords";
            var fifthField = "Short description";
            var sixthField = "Code snippet";
            var seventhField = "Issue date";
            var eighthField = "Number of view";

            if (dataFieldNames.Count() == 8 && dataFieldNames.Contains(firstField) &&
                dataFieldNames.Contains(secondField) && dataFieldNames.Contains(thirdField) &&
                dataFieldNames.Contains(fourthField) && dataFieldNames.Contains(fifthField) &&
                dataFieldNames.Contains(sixthField) && dataFieldNames.Contains(seventhField) &&
                dataFieldNames.Contains(eighthField))
            {
                isSnippetDatabase = true;
            }

            return isSnippetDatabase;
        }

        /// <summary>
        /// Opens its own client from the registry string and removes every document in "Languages",
        /// since an empty filter matches all. It blocks until the delete completes.
        /// </summary>
        private static void EmptyLangCollection()
        {
            var client = new MongoClient(RegistryManagement.ReadStringRegistryKey("MongoConStringLocal"));
            var database = client.GetDatabase("SnippetStore-wpf-comp");
            var languagesCollection = database.GetCollection<Languages>("Languages");

            languagesCollection.DeleteMany(Builders<Languages>.Filter.Empty);
        }

        /// <summary>
        /// Counterpart for the snippet collection, deleting all of its documents the same way.
        /// </summary>
        private static void EmptySnipCollection()
        {
            var client = new MongoClient(RegistryManagement.ReadStringRegistryKey("MongoConStringLocal"));
            var database = client.GetDatabase("SnippetStore-wpf-comp");
            var snippetsCollection = database.GetCollection<SnippetDatabase>("SnippetStore-wpf-comp");

            snippetsCollection.DeleteMany(Builders<SnippetDatabase>.Filter.Empty);
        }
    }
}
