/*
 * Runs the built player through online races, with `peer` commands acting as the opponent's phone.
 * Each test builds a command list, runs it in a new data folder through PlayerRun, then searches
 * the whole output and the text of each `show`. Online and Race put the menu steps in front of a
 * test's commands, and ToTheFinish is a reusable drive to the finish. The last tests call
 * GameManager's variant helpers directly.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The online race, through the player, the `peer` commands playing the other phone; then the
/// rules: the winner, view ids and traffic on the follower, variants, shared hits (and the countdown
/// held for longer than it lasts).
/// </summary>
public class OnlineTests
{
    /// <summary>
    /// The player prints this after a `peer` command that arrives when no room is open, so tests
    /// count or locate it to learn which peer commands were refused.
    /// </summary>
    private const string NoRoom = "no room for that";
    /// <summary>
    /// The opponent readies with car MI, four seconds cover the countdown, then the user tilts and
    /// holds gas for 20 seconds, which brings the finish widget in the tests that use it.
    /// </summary>
    private static readonly string[] ToTheFinish = { "peer ready MI", "seconds 4", "tilt 0.3", "hold GasButton", "seconds 20" };

    /// <summary>
    /// A new user: Play, multiplayer, Play, the Random or Friend button, Play; then the commands.
    /// </summary>
    private static string Online(string type, params string[] commands)
    {
        // The type is spliced into the button name: "Random" presses MultiplayerRandomButton and
        // "Friend" presses MultiplayerFriendButton.
        var start = new[] { "press PlayButton", "press GameModeMultiplayerButton", "press PlayButton", "press Multiplayer" + type + "Button",
            "press PlayButton" };
        return PlayerRun.InGarage(PlayerRun.NewDataDir(), start.Concat(commands).ToArray());
    }

    /// <summary>
    /// Random, Rival joins as p2 (this phone leads), road1 loads; then the commands.
    /// </summary>
    private static string Race(params string[] commands)
    {
        // Rival joins straight after the room opens, which makes this phone the leader with view 1
        // and the opponent view 2 in the tests below.
        return Online("Random", new[] { "peer join Rival" }.Concat(commands).ToArray());
    }

    [Fact]
    public void FriendOrRandomShowTheStatusBackLeavesTheRoomFailureShowsAndAJoinLoadsRoad1()
    {
        // Friend shows its waiting text, and Back leaves the room, so the first join is refused.
        // Random then searches, `peer fail` brings the fail label, and Back followed by Play
        // reopens a room that the last join fills.
        var output = Online("Friend", "show", "press BackButton", "peer join Rival", "press MultiplayerRandomButton", "press PlayButton",
            "show", "peer fail", "frames 2", "show", "press BackButton", "press PlayButton", "peer join Rival", "frames 5");
        var shows = PlayerRun.Shows(output);
        Assert.Contains("MultiplayerSetupProgressLabel: Waiting for your friend to accept...", shows[0]);
        Assert.Contains("error: peer join Rival: " + NoRoom, output);
        Assert.Contains("MultiplayerSetupProgressLabel: Searching for an opponent...", shows[1]);
        Assert.DoesNotContain("MultiplayerSetupProgressFailLabel", shows[1]);
        // The fail label carries no text, so it is matched as a whole line between newlines.
        Assert.Contains("\nMultiplayerSetupProgressFailLabel\n", shows[2]);
        // Joining sends the user's plate before road1 loads.
        Assert.Contains("sent: LicensePlate Text=Player\nscene road1", output);
    }

    [Fact]
    public void InvitationsToRoad1JoinAutoFromTheRaceThroughTheGarageOthersThroughTheInbox()
    {
        // Adding 100 to a road1 variant gives one that IsVariantSupportedProtocol refuses (see the
        // variant test), so the first auto invite must not open a room.
        var variant = GameManager.GenerateMultiplayerVariant("road1");
        var output = PlayerRun.InGarage(PlayerRun.NewDataDir(), "peer invite auto " + (variant + 100),
            "peer invite inbox " + GameManager.GenerateMultiplayerVariant("t1"), "peer join Rival", "press PlayButton",
            "press GameModeSinglePlayerButton", "press PlayButton", "frames 10", "peer invite auto", "frames 10", "peer join Rival", "frames 5");
        // Only the join after the two first invites is refused: neither the unsupported auto
        // invite nor the t1 inbox invite opened a room. The bare auto invite sent during the
        // single-player race then takes the user through the garage into road1.
        Assert.Single(Regex.Matches(output, NoRoom));
        Assert.Contains("scene road1\nad: banner hidden\nscene garage\nad: banner hidden\nsent: LicensePlate Text=Player\nscene road1\n", output);
        Assert.Contains("sent: Setup", output);

        // A bare inbox invite, accepted from the garage after one frame, leads to road1 once Rival
        // joins, with the plate sent first.
        output = PlayerRun.InGarage(PlayerRun.NewDataDir(), "peer invite inbox", "frames 1", "peer join Rival", "frames 5");
        Assert.Contains("scene garage\nad: banner hidden\nsent: LicensePlate Text=Player\nscene road1", output);
    }

    [Fact]
    public void TheReadyWidgetWaitsForTheOpponentWhoseCarComesWithPlateAndColourThenTheCountdown()
    {
        // The plate and colour arrive before the opponent is ready, and the six seconds pass while
        // this phone waits; only `peer ready` starts the countdown.
        var output = Race("peer plate RIVAL1", "peer color red", "seconds 6", "show", "peer ready MI", "frames 2", "show", "seconds 1", "show");
        var shows = PlayerRun.Shows(output);
        // This phone sends its own colour and then its Setup.
        Assert.Contains("sent: StringMessage Data1=1 Data2=0 Text=white\nsent: Setup IsReady=1", output);
        // As the leader, this phone follows its Setup with the traffic list of 40 cars.
        Assert.Contains("Car=G6\nsent: TrafficCarList Cars=40", output);
        Assert.Contains("MultiplayerReadyUserNameLabel: Player\nMultiplayerReadyOpponentNameLabel: Rival", shows[0]);
        Assert.Contains("WaitingForOpponentLabel", shows[0]);
        Assert.DoesNotContain("CountdownLabel", shows[0]);
        // Before its Setup arrives, the opponent's car is not drawn at all.
        Assert.DoesNotContain("opponent ", shows[0]);
        Assert.Contains("CountdownLabel: 3", shows[1]);
        Assert.DoesNotContain("WaitingForOpponentLabel", shows[1]);
        Assert.Contains("car G6 x=1.5 z=-700", shows[1]);
        // The leader stands at x=1.5 and the opponent at x=-1.5. The colour "red" is shown as
        // #FF0000FF, and the plate from `peer plate` is applied to the opponent's car.
        Assert.Contains("opponent MI view=2 x=-1.5 z=-700 color=#FF0000FF\nLicensePlateLabel: RIVAL1", shows[1]);
        Assert.Contains("CountdownLabel: 2", shows[2]);
    }

    [Fact]
    public void TheStateGoesOutTheOpponentFollowsTheMinimapShowsBothAHitIsSharedAndNoPause()
    {
        // `peer state -650 1.5` moves the opponent to z=-650 and x=1.5, as the first show
        // confirms.
        var output = Race("peer ready MI", "seconds 4", "hold GasButton", "peer state -650 1.5", "seconds 1", "show", "seconds 7", "show");
        var shows = PlayerRun.Shows(output);
        // More than ten PlayerState messages with view 1 within the race show that the state is
        // sent over and over, not once.
        Assert.True(Regex.Matches(output, "sent: PlayerState view=1 ").Count > 10, output);
        Assert.Contains("opponent MI view=2 x=1.5 z=-650", shows[0]);
        Assert.Matches("MinimapUserCar .* at=12.5,", shows[0]);
        Assert.Matches("MinimapOpponentCar .* at=12[.0-9]*,-42.8", shows[0]);
        Assert.DoesNotContain("PauseButton", shows[0]);
        // Command 3 shares a hit on a traffic car, its index in Data; the opponent's hit test
        // below sends the same command with index 0.
        Assert.Contains("sent: Info Command=3 Data=2", output);
        // The later show has no broken glass and the car is still in its lane, so online driving
        // goes on after the hit.
        Assert.DoesNotContain("BrokenGlass", shows[1]);
        Assert.Contains("car G6 x=1.5", shows[1]);
    }

    [Fact]
    public void TheFinishShowsBothColumnsTheWinnerAndFiveWinsOpenThePlate()
    {
        var again = new[] { "peer info 1 1", "press MultiplayerFinishedWidgetRaceAgainButton", "seconds 1" };
        // Each repeat accepts the opponent's rematch, presses Race Again and drives to the finish
        // again; four repeats plus the first race make five races.
        var races = Enumerable.Repeat(again.Concat(ToTheFinish), 4).SelectMany(r => r);
        // The opponent finishes first with time 95.5 and score 1200; the user's shorter time still
        // wins (see TheLowerFinishTimeWinsWhoeverFinishedFirst).
        var output = Race(ToTheFinish.Concat(new[] { "peer finish 95.5 1200", "frames 2", "show" }).Concat(races)
            .Concat(new[] { "press MultiplayerFinishedWidgetQuitButton", "seconds 1", "press LicensePlateButton", "type ACE", "show" }).ToArray());
        var shows = PlayerRun.Shows(output);
        // The user's finish sends Command 2 and then Command 4.
        Assert.Matches("sent: Info Command=2 Data=[0-9]+\nsent: Info Command=4 Data=", output);
        Assert.Contains("\nMultiplayerFinishedUserWinnerLabel\n", shows[0]);
        Assert.DoesNotContain("MultiplayerFinishedOpponentWinnerLabel", shows[0]);
        // The winner's bonus is 1000 and the loser's finish bonus 500; the winner's frame is white
        // and the loser's #984343FF.
        Assert.Contains("MultiplayerFinishedUserFinishedMoneyLabel: 1000", shows[0]);
        Assert.Contains("MultiplayerFinishedUserFinishedMoneyLabel_: Winner Bonus", shows[0]);
        Assert.Contains("MultiplayerFinishedUserFrameSprite #FFFFFFFF", shows[0]);
        Assert.Contains("MultiplayerFinishedOpponentFrameSprite #984343FF", shows[0]);
        // The opponent's overtake money is a tenth of its score: 1200 gives 120, and 120 + 500 =
        // 620.
        Assert.Contains("MultiplayerFinishedOpponentOvertakesMoneyLabel: 120\nMultiplayerFinishedOpponentFinishedMoneyLabel: 500\n"
            + "MultiplayerFinishedOpponentFinishedMoneyLabel_: Finish Bonus\nMultiplayerFinishedOpponentTotalMoneyLabel: 620", shows[0]);
        // One Command 2 for each of the five races.
        Assert.Equal(5, Regex.Matches(output, "sent: Info Command=2 ").Count);
        // After the five wins, the garage's plate button lets the user type a new plate.
        Assert.Contains("LicensePlateGarageLabel: ACE", shows[1]);
    }

    [Fact]
    public void BothAskingRestartsTheOpponentLeavingHidesTheButtonAndTheBackgroundOffersTheGarage()
    {
        // Both players ask for a rematch and the second race reaches the finish. The opponent then
        // leaves, the app goes to the background, and the user returns to the garage.
        var output = Race(ToTheFinish.Concat(new[] { "peer info 1 1", "press MultiplayerFinishedWidgetRaceAgainButton", "seconds 1" })
            .Concat(ToTheFinish).Concat(new[] { "peer leave", "frames 2", "show", "background", "frames 1", "show",
                "press DisconnectedWidgetGarageButton", "seconds 1", "peer info 1 1" }).ToArray());
        var shows = PlayerRun.Shows(output);
        // Pressing Race Again sends Command 1 with Data 1.
        Assert.Contains("sent: Info Command=1 Data=1", output);
        // road1 loads twice: the first race and the restart that both asked for.
        Assert.Equal(2, Regex.Matches(output, "\nscene road1\n").Count);
        Assert.Contains("MultiplayerFinishedOpponentStatusLabel: Opponent left the race", shows[0]);
        Assert.DoesNotContain("RaceAgainButton", shows[0]);
        Assert.DoesNotContain("DisconnectedWidget", shows[0]);
        Assert.Contains("\nDisconnectedWidget\nDisconnectedWidgetGarageButton", shows[1]);
        // Back in the garage the room is closed, so the opponent's last info is refused.
        Assert.EndsWith("scene garage\nad: banner hidden\nerror: peer info 1 1: " + NoRoom + "\n", output);
    }

    [Fact]
    public void RaceAgainKeepsTheOpponentsSetupThatArrivesDuringTheReload()
    {
        // The opponent's ready comes right after Race Again is pressed, while road1 is reloading.
        var output = Race(ToTheFinish.Concat(new[] { "peer info 1 1", "press MultiplayerFinishedWidgetRaceAgainButton", "peer ready MI",
            "seconds 6", "show" }).ToArray());
        var show = PlayerRun.Shows(output).Single();
        Assert.Contains("opponent MI view=2 x=-1.5 z=-700", show);
        // The kept Setup places the opponent's car at once, so the ready widget is never shown.
        Assert.DoesNotContain("MultiplayerReadyWidget", show);
    }

    [Fact]
    public void TheLowerFinishTimeWinsWhoeverFinishedFirst()
    {
        // The opponent finishes first in 5 seconds, so the user loses despite finishing later.
        var lost = Race(new[] { "peer finish 5 100" }.Concat(ToTheFinish).Concat(new[] { "show" }).ToArray());
        Assert.Contains("\nMultiplayerFinishedOpponentWinnerLabel\n", lost);
        Assert.Contains("MultiplayerFinishedUserFrameSprite #984343FF", lost);
        Assert.Contains("MultiplayerFinishedUserFinishedMoneyLabel_: Finish Bonus", lost);
        Assert.Contains("MultiplayerFinishedOpponentFinishedMoneyLabel: 1000", lost);

        // With 95.5 the opponent still finishes first, but the user's shorter time wins, and the
        // opponent gets only the 500 finish bonus.
        var won = Race(new[] { "peer finish 95.5 100" }.Concat(ToTheFinish).Concat(new[] { "show" }).ToArray());
        Assert.Contains("\nMultiplayerFinishedUserWinnerLabel\n", won);
        Assert.Contains("MultiplayerFinishedOpponentFinishedMoneyLabel: 500", won);
    }

    [Fact]
    public void OnTheFollowerItsCarIsView2OnTheLeftAndTheCountdownWaitsForTheLeadersTraffic()
    {
        // With `p0` the join makes this phone the follower. The countdown starts, but after `peer
        // traffic` it needs 1.1 more seconds to step on.
        var output = Online("Random", "peer join Rival p0", "peer ready MI", "seconds 4", "show", "peer traffic", "seconds 1.1", "show");
        var shows = PlayerRun.Shows(output);
        Assert.Contains("sent: PlayerState view=2 ", output);
        // The follower receives the traffic and never sends it.
        Assert.DoesNotContain("sent: TrafficCarList", output);
        Assert.Contains("car G6 x=-1.5 z=-700", shows[0]);
        Assert.Contains("opponent MI view=1 x=1.5 z=-700", shows[0]);
        // Without the leader's traffic, the countdown stays at 3 and no traffic car is drawn.
        Assert.Contains("CountdownLabel: 3", shows[0]);
        Assert.DoesNotContain("traffic ", shows[0]);
        Assert.Contains("CountdownLabel: 2", shows[1]);
        // Once traffic arrives the countdown moves to 2, and the last car, index 39, is on the
        // road.
        Assert.Contains("traffic Traffic39 ", shows[1]);
    }

    [Fact]
    public void VariantsCarryTheTrackAndRefuseOtherProtocols()
    {
        foreach (var track in new[] { "road1", "s", "t1" })
        {
            uint variant = GameManager.GenerateMultiplayerVariant(track);
            // Every generated variant falls in 1..1023, passes the protocol check and carries its
            // track name back out.
            Assert.InRange(variant, 1u, 1023u);
            Assert.True(GameManager.IsVariantSupportedProtocol(variant));
            Assert.Equal(track, GameManager.ExtractTrackNameFromVariant(variant));
        }

        // Adding 100 to a valid variant gives one with a different protocol, which is refused.
        Assert.False(GameManager.IsVariantSupportedProtocol(GameManager.GenerateMultiplayerVariant("road1") + 100));
    }

    [Fact]
    public void TheOpponentsHitTakesThatTrafficCarOut()
    {
        // Five frames in, Traffic0 is on the road; the opponent's Command 3 with index 0 removes
        // that car and leaves Traffic1.
        var output = Race("peer ready MI", "frames 5", "show", "peer info 3 0", "frames 2", "show");
        var shows = PlayerRun.Shows(output);
        Assert.Contains("traffic Traffic0 ", shows[0]);
        Assert.DoesNotContain("traffic Traffic0 ", shows[1]);
        Assert.Contains("traffic Traffic1 ", shows[1]);
    }
}
