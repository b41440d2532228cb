/*
 * Builds the car repository and the upgrade manager from parallel tables indexed by car: Names,
 * Prices and BaseScores must stay the same length, and so must Colors and ColorValues.
 * BuildRepository pairs each stock car from BuildCar with a networked twin from BuildNetCar.
 * BuildUpgrades fills the colour list and makes one pack per car, upgrade type and level. Stock
 * cars and packs both turn a score into tuning through the same four linear functions, so a pack's
 * values are on the same scale as a stock car's.
 */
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
            // The stock car and its network twin share the index, so entry i always pairs Names[i]
            // with its own price and score.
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
                // Only G6 with Speed gets a level 2 pack (for example G6_Speed_2); every other car
                // and type gets level 1 alone.
                var levels = (0 == car && UpgradeManager.EnUpgradeType.Speed == type) ? 2 : 1;
                for (int level = 1; level <= levels; level++)
                {
                    var pack = new GameObject(string.Format("{0}_{1}_{2}", Names[car], type, level)).AddComponent<CarUpgradePack>();
                    pack.transform.parent = manager.transform;
                    // Integer division: CV6 at level 1 costs 300 + 15000 / 10 = 1800, and G6 Speed
                    // level 2 costs 600 + 0 = 600.
                    pack.Price = 300 * level + Prices[car] / 10;
                    // Each level adds 0.1 to the car's base score: MI level 1 gives 0.6, so its
                    // speed pack has BaseSpeedMs 30 * 0.6 + 21.5 = 39.5.
                    var score = BaseScores[car] + 0.1f * level;
                    switch (type)
                    {
                        case UpgradeManager.EnUpgradeType.Speed:
                            pack.SpeedScore = score;
                            pack.BaseSpeedMs = SpeedMs(score);
                            break;
                        case UpgradeManager.EnUpgradeType.Handling:
                            pack.HandlingScore = score;
                            pack.HandlingFactor = HandlingFactor(score);
                            break;
                        case UpgradeManager.EnUpgradeType.Braking:
                            pack.BrakingScore = score;
                            pack.DeaccelerationBrakeMs = BrakeMs(score);
                            break;
                        // Any type not matched above is treated as nitro.
                        default:
                            pack.NitroScore = score;
                            pack.NitroCapacity = NitroCapacity(score);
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
        // Speed, handling and braking all start at the car's base score.
        car.SpeedScore = car.HandlingScore = car.BrakingScore = BaseScores[index];
        // Nitro starts 0.2 lower: CV6 gets 0.45, so NitroCapacity is 200 * 0.45 + 50 = 140.
        car.NitroScore = BaseScores[index] - 0.2f;
        control.BaseSpeedMs = SpeedMs(car.SpeedScore);
        control.HandlingFactor = HandlingFactor(car.HandlingScore);
        control.DeaccelerationBrakeMs = BrakeMs(car.BrakingScore);
        control.NitroCapacity = NitroCapacity(car.NitroScore);
        // Fill runs after Collider is set because it skips fields that already hold a live object,
        // so the BoxCollider above is kept. It also creates the InGameCar, gauge and mirror
        // placeholders that the lines below reparent; those fields are null before this call.
        SceneBuilder.Fill(car);
        SceneBuilder.Fill(control);

        // The cockpit's gauges, the speed read-out, the mirror and the shadow ride in the in-game car.
        Transform cockpit = car.InGameCar.transform;
        car.IndicatorSpeed.transform.parent = cockpit;
        car.IndicatorEngineRPM.transform.parent = cockpit;
        car.MirrorCam.transform.parent = cockpit;
        car.IndicatorSpeed.MaxValue = 400f;
        // The RPM gauge reads MaxRpm only after Fill(control), so its range matches the
        // controller.
        car.IndicatorEngineRPM.MaxValue = control.MaxRpm;
        car.IndicatorEngineRPM.CalculationV2 = true;
        var lcd = car.IndicatorSpeed.gameObject.AddComponent<IndicatorLcd>();
        lcd.ValueSupplier = car.IndicatorSpeed;
        lcd.Label = SceneBuilder.Placeholder("SpeedLcd", typeof(UILabel), cockpit).GetComponent<UILabel>();
        car.MirrorCam.gameObject.AddComponent<InvertCamera>().FlipHorizontal = true;
        var shadow = SceneBuilder.Placeholder("Shadow", typeof(PositionFixer), cockpit);
        var position = shadow.GetComponent<PositionFixer>();
        // The shadow follows the car's world X and Z and its rotation, and keeps its own height.
        position.Target = go.transform;
        position.WorkOnLocalPosition = false;
        position.FixX = position.FixZ = true;
        shadow.AddComponent<RotationFixer>().Target = go.transform;

        Engine.MarkPrefab(go);
        return go;
    }

    /// <summary>
    /// The tuning that a score gives, to the stock cars and the packs alike: a stock G6 (0.45, nitro
    /// 0.25) keeps VehicleControl's defaults, and each 0.1 of score adds 3 m/s at 1000 rpm, 0.2 of
    /// handling, 3 m/s of braking a second and 20 of nitro.
    /// </summary>
    private static float SpeedMs(float score)
    {
        return 30f * score + 21.5f;
    }

    private static float HandlingFactor(float score)
    {
        return 2f * score + 0.1f;
    }

    private static float BrakeMs(float score)
    {
        return 30f * score + 1.5f;
    }

    private static float NitroCapacity(float score)
    {
        return 200f * score + 50f;
    }

    private static GameObject BuildNetCar(string name)
    {
        // The network prefab is named with a Net suffix, for example G6Net, so it never shares a
        // name with the stock car.
        var go = new GameObject(name + "Net");
        go.AddComponent<NetEntity>();
        go.AddComponent<RtmView>();
        go.AddComponent<RtmPlayerSync>();
        SceneBuilder.Fill(go.AddComponent<RemoteCar>());
        Engine.MarkPrefab(go);
        return go;
    }
}
