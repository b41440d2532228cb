/*
 * Runs game code inside the test process: tests build GameObjects, call the game's own APIs and
 * step the engine with Engine.Frame, reading what it prints through a StringWriter.
 * EngineCollection puts every class marked [Collection("Engine")] into one xUnit collection with
 * parallel runs off. It also points the engine at its own data folder through PLAYER_DATA.
 * RoomTests takes a room from quick match to leaving and on to achievements, scores and cloud
 * saves, with Peer acting as the other phone. SceneScriptTests sets fields on single components
 * and checks the effect after one or more frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GooglePlayGames;
using RtmMessages;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests that drive the engine stand-in in this process share its one scene, so they run one at a
/// time, with their saved settings in a folder of their own.
/// </summary>
[CollectionDefinition("Engine", DisableParallelization = true)]
public class EngineCollection
{
    /// <summary>
    /// C# runs this once, just before the first use of any member of EngineCollection, so the
    /// variable is set by the first Capture or Frames call.
    /// </summary>
    static EngineCollection()
    {
        Environment.SetEnvironmentVariable("PLAYER_DATA", PlayerRun.NewDataDir());
    }

    public static StringWriter Capture()
    {
        // Replaces Engine.Output for every later print, so each call starts a fresh capture.
        var output = new StringWriter();
        Engine.Output = output;
        return output;
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Frame();
        }
    }
}

/// <summary>
/// The room layer, as the game's callers use it, on the Play Games stand-in.
/// </summary>
[Collection("Engine")]
public class RoomTests
{
    [Fact]
    public void RoomConnectsChoosesTheLeaderRoutesToViewsAndReachesTheServices()
    {
        var output = EngineCollection.Capture();
        var sent = new List<(string, byte[])>();
        // Records each message the local player sends; the id is null for a broadcast and the
        // participant id for a direct send, as the checks on Item1 show.
        Peer.MessageSent += (reliable, id, data) => sent.Add((id, data));
        NetworkUtils.Initialize();
        var rtm = NetworkUtils.Rtm;
        rtm.Connect();
        NetworkUtils.QuickMatch1v1(GameManager.GenerateMultiplayerVariant("road1"));
        // The rival joins with id "Q0"; one frame lets the room take in the join.
        Assert.True(Peer.Join("Rival", "Q0"));
        EngineCollection.Frames(1);

        Assert.True(rtm.IsAuthenticated());
        // Ordinal order, as on every phone: capitals come first.
        Assert.Equal(new[] { "Q0", "p1" }, rtm.GetSortedParticipantIdList());
        // The leader is the first id in that order, so "Q0" leads and the local "p1" does not.
        Assert.Equal("Q0", rtm.ParticipantLeader.Id);
        Assert.False(NetworkUtils.IamLeader);
        Assert.Equal("Rival", NetworkUtils.Opponent.Name);
        // On joining, the local side broadcasts its license plate: byte 0 is the message id, byte
        // 1 the target view, here NoViews.
        Assert.Contains(sent, s => s.Item1 == null && s.Item2[0] == LicensePlate.MESSAGEID && s.Item2[1] == (byte)RtmView.EnViewId.NoViews);

        var got = new List<string>();
        var one = new GameObject("one").AddComponent<RtmView>();
        var two = new GameObject("two").AddComponent<RtmView>();
        one.ViewId = 1;
        two.ViewId = 2;
        one.MessageIncomeEvent += (reliable, sender, message) => got.Add("one");
        two.MessageIncomeEvent += (reliable, sender, message) => got.Add("two");
        // Routing goes by the view byte: AllViews reaches both views and view 2 reaches only
        // "two". NoViews reaches no view but updates NetworkUtils, so the Setup message marks the
        // rival ready with car MI.
        Peer.Send(RtmDataManipulator.SerializeMessage(new PlayerState(), (byte)RtmView.EnViewId.AllViews));
        Peer.Send(RtmDataManipulator.SerializeMessage(new PlayerState(), 2));
        Peer.Send(RtmDataManipulator.SerializeMessage(new Setup { IsReady = 1, Car = "MI" }, (byte)RtmView.EnViewId.NoViews));
        EngineCollection.Frames(1);
        Assert.Equal(new[] { "one", "two", "two" }, got);
        Assert.True(NetworkUtils.OpponentIsReady);
        Assert.Equal("MI", NetworkUtils.OpponentCar);

        rtm.SendToParticipant(true, "Q0", new Info { Command = 1, Data = 1 }, (byte)RtmView.EnViewId.NoViews);
        Assert.Equal("Q0", sent[sent.Count - 1].Item1);

        RtmParticipant left = null;
        rtm.ParticipantDisconnectedEvent += participant => left = participant;
        // After Leave and one frame, the disconnect event names Q0 and only the local participant
        // remains.
        Peer.Leave();
        EngineCollection.Frames(1);
        Assert.Equal("Q0", left.Id);
        Assert.Single(rtm.Participants);

        var unlocked = false;
        // Results are read only after a frame: by then the unlock callback has passed true, and
        // the score and the step count appear in the printed output.
        rtm.IncrementAchievementBySteps("steps", 2);
        rtm.UnlockAchievement("first", ok => unlocked = ok);
        rtm.ReportScore(RacingOnline.GPGSIds.leaderboard_top_scores, 1200);
        rtm.OpenLeaderboardUI();
        rtm.OpenAchievementsUI();
        EngineCollection.Frames(1);
        Assert.True(unlocked);
        Assert.Contains(RacingOnline.GPGSIds.leaderboard_top_scores + "=1200", output.ToString());
        Assert.Contains("steps=2", output.ToString());

        var written = false;
        var loaded = false;
        rtm.SavedGamesWrittenEvent += () => written = true;
        rtm.SavedGamesLoadedEvent += () => loaded = true;
        Registry.Money = 4321;
        // Money is set to 1 between saving 4321 and opening the saved games UI, so the check on
        // CloudMoney shows the cloud copy kept the saved value. Each step gets three frames.
        rtm.SaveToCloud();
        EngineCollection.Frames(3);
        Registry.Money = 1;
        rtm.OpenSavedGamesUI();
        EngineCollection.Frames(3);
        Assert.True(written && loaded);
        Assert.Equal(4321, SavedGamesHelper.CloudMoney);

        var bytes = SavedGamesHelper.Serialize();
        // Three bad inputs: empty, the first six bytes of a real save, and a short hand-made
        // array. Each must leave no cloud data and zero money and car count.
        foreach (var bad in new[] { new byte[0], bytes[..6], new byte[] { 1, 0, 0, 0, 255, 255, 255, 255, 255, 255 } })
        {
            SavedGamesHelper.Deserialize(bad);
            Assert.False(SavedGamesHelper.HasCloudData);
            Assert.Equal(0, SavedGamesHelper.CloudMoney + SavedGamesHelper.CloudCarCount);
        }
    }
}

/// <summary>
/// The small scripts that scenes carry, each on objects made as a scene holds them.
/// </summary>
[Collection("Engine")]
public class SceneScriptTests
{
    private static T Make<T>(string name) where T : Component
    {
        // Each object is named as in the scene and carries just the one component.
        return new GameObject(name).AddComponent<T>();
    }

    [Fact]
    public void IndicatorsPointTheNeedleInBothModesAndTheLcdShowsTheValue()
    {
        var classic = Make<Indicator>("classic");
        classic.Needle = new GameObject("needle1").transform;
        classic.Value = 250;
        var fromFifty = Make<Indicator>("fromFifty");
        fromFifty.Needle = new GameObject("needle3").transform;
        fromFifty.MinValue = 50;
        fromFifty.Value = 150;
        var v2 = Make<Indicator>("v2");
        v2.CalculationV2 = true;
        v2.Needle = new GameObject("needle2").transform;
        v2.Value = 125;
        var lcd = Make<IndicatorLcd>("lcd");
        lcd.Label = lcd.gameObject.AddComponent<UILabel>();
        lcd.ValueSupplier = v2;
        // Two frames let the indicators and the LCD update.
        EngineCollection.Frames(2);

        // 250 on the classic scale and 125 with CalculationV2 give the same angle, 240.
        Assert.Equal(240f, classic.Needle.localEulerAngles.z, 2);
        // Halfway from 50 to 250 points straight up.
        Assert.Equal(0f, fromFifty.Needle.localEulerAngles.z, 2);
        Assert.Equal(240f, v2.Needle.localEulerAngles.z, 2);
        Assert.Equal("125", lcd.Label.text);
    }

    [Fact]
    public void HudFpsShowsTheFrameRateAfterItsInterval()
    {
        var label = new GameObject("FPS").AddComponent<UILabel>();
        label.gameObject.AddComponent<HudFps>();
        // 26 frames are 0.52 s at 0.02 s each, and 1 / 0.02 gives the 50.00 reading.
        EngineCollection.Frames(26);
        Assert.Equal("50.00 FPS", label.text);
    }

    [Fact]
    public void FixersCopyTheFlaggedAxesAndTheRotation()
    {
        var target = new GameObject("target").transform;
        target.position = new Vector3(1, 2, 3);
        target.eulerAngles = new Vector3(0, 90, 0);
        var position = Make<PositionFixer>("position");
        position.Target = target;
        // Only X and Z are flagged, so PositionFixer takes 1 and 3 from the target and keeps its
        // own Y of 9.
        position.FixX = position.FixZ = true;
        position.transform.position = new Vector3(9, 9, 9);
        var rotation = Make<RotationFixer>("rotation");
        rotation.Target = target;
        EngineCollection.Frames(1);

        Assert.Equal(new Vector3(1, 9, 3), position.transform.position);
        Assert.Equal(90f, rotation.transform.eulerAngles.y, 2);
    }

    [Fact]
    public void MeshCombinerMergesTheChildrenIntoItsOwnMesh()
    {
        var parent = new GameObject("combined");
        parent.AddComponent<MeshCombiner>();
        GameObject child = null;
        for (int i = 1; i <= 2; i++)
        {
            child = new GameObject("part" + i);
            child.transform.parent = parent.transform;
            child.transform.localPosition = new Vector3(i, 0, 0);
            // Each part holds two vertices, the origin and one unit up, and sits at 1 or 2 along
            // X.
            child.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.up } };
        }
        EngineCollection.Frames(1);

        var vertices = parent.GetComponent<MeshFilter>().mesh.vertices;
        // Vertices are moved into the parent's space part by part: part1 gives (1,0,0) and
        // (1,1,0), part2 gives (2,0,0) and (2,1,0). The parent stays active while the last part is
        // switched off.
        Assert.Equal(new[] { Vector3.right, new Vector3(1, 1, 0), new Vector3(2, 0, 0), new Vector3(2, 1, 0) }, vertices);
        Assert.True(parent.activeSelf);
        Assert.False(child.activeSelf);
    }

    [Fact]
    public void UpgradePackAppliesOnlyTheValuesItHoldsAndRepositoryFindsCars()
    {
        var prefab = new GameObject("Car");
        prefab.AddComponent<VehicleControl>();
        prefab.AddComponent<NetEntity>();
        var car = prefab.AddComponent<RoarCar>();
        Engine.MarkPrefab(prefab);
        var pack = Make<CarUpgradePack>("G6_Speed_1");
        pack.SpeedScore = 0.9f;
        pack.MaxRpm = 9000;
        pack.GearRatios = new List<float> { 3f, 2f };
        var before = car.HandlingScore;
        var control = car.GetComponent<VehicleControl>();
        var baseSpeed = control.BaseSpeedMs;
        // The pack holds only speed score, max RPM and gear ratios. Handling and base speed keep
        // their values, and the ratios arrive as a new list equal to the pack's.
        pack.ApplyUpgrade(car);

        Assert.Equal(0.9f, car.SpeedScore);
        Assert.Equal(before, car.HandlingScore);
        Assert.Equal(9000, control.MaxRpm);
        Assert.Equal(baseSpeed, control.BaseSpeedMs);
        Assert.Equal(new List<float> { 3f, 2f }, control.GearRatios);
        Assert.NotSame(pack.GearRatios, control.GearRatios);

        var repository = new GameObject("repo");
        // The repository is filled while inactive and activated afterwards, so whatever it does on
        // activation sees CarList.
        repository.SetActive(false);
        var repo = repository.AddComponent<CarRepository>();
        repo.CarList = new List<CarRepoItem> { new CarRepoItem { CarName = "G6", Car = prefab, CarNet = prefab } };
        repository.SetActive(true);

        // CreateCar gives null for an unknown name and CreateGarageCar for an index past the list.
        // CreateNetCar with an unknown name still gives G6.
        Assert.Equal("G6", repo.CreateCar("G6").name);
        Assert.Null(repo.CreateCar("MI"));
        Assert.Equal("G6", repo.CreateGarageCar(0).name);
        Assert.Null(repo.CreateGarageCar(1));
        Assert.Equal("G6", repo.CreateNetCar("unknown").name);
        Assert.True(repo.CarExists("G6"));
    }
}
