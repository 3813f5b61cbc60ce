using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Holds the game data (items, animation sets) and the player's profile and options, and saves them
/// to the local database. A scene object: its Awake makes it GlobalDataKeeper.runtime, loads
/// everything and starts the data-storage and session services and the daily tasks.
/// </summary>
public class GlobalDataKeeper : MonoBehaviour
{
    public static GlobalDataKeeper runtime;

    public List<BaseItem> items = new List<BaseItem>();
    public List<AnimationSet> animSet = new List<AnimationSet>();
    public PlayerProfile selectedProfile = new PlayerProfile();
    public GameConfig curConfig = new GameConfig();
    public bool useGestures;

    /// <summary>
    /// The profile that a new local database starts with ("newProfile" in the game data file), its
    /// items bought and worn.
    /// </summary>
    [Serializable]
    private class NewProfile
    {
        public string playerName = "Knight";
        public int silverCount;
        public int goldCount;
        public int healthPotions;
        public List<string> items = new List<string>();
    }

    private void Awake()
    {
        runtime = this;
        items = GameData.LoadList<BaseItem>("items");
        animSet = GameData.LoadList<AnimationSet>("animSet");
        LoadProfileData();

        // Starts the data-storage and session services: the first Instance makes their managers.
        _ = IWService<DataStorageService, IDataStorageManager>.Instance;
        _ = IWService<UserSessionService, IUserSessionManager>.Instance;

        // The day's tasks count the game's events from the start.
        _ = SingletonGameObject<DailyTasksController>.Instance;
    }

    #region static helpers

    public static string GetPersistentDataPath()
    {
        return Application.persistentDataPath;
    }

    /// <summary>
    /// Names are kept unique on the server with a generated suffix: "Name#1234".
    /// </summary>
    public static string GetUsernameWithGeneratedSuffix(string name)
    {
        return GetUsernameWithoutSuffix(name) + "#" + UnityEngine.Random.Range(1000, 10000);
    }

    public static string GetUsernameWithoutSuffix(string name)
    {
        int suffixStart = name.LastIndexOf('#');
        return suffixStart < 0 ? name : name.Substring(0, suffixStart);
    }

    /// <summary>
    /// A valid address that is unique for each user name.
    /// </summary>
    public static string GenerateEmailByUsername(string username)
    {
        var address = new StringBuilder();
        foreach (byte b in Encoding.UTF8.GetBytes(username))
            address.Append(b.ToString("x2"));
        return address + "@players.knights.local";
    }

    public static void SetMusicEnabled(bool enabled)
    {
        Debug.Log("Music " + (enabled ? "on" : "off"));
    }

    public static void SetSoundEnabled(bool enabled)
    {
        Debug.Log("Sound " + (enabled ? "on" : "off"));
    }

    #endregion

    #region saving

    /// <summary>
    /// Writes the player's name and progress; the database must be open (SQLSaver.OpenDB).
    /// </summary>
    public void SavePlayers()
    {
        SQLSaver.Execute("INSERT OR REPLACE INTO players (id, playerName, tutorialPassed) VALUES (1, $name, $tutorial)",
                         "$name", selectedProfile.playerName, "$tutorial", selectedProfile.tutorialPassed ? 1 : 0);
    }

    /// <summary>
    /// Writes the player's money, dates and items, and records when ("localPlayer_lastInventorySaveTime",
    /// UTC), so that a Facebook restore does not overwrite newer local progress.
    /// </summary>
    public void SaveSelectedInventory()
    {
        SQLSaver.OpenDB(SQLSaver.DBPath_player, false);
        SQLSaver.Execute("INSERT OR REPLACE INTO inventory (id, silverCount, goldCount, medalsCount, healthPotions, realCount, lastChickenDeathDate, lastFreeCoinsPickupDate) " +
                         "VALUES (1, $silver, $gold, $medals, $potions, $real, $chicken, $coins)",
                         "$silver", selectedProfile.silverCount, "$gold", selectedProfile.goldCount,
                         "$medals", selectedProfile.medalsCount, "$potions", selectedProfile.healthPotions,
                         "$real", selectedProfile.realCount, "$chicken", DateText(selectedProfile.LastChickenDeathDate),
                         "$coins", DateText(selectedProfile.LastFreeCoinsPickupDate));
        SQLSaver.Execute("DELETE FROM items");
        foreach (var item in selectedProfile.itemsBought.Union(selectedProfile.itemsWeared))
        {
            SQLSaver.Execute("INSERT OR REPLACE INTO items (itemId, weared) VALUES ($id, $weared)",
                             "$id", item.id, "$weared", selectedProfile.itemsWeared.Contains(item) ? 1 : 0);
        }
        SQLSaver.CloseDB();

        SingletonGameObject<PersistentDataManager>.Instance.SetValue("localPlayer_lastInventorySaveTime", DateTime.UtcNow);
    }

