/*
 * Keeps the signed-in user in a local SQLite table opened for AppUserModel. InsertOrReplace
 * overwrites a row with the same primary key.
 */
using BLEExample.Models;
using SQLite;

namespace BLEExample.Data
{
    /// <summary>
    /// Stores the signed-in user.
    /// </summary>
    public class AppUserManager
    {
        readonly SQLiteConnection database = LocalDatabase.Open<AppUserModel>();

        public void SaveUserData(AppUserModel user)
        {
            database.InsertOrReplace(user);
        }

        public AppUserModel GetUserData()
        {
            // Gives null when the table is empty, for example after ClearTable.
            return database.Table<AppUserModel>().FirstOrDefault();
        }

        public void ClearTable()
        {
            database.DeleteAll<AppUserModel>();
        }
    }
}
