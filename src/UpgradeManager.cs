using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Keeps the paint colours and the car upgrades: the CarUpgradePack objects under this object,
/// each named CAR_TYPE_LEVEL (for instance G6_Speed_1), which is also the upgrade's name in
/// Registry.OwnedUpgrades. Sells upgrades and applies the owned ones to a car.
/// </summary>
public class UpgradeManager : MonoBehaviour
{
    public enum EnUpgradeType
    {
        Speed,
        Handling,
        Braking,
        Nitro
    }

    public List<ColorInfo> Colors;

    /// <summary>
    /// Every pack whose name ends in a level number, sorted by that level.
    /// </summary>
    private List<CarUpgradePack> mUpgrades;

    public static UpgradeManager Instance { get; private set; }

    private void Awake()
    {
        Instance = this;

        // OrderBy is stable, so packs of the same level keep their scene order.
        mUpgrades = GetComponentsInChildren<CarUpgradePack>(true).Where(p => GetLevel(p) >= 0).OrderBy(GetLevel).ToList();
    }

    /// <summary>
    /// The number after the last underscore of the pack's name, or -1 when there is none.
    /// </summary>
    private static int GetLevel(CarUpgradePack pack)
    {
        int level;
        int underscore = pack.name.LastIndexOf('_');
        if (underscore > 0 && int.TryParse(pack.name.Substring(underscore + 1), out level) && level >= 0)
        {
            return level;
        }

        return -1;
    }

    /// <summary>
    /// The pack's name up to its level, for instance "G6_Speed_" for G6_Speed_1.
    /// </summary>
    private static string GetPrefix(CarUpgradePack pack)
    {
        return pack.name.Substring(0, pack.name.LastIndexOf('_') + 1);
    }

    /// <summary>
    /// The pack's name up to its type, for instance "G6" for G6_Speed_1.
    /// </summary>
    private static string GetCarName(CarUpgradePack pack)
    {
        string prefix = GetPrefix(pack);
        return prefix.Substring(0, Mathf.Max(prefix.LastIndexOf('_', prefix.Length - 2), 0));
    }

    private CarUpgradePack FindUpgrade(string upgradeName)
    {
        return mUpgrades.Find(p => p.name == upgradeName);
    }

    /// <summary>
    /// Gives the lowest level of that car and type that is not owned yet in upgradeName; false
    /// when every level is owned.
    /// </summary>
    public bool IsNextUpgradeAvailable(string carName, EnUpgradeType type, ref string upgradeName)
    {
        string prefix = carName + "_" + type + "_";
        foreach (CarUpgradePack pack in mUpgrades)
        {
            if (GetPrefix(pack) == prefix && !Registry.OwnedUpgrades.Contains(pack.name))
            {
                upgradeName = pack.name;
                return true;
            }
        }

        return false;
    }

    public int GetUpgradePrice(string upgradeName)
    {
        return FindUpgrade(upgradeName).Price;
    }

    /// <summary>
    /// Buys the upgrade for the car when the player can pay and does not own it yet: takes the
    /// price, records it as owned and applies it. The caller saves. False when nothing changed.
    /// </summary>
    public bool UpgradeCar(string upgradeName, RoarCar car)
    {
        CarUpgradePack pack = FindUpgrade(upgradeName);
        if (null == pack || Registry.OwnedUpgrades.Contains(upgradeName) || Registry.Money < pack.Price)
        {
            return false;
        }

        Registry.Money -= pack.Price;
        Registry.OwnedUpgrades.Add(upgradeName);
        pack.ApplyUpgrade(car);
        return true;
    }

    /// <summary>
    /// Applies every owned upgrade of the car (found by its name) in level order, so a higher
    /// level overrides a lower one.
    /// </summary>
    public void ApplyOwnedUpgrades(RoarCar car)
    {
        foreach (CarUpgradePack pack in mUpgrades)
        {
            if (GetCarName(pack) == car.name && Registry.OwnedUpgrades.Contains(pack.name))
            {
                pack.ApplyUpgrade(car);
            }
        }
    }

    /// <summary>
    /// The colour of that name in Colors; white for an unknown name.
    /// </summary>
    public Color GetColor(string colorName)
    {
        foreach (ColorInfo color in Colors)
        {
            if (color.Name == colorName)
            {
                return color.Color;
            }
        }

        return Color.white;
    }
}
