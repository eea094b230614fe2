using System;
using System.IO;
using SQLite;

namespace BLEExample.Data
{
    /// <summary>
    /// The one SQLite file that holds the stored user and cards.
    /// </summary>
    public static class LocalDatabase
    {
        public static string DatabasePath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "BLEExample.db3");

        public static SQLiteConnection Open<T>()
        {
            var connection = new SQLiteConnection(DatabasePath);
            connection.CreateTable<T>();
            return connection;
        }
    }
}
