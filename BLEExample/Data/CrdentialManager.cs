/*
 * Keeps the user's cards in a local SQLite table. The whole set is written with SaveAllData and
 * read back sorted. Cards are removed all at once with ClearTable, or one at a time by id.
 */
using System.Collections.Generic;
using BLEExample.Models;
using SQLite;

namespace BLEExample.Data
{
    /// <summary>
    /// Stores the user's cards.
    /// </summary>
    public class CrdentialManager
    {
        readonly SQLiteConnection database = LocalDatabase.Open<CredentialModel>();

        /// <summary>
        /// The stored cards, newest first by ModifiedDate.
        /// </summary>
        public List<CredentialModel> GetCredentailsData()
        {
            return database.Table<CredentialModel>().OrderByDescending(c => c.ModifiedDate).ToList();
        }

        public void SaveAllData(IEnumerable<CredentialModel> credentials)
        {
            // InsertAll only inserts, in one transaction. If a card's primary key is already
            // stored, it throws and none of the batch is kept, so callers clear the table or
            // delete that card first.
            database.InsertAll(credentials);
        }

        public void ClearTable()
        {
            database.DeleteAll<CredentialModel>();
        }

        public void Delete(long id)
        {
            // Deletes by primary key; an id that is not stored removes nothing.
            database.Delete<CredentialModel>(id);
        }
    }
}
