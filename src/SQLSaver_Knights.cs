/*
 * Saves and loads the single energy row (id 1) through SQLSaver's open connection, so both calls
 * must run between SQLSaver.OpenDB and CloseDB. Dates are written as round-trip text and parsed
 * back the same way.
 */
using System;
using System.Globalization;

/// <summary>
/// The energy row of the local database. Runs between SQLSaver.OpenDB and SQLSaver.CloseDB.
/// </summary>
public static class SQLSaver_Knights
{
    public static void SaveEnergyData(EnergyData data)
    {
        // INSERT OR REPLACE on the fixed id 1 keeps at most one row, and each save overwrites it;
        // the "o" format matches the RoundtripKind parse in LoadEnergyData.
        SQLSaver.Execute("INSERT OR REPLACE INTO energy (id, currentEnergy, lastEnergyRestoreDate, lastEnergyRestoreForAdsDate) VALUES (1, $energy, $restoreDate, $restoreForAdsDate)",
                         "$energy", data.CurrentEnergy,
                         "$restoreDate", data.LastEnergyRestoreDate.ToString("o", CultureInfo.InvariantCulture),
                         "$restoreForAdsDate", data.LastEnergyRestoreForAdsDate.ToString("o", CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// The saved energy; a new player starts from EnergyData.Init.
    /// </summary>
    public static EnergyData LoadEnergyData()
    {
        var data = new EnergyData();
        using (var command = SQLSaver.Command("SELECT currentEnergy, lastEnergyRestoreDate, lastEnergyRestoreForAdsDate FROM energy WHERE id = 1"))
        using (var reader = command.ExecuteReader())
        {
            // Only the first row is read; when the table has no row, control falls through to
            // Init.
            if (reader.Read())
            {
                data.CurrentEnergy = reader.GetInt32(0);
                data.LastEnergyRestoreDate = DateTime.Parse(reader.GetString(1), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                data.LastEnergyRestoreForAdsDate = DateTime.Parse(reader.GetString(2), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                return data;
            }
        }

        // The defaults from Init are not stored here; they reach the database only through a later
        // SaveEnergyData.
        data.Init();
        return data;
    }
}
