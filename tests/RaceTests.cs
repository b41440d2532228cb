/*
 * Two groups of race tests. RaceTests drive the built player process from the garage into a
 * single-player road1 race and read its printed lines: the car line, labels, gauges and widgets.
 * RaceRuleTests run in this process, in the "Engine" collection, building a lone VehicleControl in
 * an empty scene or the road1 scene. They step frames by hand so speeds, nitro, combos and money
 * can be checked as exact numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// A single race, through the player: from the garage into road1 and around it.
/// </summary>
public class RaceTests
{
    private static string Race(params string[] commands)
    {
        // No garage commands: straight from a new user's garage into the race.
        return Drive(new string[0], commands);
    }

    /// <summary>
    /// A new user: the garage commands, Play, single player, then the race commands.
    /// </summary>
    private static string Drive(string[] garage, params string[] race)
    {
        // The ten frames let road1 load before the race commands start.
        var play = new[] { "press PlayButton", "press GameModeSinglePlayerButton", "press PlayButton", "frames 10" };
        return PlayerRun.InGarage(PlayerRun.NewDataDir(), garage.Concat(play).Concat(race).ToArray());
    }

    /// <summary>
    /// The values of every "NAME: value" line for that name, in order.
    /// </summary>
    private static List<string> Values(string output, string name)
    {
        // Multiline makes ^ and $ match at each line, so each "NAME: value" line gives one entry,
        // in output order.
        return Regex.Matches(output, "^" + name + ": (.*)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToList();
    }

    private static float Number(string output, string key, int index)
    {
        // Reads a key from the index-th "car G6" line; for example, Number(output, "z", 1) is the
        // z of the car in the second show.
        return float.Parse(Regex.Matches(output, "^car G6 .*" + key + "=([-0-9.]+)", RegexOptions.Multiline)[index].Groups[1].Value);
    }

    [Fact]
    public void TheUpgradedCarWaitsOnTheStartLineThroughTheCountdown()
    {
        // Buys the speed and nitro upgrades, then changes the transmission in the options; the car
        // stays in first gear below, so the race uses the manual box.
        var garage = new[] { "press UpgradeSpeedButton", "press WidgetYesNoButtonYes", "press UpgradeNitroButton", "press WidgetYesNoButtonYes",
            "press OptionsButton", "press OptionsWidgetTransmissionButton", "press OptionsWidgetCloseButton" };
        // The first three shows come at 0, 1 and 2 seconds into the countdown. 2.1 more seconds
        // end it; then gas runs six seconds in first gear, and two seconds of nitro follow.
        var output = Drive(garage, "show", "seconds 1", "show", "seconds 1", "show", "seconds 2.1", "hold GasButton", "seconds 6", "keydown N",
            "seconds 2", "show");
        // Before the start, the car stands on the line at x=1.5, z=-700, still and in first gear.
        Assert.Contains("car G6 x=1.5 z=-700 kmh=0 gear=1 color=#FFFFFFFF", output);
        Assert.Contains("LicensePlateLabel: Player", output);
        Assert.Contains("traffic Traffic0 x=-4.5", output);
        Assert.Equal(new[] { "3", "2" }, Values(output, "CountdownLabel"));
        // The speed upgrade lifts first gear's top speed from 81 to 88 km/h.
        Assert.Equal("88 / 1", Values(output, "SpeedLabel").Last());
        // Two seconds of nitro take 50 of the upgraded 160, so the bar (full at 100) stays full.
        Assert.Contains("NitroFillSprite #FFFFFFFF w=100\n", PlayerRun.Shows(output).Last());
    }

    [Fact]
    public void GasGearsTiltBrakeNitroAndTheManualBox()
    {
        // Automatic gas for 3 s, then tilt and nitro for 0.5 s, then 1 s of braking. The pause
        // menu switches to the manual box; after resuming, gas, a shift up and the A key lead to
        // the last show.
        var output = Race("seconds 4", "hold GasButton", "seconds 3", "show", "tilt 0.1", "keydown N", "seconds 0.5", "show",
            "keyup N", "release GasButton", "tilt 0", "keydown DownArrow", "seconds 1", "show", "keyup DownArrow",
            "press PauseButton", "press OptionsButton", "press OptionsWidgetTransmissionButton", "press OptionsWidgetCloseButton",
            "press PlayButton", "keydown UpArrow", "seconds 1", "press ShiftUpButton", "seconds 0.5", "key A", "seconds 0.5", "show");
        var speeds = Values(output, "SpeedLabel").Select(s => s.Split(" / ")).ToList();
        Assert.Equal("2", speeds[0][1]);
        // The nitro show is faster than the gas-only one, and the tilt has moved the car right of
        // its 1.5 lane.
        Assert.True(int.Parse(speeds[1][0]) > int.Parse(speeds[0][0]), output);
        Assert.True(Number(output, "x", 1) > 1.5f, output);
        Assert.Contains("NitroSound", output);
        // Nitro drains 25 units a second (see the nitro rule test), so 0.5 s leaves 87.5 of 100,
        // shown as 0.88.
        Assert.Contains("NitroFillSprite #FFFFFFFF w=100 fill=0.88", output);
        // One second of braking takes more than 40 off the shown speed.
        Assert.True(int.Parse(speeds[2][0]) < int.Parse(speeds[1][0]) - 40, output);
        Assert.Contains("ShiftUpButton", output);
        // In the manual box, the shift-up button moves the car from second to third gear.
        Assert.Equal("3", speeds[3][1]);
    }

    [Fact]
    public void TheGaugesTheLcdTheMirrorTheShadowAndTheTrafficMeshWorkInTheRace()
    {
        // Two shows three seconds apart while accelerating, so the gauges must move between them.
        var shows = PlayerRun.Shows(Race("seconds 4", "hold GasButton", "seconds 3", "show", "seconds 3", "show"));
        var speed = shows.Select(show => Gauge(show, "IndicatorSpeed")).ToList();
        var rpm = shows.Select(show => Gauge(show, "IndicatorEngineRPM")).ToList();
        // The classic speed needle turns from 120 at rest back through 0 to 240; the rpm needle
        // (CalculationV2) from 360 at rest down to 120 at MaxRpm.
        Assert.True(speed[0][0] < speed[1][0] && speed[1][1] < speed[0][1] && speed[0][1] < 120f, string.Join("", shows));
        // The rpm value changes between the shows, never passes the 7000 limiter, and its needle
        // stays between 120 and 360.
        Assert.True(rpm[0][0] != rpm[1][0] && rpm.All(g => g[0] <= 7000f && g[1] >= 120f && g[1] < 360f), string.Join("", shows));
        for (int i = 0; i < shows.Length; i++)
        {
            var show = shows[i];
            // The LCD speed never exceeds the gauge value and lags it by at most 2.
            Assert.InRange(float.Parse(Values(show, "SpeedLcd").Single()), speed[i][0] - 2f, speed[i][0]);
            Assert.Contains("camera MirrorCam flipped=yes", show);
            var car = Regex.Match(show, "car G6 x=(\\S+) z=(\\S+)");
            // The shadow follows the car's x and z exactly, on the ground and without rotation.
            Assert.Contains("follower Shadow x=" + car.Groups[1].Value + " y=0 z=" + car.Groups[2].Value + " rotation=0,0,0", show);
            Assert.Matches("traffic Traffic0 x=\\S+ z=\\S+ vertices=16", show);
        }
    }

    /// <summary>
    /// A gauge's value and needle angle in one show.
    /// </summary>
    private static float[] Gauge(string show, string name)
    {
        // Captures the value and needle angle of the named gauge; both must be present, or
        // float.Parse throws.
        var match = Regex.Match(show, "gauge " + name + " value=(\\S+) needle=(\\S+)");
        return new[] { float.Parse(match.Groups[1].Value), float.Parse(match.Groups[2].Value) };
    }

    [Fact]
    public void OvertakesScoreWithTheComboAndPopThePoints()
    {
        // A slight tilt at full gas for seven seconds passes enough traffic to reach 300 points.
        var output = Race("tilt 0.3", "seconds 4", "keydown UpArrow", "seconds 7", "show");
        Assert.True(int.Parse(Values(output, "ScoreLabel").Last()) >= 300, output);
        Assert.Matches("ScorePlusLabel: \\+[0-9]+", output);
        Assert.Matches("ComboLabel: [0-9]+x", output);
        // No crash happened, so the video offer never appeared.
        Assert.DoesNotContain("WatchVideoWidget", output);
    }

    [Fact]
    public void PauseResumeAndTheRestartAndQuitQuestions()
    {
        // Pause, then a show one second later; resume, then Escape and Restart (answered No),
        // Escape and background. Garage brings the Quit question, answered Yes.
        var output = Race("seconds 4", "keydown UpArrow", "seconds 1", "press PauseButton", "show", "seconds 1", "show",
            "press PlayButton", "seconds 0.5", "key Escape", "press RestartButton", "show", "press WidgetYesNoButtonNo",
            "key Escape", "background", "frames 1", "show", "press GarageButton", "show", "press WidgetYesNoButtonYes", "seconds 1");
        Assert.Contains("StatusLabel: GAME PAUSED", output);
        // While paused the car does not move.
        Assert.Equal(Number(output, "z", 0), Number(output, "z", 1));
        // The half second after resuming moves the car on before the restart question.
        Assert.True(Number(output, "z", 2) > Number(output, "z", 1), output);
        Assert.Equal(new[] { "Restart", "Quit" }, Values(output, "WidgetYesNoTitleLabel"));
        // All five shows carry the status line, so the game stays paused through the questions and
        // the background.
        Assert.Equal(5, Values(output, "StatusLabel").Count);
        // Answering Yes to Quit loads the garage after the last race show.
        Assert.True(output.LastIndexOf("scene garage") > output.LastIndexOf("scene: road1"), output);
    }

    [Fact]
    public void ACrashOffersTheVideoOnceAndTheNextEndsTheRace()
    {
        // Full gas in the starting lane hits traffic within eight seconds. The rewarded video
        // gives the race back, and ten more seconds bring a second crash.
        var output = Race("seconds 4", "keydown UpArrow", "seconds 8", "show", "press WatchVideoWidgetWatchButton", "seconds 1.5",
            "show", "seconds 10", "show");
        var shows = PlayerRun.Shows(output);
        Assert.Contains("BrokenGlass", shows[0]);
        Assert.Contains("WatchVideoWidgetWatchButton", shows[0]);
        Assert.Contains("ad: rewarded video", output);
        Assert.DoesNotContain("BrokenGlass", shows[1]);
        // After the video the car has driven on past the crash point.
        Assert.True(Number(output, "z", 1) > Number(output, "z", 0), output);
        Assert.Contains("BrokenGlass", shows[2]);
        Assert.Contains("FinishedWidgetRestartButton", shows[2]);
        // The second crash ends the race with no second video offer.
        Assert.DoesNotContain("WatchVideoWidget", shows[2]);
    }

    [Fact]
    public void TheFinishPaysTheMoneyThenShareAndQuitToTheGarage()
    {
        var output = Drive(Enumerable.Repeat("press MoneyLabel", 10).ToArray(), "tilt 0.3", "keydown UpArrow", "seconds 25", "show",
            "press FinishedWidgetShareButton", "press FinishedWidgetLeaderboardsButton", "press FinishedWidgetQuitButton", "seconds 1", "show");
        // The finish widget reports an average frame rate of 50.
        Assert.Matches("FinishedWidgetFPSLabel: Average FPS is 50 in", output);
        var money = int.Parse(Values(output, "FinishedWidgetMoneyLabel").Single());
        // Reaching the line pays 500 (see the finish rule test), so any overtake money lifts the
        // payout above it.
        Assert.True(money > 500, output);
        // The score sent to the leaderboard is the one on the finish widget.
        Assert.Matches("social: score \\S+ " + Values(output, "FinishedWidgetScoreLabel").Single(), output);
        // The share starts only once the capture is written.
        Assert.Contains("share: ", output.Substring(output.IndexOf("screenshot: racing-screenshot.png")));
        Assert.Contains("social: leaderboards", output);
        // The garage shows the default money plus exactly this race's payout.
        Assert.Contains("MoneyLabel: " + (Registry.DefaultMoney + money), output);
    }
}

/// <summary>
/// The race's rules, in this process on the engine stand-in: VehicleControl alone, and GameManager
/// in the road1 scene with its traffic moved by hand.
/// </summary>
[Collection("Engine")]
public class RaceRuleTests
{
    static RaceRuleTests()
    {
        // First EngineCollection's own static constructor: PLAYER_DATA names a new folder.
        EngineCollection.Frames(0);
        // "empty" builds no objects, giving NewCar a bare scene; "road1" is built by
        // Road1Scene.Build.
        Engine.RegisterScene("empty", () => { });
        Engine.RegisterScene("road1", Road1Scene.Build);
    }

    private static void Run(float seconds)
    {
        // Seconds become a rounded count of fixed steps; with a step of 0.02 s, Run(1f) would give
        // 50 frames.
        EngineCollection.Frames((int)Math.Round(seconds / Time.fixedDeltaTime));
    }

    private static VehicleControl NewCar(bool automatic)
    {
        // Set before the car is made, so that car gets this gearbox; loading "empty" first clears
        // objects left by earlier tests.
        Registry.AutomaticTransmisson = automatic;
        Engine.LoadFirstScene("empty");
        var car = new GameObject("car").AddComponent<VehicleControl>();
        car.PrepareStart();
        return car;
    }

    /// <summary>
    /// road1, running, every traffic car moved far beyond the finish.
    /// </summary>
    private static GameManager NewRace()
    {
        GameManager.GameMode = GameManager.EnGameMode.Single;
        Engine.LoadFirstScene("road1");
        // 4.1 seconds cover the countdown, so the race is running.
        Run(4.1f);
        Assert.Equal(GameManager.EnRaceState.Running, GameManager.Instance.RaceState);
        foreach (var go in Engine.SceneObjects.Where(g => g.name.StartsWith("Traffic")))
        {
            // Moving every traffic car to z=1000 prevents any hit or pass until a test places a
            // car itself.
            go.transform.position = new Vector3(0f, 0f, 1000f);
        }

        return GameManager.Instance;
    }

    /// <summary>
    /// A traffic car put just behind the user's car, dx to its side, so the next frame passes it.
    /// </summary>
    private static void Pass(GameManager race, int index, float dx)
    {
        var user = race.UserCar.transform.position;
        // One metre behind the user and dx to the side, so the single next frame counts the
        // overtake.
        Engine.SceneObjects.First(g => g.name == "Traffic" + index).transform.position = new Vector3(user.x + dx, 0f, user.z - 1f);
        Engine.Frame();
    }

    [Fact]
    public void AutomaticShiftsUpAtTheRpmWaitsThenPullsAndShiftsDownWhenSlow()
    {
        var car = NewCar(true);
        car.ThrottleInput = 1f;
        // Full throttle until the box leaves first gear.
        while (1 == car.Gear)
        {
            Engine.Frame();
        }

        float shiftSpeed = car.SpeedMs;
        // The speed at the first upshift, converted to rpm with the factor the manual test also
        // uses, must land between 6500 and 6600.
        Assert.InRange(shiftSpeed * 1000f * 3.2f * 3.4f / 35f, 6500f, 6600f);
        Run(0.2f);
        // For 0.2 s after the shift the speed holds still; by 0.5 s the car pulls again.
        Assert.Equal(shiftSpeed, car.SpeedMs);
        Run(0.3f);
        Assert.True(car.SpeedMs > shiftSpeed);

        car.ThrottleInput = 0f;
        car.BrakeInput = 1f;
        Run(1f);
        // One second of braking brings the automatic back down to first gear.
        Assert.Equal(1, car.Gear);
    }

    [Fact]
    public void ManualKeepsTheGearAtTheLimiterUntilAsked()
    {
        var car = NewCar(false);
        car.ThrottleInput = 1f;
        Run(5f);
        Assert.Equal(1, car.Gear);
        // Held in first gear, the speed settles at the 7000 rpm limit: 7000 × 35 / 10880 ≈ 22.518
        // m/s.
        Assert.Equal(7000f * 35f / (1000f * 3.2f * 3.4f), car.SpeedMs, 3);
        car.RequestShiftUp();
        Run(1f);
        Assert.Equal(2, car.Gear);
        Assert.True(car.SpeedMs > 23f);
        car.RequestShiftDown();
        car.RequestShiftDown();
        // From second gear, two shift-down requests take effect at once and stop at first gear.
        Assert.Equal(1, car.Gear);
    }

    [Fact]
    public void NitroDrainsPullsHarderAndStepsUpToCapacity()
    {
        var plain = NewCar(true);
        // A second car in the same scene; only this one uses nitro.
        var boosted = new GameObject("nitro").AddComponent<VehicleControl>();
        boosted.PrepareStart();
        plain.ThrottleInput = boosted.ThrottleInput = boosted.NitroInput = 1f;
        Run(1f);
        // One second of nitro drains 25 of 100.
        Assert.Equal(75f, boosted.NitroValue, 1);
        Assert.True(boosted.SpeedMs > plain.SpeedMs * 1.5f);
        boosted.StepUpNitro();
        Assert.Equal(85f, boosted.NitroValue, 1);
        boosted.StepUpNitro();
        boosted.StepUpNitro();
        // One step lifts 75 to 85, and two more end at 100, not 105.
        Assert.Equal(100f, boosted.NitroValue);
    }

    [Fact]
    public void BrakeAndResistanceSlowTheCarWithoutReverseAndForcingEnds()
    {
        var car = NewCar(true);
        // 72 km/h is 20 m/s; the car is placed at (2, 0, 50) and forced toward that speed until
        // forcing ends.
        car.ForceSpeedTo(2f, 50f, 72f);
        Assert.True(car.ForcingToLowSpeed);
        Assert.Equal(new Vector3(2f, 0f, 50f), car.transform.position);
        while (car.ForcingToLowSpeed)
        {
            Engine.Frame();
        }

        Assert.Equal(20f, car.SpeedMs, 3);

        Run(1f);
        // One second of rolling loses 2 m/s, from 20 to 18.
        Assert.Equal(18f, car.SpeedMs, 1);
        car.BrakeInput = 1f;
        Run(1f);
        // One second of full brake takes 15 m/s off, from 18 to 3.
        Assert.Equal(3f, car.SpeedMs, 1);
        Run(1f);
        float z = car.transform.position.z;
        Run(1f);
        Assert.Equal(0f, car.SpeedMs);
        // Once stopped, further braking leaves it still: speed 0 and the same z, no reverse.
        Assert.Equal(z, car.transform.position.z);

        car.ForceSpeedTo(0f, 0f, 100f);
        car.ForceSpeedToReal();
        // ForceSpeedToReal ends forcing at once, without a frame.
        Assert.False(car.ForcingToLowSpeed);
    }

    [Fact]
    public void OvertakesCountTheComboWithinItsTimeAndTheSide()
    {
        var race = NewRace();
        var sides = new List<bool>();
        race.OverTook += sides.Add;

        // A pass on the right (dx 3) starts combo 1 worth 50 and fills the combo timer.
        Pass(race, 0, 3f);
        Assert.Equal(1, race.CurrentCombo);
        Assert.Equal(50, race.Score);
        Assert.InRange(race.ComboRemainingTimeNormalized, 0.95f, 1f);
        Run(1f);
        // After one second the timer is about half full, so the window is about two seconds.
        Assert.InRange(race.ComboRemainingTimeNormalized, 0.45f, 0.55f);
        Pass(race, 1, -3f);
        Assert.Equal(2, race.CurrentCombo);
        // A pass on the left inside the window doubles the combo, worth 100.
        Assert.Equal(100, race.LastOvertookScore);
        Run(2.1f);
        Assert.Equal(0f, race.ComboRemainingTimeNormalized);
        Pass(race, 2, 3f);
        Assert.Equal(1, race.CurrentCombo);
        // After the window runs out the third pass restarts at combo 1: 50 + 100 + 50 = 200.
        Assert.Equal(200, race.Score);
        // A positive dx reports true and a negative one false.
        Assert.Equal(new[] { true, false, true }, sides);
    }

    [Fact]
    public void FinishWorksOnceAndPaysScoreMoneyPlusTheBonusOnlyAtTheLine()
    {
        var race = NewRace();
        int money = Registry.Money;
        Pass(race, 0, 3f);
        race.FinishGame();
        Assert.Equal(GameManager.EnRaceState.Finished, race.RaceState);
        // Without crossing the line, one 50-point pass pays its tenth, 5, and no finish money.
        Assert.Equal(new[] { 5, 0, 5 }, new[] { race.SessionOvertakeMoney, race.SessionFinishedMoney, race.SessionTotalMoney });
        Assert.Equal(money + 5, Registry.Money);

        race = NewRace();
        int finishes = 0;
        race.PreFinish += () => finishes++;
        // Placed just past the line, the car crosses it within half a second.
        race.UserCar.transform.position = new Vector3(4.5f, 0f, 0.5f);
        Run(0.5f);
        race.FinishGame();
        // PreFinish fires once, even though FinishGame is also called afterwards.
        Assert.Equal(1, finishes);
        Assert.Equal(500, race.SessionTotalMoney);
        // 500 for the finish plus the 5 from the first race.
        Assert.Equal(money + 505, Registry.Money);
        Assert.Equal(race.FinishTime - race.StartTime, race.RaceTime);
        // Unloads road1 so its objects don't reach later tests in the collection.
        Engine.LoadFirstScene("empty");
    }

    [Fact]
    public void ACrashEndsTheRaceWhenTheVideoIsCancelledOrEndsUnrewarded()
    {
        // Cancel, or watch a video that ends unrewarded, must both end the race.
        foreach (var button in new[] { "WatchVideoWidgetCancelButton", "WatchVideoWidgetWatchButton" })
        {
            var race = NewRace();
            AdmobHandler.NextVideoUnrewarded = true;
            var user = race.UserCar.transform.position;
            // One metre ahead in the same lane, so the car hits it within 0.1 s.
            Engine.SceneObjects.First(g => g.name == "Traffic0").transform.position = new Vector3(user.x, 0f, user.z + 1f);
            Run(0.1f);
            // The crash freezes time while the video offer waits, and the race still counts as
            // running.
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(GameManager.EnRaceState.Running, race.RaceState);

            SceneBuilder.Find(button).SendMessage("OnPress", true);
            Run(1.5f);
            Assert.Equal(GameManager.EnRaceState.Finished, race.RaceState);
            Assert.Equal(1f, Time.timeScale);
            // The race ends with time running again and no finish money.
            Assert.Equal(0, race.SessionFinishedMoney);
        }

        // Clears the flag so later tests get rewarded videos.
        AdmobHandler.NextVideoUnrewarded = false;
        Engine.LoadFirstScene("empty");
    }
}
