using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The car prefabs, the repository that clones them, and the upgrade packs and colours, shared by
/// the garage and the race scenes. Names come from Registry's colour table.
/// </summary>
public static class Cars
{
    private static readonly string[] Names = { "G6", "MI", "CV6" };
    private static readonly int[] Prices = { 0, 500, 15000 };
    private static readonly float[] BaseScores = { 0.45f, 0.5f, 0.65f };
    private static readonly string[] Colors = { "white", "yellow", "blue", "blue2", "red", "black" };
    private static readonly Color[] ColorValues = { Color.white, Color.yellow, Color.blue, new Color(0.3f, 0.5f, 1f), Color.red, Color.black };

    public static CarRepository BuildRepository()
    {
        var repository = SceneBuilder.Create<CarRepository>("CarRepository");
        for (int i = 0; i < Names.Length; i++)
        {
            repository.CarList.Add(new CarRepoItem { CarName = Names[i], Car = BuildCar(i), CarNet = BuildNetCar(Names[i]) });
        }

        return repository;
    }

    /// <summary>
    /// Packs for every car and type, named CAR_TYPE_LEVEL; the first car's speed has two levels.
    /// </summary>
    public static UpgradeManager BuildUpgrades()
    {
        var manager = SceneBuilder.Create<UpgradeManager>("UpgradeManager");
        for (int i = 0; i < Colors.Length; i++)
        {
            manager.Colors.Add(new ColorInfo { Name = Colors[i], Color = ColorValues[i] });
        }

        for (int car = 0; car < Names.Length; car++)
        {
            foreach (UpgradeManager.EnUpgradeType type in System.Enum.GetValues(typeof(UpgradeManager.EnUpgradeType)))
            {
                var levels = (0 == car && UpgradeManager.EnUpgradeType.Speed == type) ? 2 : 1;
                for (int level = 1; level <= levels; level++)
                {
                    var pack = new GameObject(string.Format("{0}_{1}_{2}", Names[car], type, level)).AddComponent<CarUpgradePack>();
                    pack.transform.parent = manager.transform;
                    pack.Price = 300 * level + Prices[car] / 10;
                    var score = BaseScores[car] + 0.1f * level;
                    switch (type)
                    {
                        case UpgradeManager.EnUpgradeType.Speed:
                            pack.SpeedScore = score;
                            pack.BaseSpeedMs = 35f + 3f * level;
                            break;
                        case UpgradeManager.EnUpgradeType.Handling:
                            pack.HandlingScore = score;
                            pack.HandlingFactor = 1f + 0.2f * level;
                            break;
                        case UpgradeManager.EnUpgradeType.Braking:
                            pack.BrakingScore = score;
                            pack.DeaccelerationBrakeMs = 15f + 3f * level;
                            break;
                        default:
                            pack.NitroScore = score;
                            break;
                    }
                }
            }
        }

        return manager;
    }

    private static GameObject BuildCar(int index)
    {
        var go = new GameObject(Names[index]);
        go.AddComponent<Rigidbody>();
        var collider = go.AddComponent<BoxCollider>();
        collider.size = new Vector3(1.8f, 1.4f, 4.2f);
        var control = go.AddComponent<VehicleControl>();
        var car = go.AddComponent<RoarCar>();
        car.Collider = collider;
        car.Price = Prices[index];
        car.SpeedScore = car.HandlingScore = car.BrakingScore = BaseScores[index];
        car.NitroScore = BaseScores[index] - 0.2f;
        SceneBuilder.Fill(car);
        SceneBuilder.Fill(control);
        Engine.MarkPrefab(go);
        return go;
    }

    private static GameObject BuildNetCar(string name)
    {
        var go = new GameObject(name + "Net");
        go.AddComponent<NetEntity>();
        go.AddComponent<RtmView>();
        go.AddComponent<RtmPlayerSync>();
        SceneBuilder.Fill(go.AddComponent<RemoteCar>());
        Engine.MarkPrefab(go);
        return go;
    }
}