    /// <summary>
    /// The light save: the player's row only (the inventory has its own save).
    /// </summary>
    public void SaveDB2Light()
    {
        SQLSaver.OpenDB(SQLSaver.DBPath_player, false);
        SavePlayers();
        SQLSaver.CloseDB();
    }

    public void SaveCurConfig()
    {
        SQLSaver.OpenDB(SQLSaver.DBPath_player, false);
        SQLSaver.Execute("INSERT OR REPLACE INTO config (id, isMusicVolume, isSoundVolume) VALUES (1, $music, $sound)",
                         "$music", curConfig.isMusicVolume ? 1 : 0, "$sound", curConfig.isSoundVolume ? 1 : 0);
        SQLSaver.CloseDB();
    }

    #endregion

    #region loading

    /// <summary>
    /// Reads the profile and options from the local database; a new database gets the game data's
    /// new profile and default options, saved at once.
    /// </summary>
    public void LoadProfileData()
    {
        SQLSaver.OpenDB(SQLSaver.DBPath_player, false);
        using (var command = SQLSaver.Command("SELECT COUNT(*) FROM players"))
        {
            if (Convert.ToInt64(command.ExecuteScalar()) == 0)
            {
                SQLSaver.CloseDB();
                CreateNewProfile();
                return;
            }
        }

        var profile = new PlayerProfile();
        var config = new GameConfig();
        using (var reader = SQLSaver.Command("SELECT playerName, tutorialPassed FROM players WHERE id = 1").ExecuteReader())
        {
            if (reader.Read())
            {
                profile.playerName = reader.GetString(0);
                profile.tutorialPassed = reader.GetInt64(1) != 0;
            }
        }
        using (var reader = SQLSaver.Command("SELECT silverCount, goldCount, medalsCount, healthPotions, realCount, lastChickenDeathDate, lastFreeCoinsPickupDate FROM inventory WHERE id = 1").ExecuteReader())
        {
            if (reader.Read())
            {
                profile.silverCount = reader.GetInt32(0);
                profile.goldCount = reader.GetInt32(1);
                profile.medalsCount = reader.GetInt32(2);
                profile.healthPotions = reader.GetInt32(3);
                profile.realCount = reader.GetInt32(4);
                profile.LastChickenDeathDate = ParseDate(reader.GetString(5));
                profile.LastFreeCoinsPickupDate = ParseDate(reader.GetString(6));
            }
        }
        using (var reader = SQLSaver.Command("SELECT itemId, weared FROM items").ExecuteReader())
        {
            while (reader.Read())
            {
                var item = items.FirstOrDefault(i => i.id == reader.GetString(0));
                if (item == null)
                    continue;
                profile.itemsBought.Add(item);
                if (reader.GetInt64(1) != 0)
                    profile.itemsWeared.Add(item);
            }
        }
        using (var reader = SQLSaver.Command("SELECT isMusicVolume, isSoundVolume FROM config WHERE id = 1").ExecuteReader())
        {
            if (reader.Read())
            {
                config.isMusicVolume = reader.GetInt64(0) != 0;
                config.isSoundVolume = reader.GetInt64(1) != 0;
            }
        }
        SQLSaver.CloseDB();

        selectedProfile = profile;
        curConfig = config;
    }

    /// <summary>
    /// Nothing is drawn here, so the character is ready at once.
    /// </summary>
    public void ReloadProfileCharacter(Action onComplete)
    {
        onComplete.SafeInvoke();
    }

    private void CreateNewProfile()
    {
        var newProfile = GameData.Load<NewProfile>("newProfile") ?? new NewProfile();
        selectedProfile = new PlayerProfile
        {
            playerName = GetUsernameWithGeneratedSuffix(newProfile.playerName),
            silverCount = newProfile.silverCount,
            goldCount = newProfile.goldCount,
            healthPotions = newProfile.healthPotions
        };
        foreach (var item in items.Where(i => newProfile.items.Contains(i.id)))
        {
            selectedProfile.itemsBought.Add(item);
            selectedProfile.itemsWeared.Add(item);
        }
        curConfig = new GameConfig();

        SaveDB2Light();
        SaveSelectedInventory();
        SaveCurConfig();
    }

    private static string DateText(DateTime date)
    {
        return date.ToString("o", CultureInfo.InvariantCulture);
    }

    private static DateTime ParseDate(string text)
    {
        return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
    }

    #endregion
}
