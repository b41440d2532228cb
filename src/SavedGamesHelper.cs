using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Turns Registry's progress into the bytes of the cloud slot and back. Deserialize keeps what the
/// cloud holds in the Cloud properties until SaveToRegistry puts it into local progress.
/// </summary>
public static class SavedGamesHelper
{
    public static bool HasCloudData { get; private set; }
    public static int CloudMoney { get; private set; }
    public static int CloudCarCount { get { return CloudOwnedCars.Count; } }
    public static List<string> CloudOwnedCars { get; private set; } = new List<string>();
    public static List<string> CloudOwnedUpgrades { get; private set; } = new List<string>();
    public static string CloudColors { get; private set; }
    public static string CloudLicensePlate { get; private set; }
    public static int CloudMultiplayerWinCount { get; private set; }
    public static int CloudTotalDistance { get; private set; }

    public static byte[] Serialize()
    {
        using (var stream = new MemoryStream())
        {
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(Registry.Money);
                writer.Write(string.Join(";", Registry.OwnedCars));
                writer.Write(string.Join(";", Registry.OwnedUpgrades));
                writer.Write(Registry.EncodeColors());
                writer.Write(Registry.LicensePlate);
                writer.Write(Registry.MultiplayerWinCount);
                writer.Write(Registry.TotalDistance);
            }

            return stream.ToArray();
        }
    }

    /// <summary>
    /// Empty, short or malformed bytes mean an empty slot: no cloud data, zero money and cars.
    /// </summary>
    public static void Deserialize(byte[] data)
    {
        HasCloudData = false;
        CloudMoney = 0;
        CloudOwnedCars = new List<string>();
        CloudOwnedUpgrades = new List<string>();

        if (null == data || 0 == data.Length)
        {
            return;
        }

        try
        {
            using (var reader = new BinaryReader(new MemoryStream(data)))
            {
                var money = reader.ReadInt32();
                var cars = Split(reader.ReadString());
                var upgrades = Split(reader.ReadString());
                CloudColors = reader.ReadString();
                CloudLicensePlate = reader.ReadString();
                CloudMultiplayerWinCount = reader.ReadInt32();
                CloudTotalDistance = reader.ReadInt32();

                CloudMoney = money;
                CloudOwnedCars = cars;
                CloudOwnedUpgrades = upgrades;
                HasCloudData = true;
            }
        }
        catch (IOException)
        {
        }
        catch (FormatException)
        {
        }
    }

    /// <summary>
    /// Replaces local progress with the cloud's and saves it. Does nothing for an empty slot.
    /// </summary>
    public static void SaveToRegistry()
    {
        if (!HasCloudData)
        {
            return;
        }

        Registry.Money = CloudMoney;
        Registry.OwnedCars = new List<string>(CloudOwnedCars);
        Registry.OwnedUpgrades = new List<string>(CloudOwnedUpgrades);
        Registry.DecodeColors(CloudColors);
        Registry.LicensePlate = CloudLicensePlate;
        Registry.MultiplayerWinCount = CloudMultiplayerWinCount;
        Registry.TotalDistance = CloudTotalDistance;
        Registry.Save();
    }

    private static List<string> Split(string joined)
    {
        return new List<string>(joined.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
    }
}
