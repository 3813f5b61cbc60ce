using System;
using Microsoft.Data.Sqlite;
using UnityEngine;

/// <summary>
/// The local database (SQLite) in the persistent data path. OpenDB creates the schema on first
/// open; every read and write runs between OpenDB and CloseDB on the open connection.
/// </summary>
public static class SQLSaver
{
    public static string DBPath_player = "player.db";

    public static SqliteConnection connection;

    // Each table with the columns that the game reads; ValidateDBFile checks them.
    private static readonly string[] Schema =
    {
        "CREATE TABLE IF NOT EXISTS players (id INTEGER PRIMARY KEY, playerName TEXT NOT NULL, tutorialPassed INTEGER NOT NULL)",
        "CREATE TABLE IF NOT EXISTS inventory (id INTEGER PRIMARY KEY, silverCount INTEGER NOT NULL, goldCount INTEGER NOT NULL, medalsCount INTEGER NOT NULL, healthPotions INTEGER NOT NULL, realCount INTEGER NOT NULL, lastChickenDeathDate TEXT NOT NULL, lastFreeCoinsPickupDate TEXT NOT NULL)",
        "CREATE TABLE IF NOT EXISTS items (itemId TEXT PRIMARY KEY, weared INTEGER NOT NULL)",
        "CREATE TABLE IF NOT EXISTS config (id INTEGER PRIMARY KEY, isMusicVolume INTEGER NOT NULL, isSoundVolume INTEGER NOT NULL)",
        "CREATE TABLE IF NOT EXISTS energy (id INTEGER PRIMARY KEY, currentEnergy INTEGER NOT NULL, lastEnergyRestoreDate TEXT NOT NULL, lastEnergyRestoreForAdsDate TEXT NOT NULL)"
    };

    private static readonly string[] SchemaCheck =
    {
        "SELECT id, playerName, tutorialPassed FROM players LIMIT 1",
        "SELECT id, silverCount, goldCount, medalsCount, healthPotions, realCount, lastChickenDeathDate, lastFreeCoinsPickupDate FROM inventory LIMIT 1",
        "SELECT itemId, weared FROM items LIMIT 1",
        "SELECT id, isMusicVolume, isSoundVolume FROM config LIMIT 1",
        "SELECT id, currentEnergy, lastEnergyRestoreDate, lastEnergyRestoreForAdsDate FROM energy LIMIT 1"
    };

    /// <summary>
    /// Opens the file of that name in the persistent data path, read-only when readOnly is set.
    /// </summary>
    public static void OpenDB(string path, bool readOnly)
    {
        CloseDB();
        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = GlobalDataKeeper.GetPersistentDataPath() + "/" + path,
            Mode = readOnly ? SqliteOpenMode.ReadOnly : SqliteOpenMode.ReadWriteCreate,
            Pooling = false
        };
        connection = new SqliteConnection(builder.ToString());
        connection.Open();
        if (!readOnly)
        {
            foreach (var sql in Schema)
                Execute(sql);
        }
    }

    public static void CloseDB()
    {
        if (connection != null)
        {
            connection.Dispose();
            connection = null;
        }
    }

    /// <summary>
    /// True when the file is a database of this schema holding a player.
    /// </summary>
    public static bool ValidateDBFile(string path)
    {
        var builder = new SqliteConnectionStringBuilder { DataSource = path, Mode = SqliteOpenMode.ReadOnly, Pooling = false };
        try
        {
            using (var check = new SqliteConnection(builder.ToString()))
            {
                check.Open();
                foreach (var sql in SchemaCheck)
                {
                    using (var command = new SqliteCommand(sql, check))
                        command.ExecuteScalar();
                }
                using (var command = new SqliteCommand("SELECT COUNT(*) FROM players", check))
                    return Convert.ToInt64(command.ExecuteScalar()) > 0;
            }
        }
        catch (SqliteException e)
        {
            Debug.LogError("Not a valid database: " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// Runs a statement on the open connection; the values are given as ("$name", value) pairs.
    /// </summary>
    public static int Execute(string sql, params object[] nameValuePairs)
    {
        using (var command = Command(sql, nameValuePairs))
            return command.ExecuteNonQuery();
    }

    public static SqliteCommand Command(string sql, params object[] nameValuePairs)
    {
        var command = new SqliteCommand(sql, connection);
        for (int i = 0; i + 1 < nameValuePairs.Length; i += 2)
            command.Parameters.AddWithValue((string)nameValuePairs[i], nameValuePairs[i + 1] ?? DBNull.Value);
        return command;
    }
}
