/*
 * Plays the opponent's side of an online race from one command line. Run takes the first word as
 * the command and splits the rest into arguments. Each command either calls Peer directly or
 * serializes a game message through Send. A false result from Peer is turned into an exception,
 * and one frame then runs so the game handles what arrived.
 */
using System;
using GooglePlayGames;
using RtmMessages;
using UnityEngine;

/// <summary>
/// The `peer` commands: the other phone of an online race. Each opponent message is made with the
/// game's own message structs and RtmDataManipulator, as the opponent's game would send it.
/// </summary>
public static class PeerCommands
{
    public static void Run(string line)
    {
        var words = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
        var rest = words.Length > 1 ? words[1] : string.Empty;
        var args = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        bool done;

        switch (words[0])
        {
            case "join":
                // The participant name defaults to p2 when only one argument is given.
                done = Peer.Join(args[0], args.Length > 1 ? args[1] : "p2");
                break;
            case "fail":
                done = Peer.Fail();
                break;
            case "leave":
                done = Peer.Leave();
                break;
            case "invite":
                // A second argument sets the variant explicitly; without one, a variant is
                // generated as the game does for road1.
                var variant = args.Length > 1 ? uint.Parse(args[1]) : GameManager.GenerateMultiplayerVariant("road1");
                done = Peer.Invite(args[0] == "auto", variant);
                break;
            case "ready":
                done = Send(new Setup { IsReady = 1, Car = args[0] });
                break;
            case "plate":
                // The whole rest of the line is used, so a plate text may contain spaces.
                done = Send(new LicensePlate { Text = rest });
                break;
            case "color":
                done = Send(new StringMessage { Data1 = (short)StringMessage.EnCommand.Color, Text = args[0] });
                break;
            case "info":
                done = Send(new Info { Command = int.Parse(args[0]), Data = int.Parse(args[1]) });
                break;
            case "finish":
                // The finish time travels as the raw bits of the float in the int Data field.
                var time = BitConverter.SingleToInt32Bits(float.Parse(args[0]));
                // && stops after a failed Finished send, so no Score message follows it.
                done = Send(new Info { Command = (int)Info.EnCommand.Finished, Data = time })
                    && Send(new Info { Command = (int)Info.EnCommand.Score, Data = int.Parse(args[1]) });
                break;
            case "state":
                var state = new PlayerState { PositionZ = float.Parse(args[0]), PositionX = float.Parse(args[1]) };
                // A state message goes to AllViews, not NoViews as Send uses, so it reaches the
                // car views.
                done = Peer.Send(RtmDataManipulator.SerializeMessage(state, (byte)RtmView.EnViewId.AllViews));
                break;
            case "traffic":
                done = Send(GameManager.Instance.CreateTrafficList());
                break;
            default:
                throw new InvalidOperationException("unknown peer command");
        }

        if (!done)
        {
            throw new InvalidOperationException("no room for that");
        }

        // The frame runs only after every send succeeded; a missing or unparsable argument throws
        // before this point.
        Engine.Frame();
    }

    private static bool Send(Message message)
    {
        return Peer.Send(RtmDataManipulator.SerializeMessage(message, (byte)RtmView.EnViewId.NoViews));
    }
}
