/*
 * Keeps the player's settings and progress in static properties backed by PlayerPrefs. The static
 * constructor sets each property to its default, fills the car color table and then loads stored
 * values. Each value sits under a short numeric key as a string produced by EncoderDecoder. Save
 * writes every value back and flushes PlayerPrefs. Initialize has an empty body, so calling it
 * only forces the static constructor, and therefore the load, to run at a chosen moment.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public static class Registry
{
    #region Keys

    /// <summary>
    /// These are the PlayerPrefs names, so changing one leaves data saved under the old key unread.
    /// </summary>
    public const string KeyGameVersion = "1";
    public const string KeyIsGameFirstRun = "2";
    public const string KeySoundFX = "3";
    public const string KeyMusic = "4";
    public const string KeyMoney = "5";
    public const string KeyOwnedCars = "6";
    public const string KeyOwnedUpgrades = "7";
    public const string KeyCurrentCar = "8";
    public const string KeyLicensePlate = "9";
    public const string KeyMirrorsActive = "10";
    public const string KeyTotalDistance = "11";
    public const string KeyLastOwnedChallengeIndexInGroup1 = "12";
    public const string KeyMultiplayerWinCount = "13";
    public const string KeyGameRated = "14";
    public const string KeyAutomaticTransmisson = "15";
    public const string KeyColors = "16";
    public const string KeyShowFPS = "17";
    public const string KeyConsentAccepted = "18";

    #endregion

    #region Default Values

    public const float DefaultSoundFX = 1;

    public const float DefaultMusic = 1;

    public const bool DefaultIsGameFirstRun = true;

    public const bool DefaultMirrorsActive = true;

    public const bool DefaultGameRated = false;

    public const int DefaultMoney = 750;

    /// <summary>
    /// This is also the car the static constructor adds to OwnedCars when it is missing, and the
    /// one given the white color entry.
    /// </summary>
    public const string DefaultCurrentCar = "G6";

    public const string DefaultLicensePlate = "Player";

    public const int DefaultLastOwnedChallengeIndexInGroup1 = -1;

    public const bool DefaultAutomaticTransmisson = true;

    public const bool DefaultShowFPS = false;

    public const bool DefaultConsentAccepted = false;

    #endregion

    /// <summary>
    /// Defaults are set first so that the stored values read by Load replace them.
    /// </summary>
    static Registry()
    {
        SoundFX = DefaultSoundFX;
        Music = DefaultMusic;
        IsGameFirstRun = DefaultIsGameFirstRun;
        GameRated = DefaultGameRated;

        Money = DefaultMoney;
        CurrentCar = DefaultCurrentCar;
        LicensePlate = DefaultLicensePlate;
        MirrorsActive = DefaultMirrorsActive;
        AutomaticTransmisson = DefaultAutomaticTransmisson;
        ShowFPS = DefaultShowFPS;
        ConsentAccepted = DefaultConsentAccepted;
        TotalDistance = 0;
        MultiplayerWinCount = 0;

        LastOwnedChallengeIndexInGroup1 = DefaultLastOwnedChallengeIndexInGroup1;

        OwnedCars = new List<string>();
        OwnedUpgrades = new List<string>();
        // Dictionary.Add throws on a repeated key, so each car name here must be unique.
        mColors = new Dictionary<string, string>();
        mColors.Add(Registry.DefaultCurrentCar, "white");
        mColors.Add("MI", "yellow");
        mColors.Add("CV6", "blue");
        mColors.Add("BRZ", "blue");
        mColors.Add("STI", "blue2");
        mColors.Add("L", "red");
        mColors.Add("MUSCLE", "red");
        mColors.Add("MGT", "blue");
        mColors.Add("m3", "white");
        mColors.Add("R", "red");
        mColors.Add("P", "yellow");
        mColors.Add("V", "black");

        // Load runs after mColors is filled because DecodeColors writes into it. Stored colors
        // override these defaults per car, and cars without a stored color keep them.
        Load();

        // This is checked after loading, since Load replaces OwnedCars with the decoded list.
        if (!OwnedCars.Contains(DefaultCurrentCar))
        {
            OwnedCars.Add(DefaultCurrentCar);
        }
    }

    public static void Initialize()
    {
    }

    public static float SoundFX
    {
        get;
        set;
    }

    public static float Music
    {
        get;
        set;
    }

    public static List<string> OwnedCars
    {
        get;
        set;
    }

    public static List<string> OwnedUpgrades
    {
        get;
        set;
    }

    public static string CurrentCar
    {
        get;
        set;
    }

    public static string LicensePlate
    {
        get;
        set;
    }

    public static int Money
    {
        get;
        set;
    }

    // in meters
    public static int TotalDistance
    {
        get;
        set;
    }

    public static int MultiplayerWinCount
    {
        get;
        set;
    }

    public static int LastOwnedChallengeIndexInGroup1
    {
        get;
        set;
    }

    public static bool IsGameFirstRun
    {
        get;
        set;
    }

    // When game was rated in user's device
    public static bool GameRated
    {
        get;
        set;
    }

    public static bool MirrorsActive
    {
        get;
        set;
    }

    public static bool AutomaticTransmisson
    {
        get;
        set;
    }

    public static bool ShowFPS
    {
        get;
        set;
    }

    public static bool ConsentAccepted
    {
        get;
        set;
    }

    #region Car Colors

    private static Dictionary<string, string> mColors;

    /// <summary>
    /// Adds or replaces the color for carName. ContainsKey throws for a null carName, so callers
    /// must pass a name.
    /// </summary>
    public static void SetCarColor(string carName, string color)
    {
        if (mColors.ContainsKey(carName))
        {
            mColors[carName] = color;
        }
        else
        {
            mColors.Add(carName, color);
        }
    }

    public static string GetCarColor(string carName)
    {
        if (mColors.ContainsKey(carName))
        {
            return mColors[carName];
        }

        // Cars with no entry fall back to white.
        return "white";
    }

    #endregion

    public static void Save()
    {
        // Values are set first and then written to storage by PlayerPrefs.Save.
        SaveToPlayerPrefs();

        PlayerPrefs.Save();
    }

    private static void Load()
    {
        LoadFromPlayerPrefs();
    }

    /// <summary>
    /// Every key is read as a string, and the matching Default constant is passed as the decoder's
    /// second argument.
    /// </summary>
    private static void LoadFromPlayerPrefs()
    {
        string sGameVersion = PlayerPrefs.GetString(KeyGameVersion);
        var numericVersion = EncoderDecoder.DecodeInt(sGameVersion, 68);

        string soundFX = PlayerPrefs.GetString(KeySoundFX);
        SoundFX = EncoderDecoder.DecodeFloat(soundFX, DefaultSoundFX);

        string music = PlayerPrefs.GetString(KeyMusic);
        Music = EncoderDecoder.DecodeFloat(music, DefaultMusic);

        // Replaces the lists created in the static constructor with the decoded ones.
        string ownedCars = PlayerPrefs.GetString(KeyOwnedCars);
        OwnedCars = EncoderDecoder.DecodeListString(ownedCars);

        string ownedUpgrades = PlayerPrefs.GetString(KeyOwnedUpgrades);
        OwnedUpgrades = EncoderDecoder.DecodeListString(ownedUpgrades);

        // Merges stored colors into mColors rather than replacing it.
        string carColors = PlayerPrefs.GetString(KeyColors);
        DecodeColors(carColors);

        string currentCar = PlayerPrefs.GetString(KeyCurrentCar);
        // CurrentCar and LicensePlate use the plain string decoder with their defaults.
        CurrentCar = EncoderDecoder.Decode(currentCar, DefaultCurrentCar);

        string licensePlate = PlayerPrefs.GetString(KeyLicensePlate);
        LicensePlate = EncoderDecoder.Decode(licensePlate, DefaultLicensePlate);

        string money = PlayerPrefs.GetString(KeyMoney);
        Money = EncoderDecoder.DecodeInt(money, DefaultMoney);

        string totalDistance = PlayerPrefs.GetString(KeyTotalDistance);
        TotalDistance = EncoderDecoder.DecodeInt(totalDistance, 0);

        string multiWinCount = PlayerPrefs.GetString(KeyMultiplayerWinCount);
        MultiplayerWinCount = EncoderDecoder.DecodeInt(multiWinCount, 0);

        string lastOwnedIndex = PlayerPrefs.GetString(KeyLastOwnedChallengeIndexInGroup1);
        LastOwnedChallengeIndexInGroup1 = EncoderDecoder.DecodeInt(lastOwnedIndex, DefaultLastOwnedChallengeIndexInGroup1);


        string sGameFirstRun = PlayerPrefs.GetString(KeyIsGameFirstRun);
        // Booleans are stored as 1 or 0, and any decoded value other than 1 becomes false.
        int gfr = EncoderDecoder.DecodeInt(sGameFirstRun, DefaultIsGameFirstRun ? 1 : 0);
        IsGameFirstRun = (1 == gfr);

        string sGameRated = PlayerPrefs.GetString(KeyGameRated);
        int rGame = EncoderDecoder.DecodeInt(sGameRated, DefaultGameRated ? 1 : 0);
        GameRated = (1 == rGame);

        string sMirrorsActive = PlayerPrefs.GetString(KeyMirrorsActive);
        int mirrorsActive = EncoderDecoder.DecodeInt(sMirrorsActive, DefaultMirrorsActive ? 1 : 0);
        MirrorsActive = (1 == mirrorsActive);

        string sAutomaticTransmisson = PlayerPrefs.GetString(KeyAutomaticTransmisson);
        int aTransmisson = EncoderDecoder.DecodeInt(sAutomaticTransmisson, DefaultAutomaticTransmisson ? 1 : 0);
        AutomaticTransmisson = (1 == aTransmisson);

        string sShowFPS = PlayerPrefs.GetString(KeyShowFPS);
        int shFPS = EncoderDecoder.DecodeInt(sShowFPS, DefaultShowFPS ? 1 : 0);
        ShowFPS = (1 == shFPS);

        string sConsent = PlayerPrefs.GetString(KeyConsentAccepted);
        int consent = EncoderDecoder.DecodeInt(sConsent, DefaultConsentAccepted ? 1 : 0);
        ConsentAccepted = (1 == consent);
    }

    /// <summary>
    /// Each decoded entry has the form car=color, and empty pieces are dropped. STI=blue2 sets STI
    /// to blue2. An entry like =red leaves one piece and is skipped, and a=b=c uses only a and b.
    /// </summary>
    public static void DecodeColors(string encodedColors)
    {
        var vals = EncoderDecoder.DecodeListString(encodedColors);
        foreach (var val in vals)
        {
            var keyValPair = val.Split(new[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
            if (null != keyValPair && keyValPair.Length >= 2)
            {
                SetCarColor(keyValPair[0], keyValPair[1]);
            }
        }

    }

    /// <summary>
    /// Writes every entry of mColors, defaults included, in the car=color form that DecodeColors
    /// reads back. With the defaults, the G6 entry is written as G6=white.
    /// </summary>
    public static string EncodeColors()
    {
        var colorStrings = new List<string>();

        foreach (var kvp in mColors)
        {
            colorStrings.Add(string.Format("{0}={1}", kvp.Key, kvp.Value));
        }

        return EncoderDecoder.EncodeListString(colorStrings);
    }

    /// <summary>
    /// Keys and encodings here mirror LoadFromPlayerPrefs, so a value added to one must be added to
    /// the other. SoundFX and Music are saved as encoded floats, the other numbers as encoded ints.
    /// </summary>
    private static void SaveToPlayerPrefs()
    {
        // Writes the same version constant that LoadFromPlayerPrefs passes when reading this key.
        string gv = EncoderDecoder.EncodeInt(68);
        PlayerPrefs.SetString(KeyGameVersion, gv);

        string soundFX = EncoderDecoder.EncodeFloat(SoundFX);
        PlayerPrefs.SetString(KeySoundFX, soundFX);

        string music = EncoderDecoder.EncodeFloat(Music);
        PlayerPrefs.SetString(KeyMusic, music);

        string ownedCars = EncoderDecoder.EncodeListString(OwnedCars);
        PlayerPrefs.SetString(KeyOwnedCars, ownedCars);

        string ownedUpgrades = EncoderDecoder.EncodeListString(OwnedUpgrades);
        PlayerPrefs.SetString(KeyOwnedUpgrades, ownedUpgrades);

        PlayerPrefs.SetString(KeyColors, EncodeColors());

        string currentCar = EncoderDecoder.Encode(CurrentCar);
        PlayerPrefs.SetString(KeyCurrentCar, currentCar);

        string licensePlate = EncoderDecoder.Encode(LicensePlate);
        PlayerPrefs.SetString(KeyLicensePlate, licensePlate);

        string money = EncoderDecoder.EncodeInt(Money);
        PlayerPrefs.SetString(KeyMoney, money);

        string totalDistance = EncoderDecoder.EncodeInt(TotalDistance);
        PlayerPrefs.SetString(KeyTotalDistance, totalDistance);

        string multiWinCount = EncoderDecoder.EncodeInt(MultiplayerWinCount);
        PlayerPrefs.SetString(KeyMultiplayerWinCount, multiWinCount);

        string lastOwnedIndex = EncoderDecoder.EncodeInt(LastOwnedChallengeIndexInGroup1);
        PlayerPrefs.SetString(KeyLastOwnedChallengeIndexInGroup1, lastOwnedIndex);


        // IsGameFirstRun is always saved as 0 whatever its current value, so every load after any
        // Save reads it as false.
        string gfr = EncoderDecoder.EncodeInt(0);
        PlayerPrefs.SetString(KeyIsGameFirstRun, gfr);

        // The other booleans are stored as 1 or 0 to match the checks in LoadFromPlayerPrefs.
        string rGame = EncoderDecoder.EncodeInt(GameRated ? 1 : 0);
        PlayerPrefs.SetString(KeyGameRated, rGame);

        string mirrorsActive = EncoderDecoder.EncodeInt(MirrorsActive ? 1 : 0);
        PlayerPrefs.SetString(KeyMirrorsActive, mirrorsActive);

        string aTransmisson = EncoderDecoder.EncodeInt(AutomaticTransmisson ? 1 : 0);
        PlayerPrefs.SetString(KeyAutomaticTransmisson, aTransmisson);

        string shFPS = EncoderDecoder.EncodeInt(ShowFPS ? 1 : 0);
        PlayerPrefs.SetString(KeyShowFPS, shFPS);

        string consent = EncoderDecoder.EncodeInt(ConsentAccepted ? 1 : 0);
        PlayerPrefs.SetString(KeyConsentAccepted, consent);
    }
}
