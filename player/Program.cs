/*
 * Runs the game headless, reading commands one per line from standard input. Main registers the
 * scene builders, subscribes to the messages the game sends, loads the consent scene and runs one
 * frame before reading input. Each line goes to Run, which advances frames, posts presses, holds
 * keys, sets tilt or hands off to Show and PeerCommands. A command that throws prints an error
 * line, and the loop goes on to the next line.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine;

/// <summary>
/// The start: does what the Unity player does. It registers the scenes, loads the first one and
/// runs frames from the commands typed on standard input, one a line.
/// </summary>
public static class Program
{
    public static void Main()
    {
        // With the invariant culture, float.Parse reads a dot as the decimal point and printed
        // numbers use it too, whatever the machine's settings.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

        Engine.RegisterScene("consent", StartScenes.BuildConsent);
        Engine.RegisterScene("intro", StartScenes.BuildIntro);
        Engine.RegisterScene("garage", GarageScene.Build);
        Engine.RegisterScene("road1", Road1Scene.Build);
        // Subscribing before the first scene loads means every message sent is printed, including
        // any sent during the first frame.
        GooglePlayGames.Peer.MessageSent += PrintSent;

        // As on a phone, the first frame has run before the player can look or touch.
        Engine.LoadFirstScene("consent");
        Engine.Frame();

        string line;
        // The loop stops at end of input or once the game asks to quit.
        while (!Engine.QuitRequested && null != (line = Console.ReadLine()))
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }

            if (line == "quit")
            {
                Engine.Print("quit");
                break;
            }

            try
            {
                Run(line);
            }
            catch (Exception e)
            {
                Engine.Print("error: " + line + ": " + e.Message);
            }
        }

        Console.Out.Flush();
    }

    private static void Run(string line)
    {
        var space = line.IndexOf(' ');
        var command = space < 0 ? line : line.Substring(0, space);
        var argument = space < 0 ? string.Empty : line.Substring(space + 1).Trim();

        switch (command)
        {
            case "frames":
                Frames(int.Parse(argument));
                break;
            case "seconds":
                // Seconds become fixed steps, rounded: if fixedDeltaTime is 0.02, seconds 1.5 runs
                // 75 frames.
                Frames((int)Math.Round(float.Parse(argument) / Time.fixedDeltaTime));
                break;
            // A press goes down, one frame runs, it comes up, and another frame runs. hold and
            // release send only one half and run no frame.
            case "press":
                var target = FindActive(argument);
                Press(target, true);
                Frames(1);
                Press(target, false);
                Frames(1);
                break;
            case "hold":
                Press(FindActive(argument), true);
                break;
            case "release":
                Press(FindActive(argument), false);
                break;
            case "key":
                var key = ParseKey(argument);
                Input.SetKeyHeld(key, true);
                Frames(1);
                Input.SetKeyHeld(key, false);
                Frames(1);
                break;
            case "keydown":
                Input.SetKeyHeld(ParseKey(argument), true);
                break;
            case "keyup":
                Input.SetKeyHeld(ParseKey(argument), false);
                break;
            case "tilt":
                // acceleration is a struct, so it is copied, changed and assigned back; only X is
                // set.
                var acceleration = Input.acceleration;
                acceleration.x = float.Parse(argument);
                Input.acceleration = acceleration;
                break;
            case "type":
                if (!TouchScreenKeyboard.FinishOpen(argument))
                {
                    throw new InvalidOperationException("no keyboard is open");
                }
                Frames(1);
                break;
            case "background":
                Engine.ApplicationPause(true);
                break;
            case "foreground":
                Engine.ApplicationPause(false);
                break;
            case "show":
                Show.Print();
                break;
            case "peer":
                PeerCommands.Run(argument);
                break;
            default:
                throw new InvalidOperationException("unknown command");
        }
    }

    private static void Frames(int count)
    {
        for (int i = 0; i < count && !Engine.QuitRequested; i++)
        {
            Engine.Frame();
        }
    }

    /// <summary>
    /// NGUI sends OnPress during the next frame, after that frame's Start calls.
    /// </summary>
    private static void Press(GameObject target, bool pressed)
    {
        // The lambda captures target and pressed, so the message goes to the object found now,
        // even though it is delivered during the next frame.
        Engine.Post(() => target.SendMessage("OnPress", pressed));
    }

    private static KeyCode ParseKey(string name)
    {
        // The key name is matched ignoring case, so space and Space both work.
        return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
    }

    /// <summary>
    /// The active object of that name; NAME#N picks the Nth of that name.
    /// </summary>
    private static GameObject FindActive(string name)
    {
        var index = 1;
        var hash = name.LastIndexOf('#');
        // hash > 0 means a name that starts with # is not split. For example, Button#2 looks for
        // the second active Button.
        if (hash > 0)
        {
            index = int.Parse(name.Substring(hash + 1));
            name = name.Substring(0, hash);
        }

        foreach (var go in Engine.SceneObjects)
        {
            // Because of short-circuiting, the count only goes down for a live, active object with
            // the right name. With index 2, the first match leaves 1 and the second reaches 0 and
            // is returned.
            if (go && go.name == name && go.activeInHierarchy && 0 == --index)
            {
                return go;
            }
        }

        throw new InvalidOperationException("no active object " + name);
    }

    /// <summary>
    /// Prints each message the game sends, decoded with the game's own RtmDataManipulator.
    /// </summary>
    private static void PrintSent(bool reliable, string participantId, byte[] data)
    {
        byte viewId = 0;
        // DeserializeMessage also reports the view the message was addressed to.
        var message = RtmDataManipulator.DeserializeMessage(data, ref viewId);
        if (null == message)
        {
            Engine.Print("sent: unknown " + data.Length + " bytes");
            return;
        }

        var text = new StringBuilder("sent: " + message.GetType().Name);
        if (viewId != (byte)RtmView.EnViewId.NoViews)
        {
            text.Append(" view=" + viewId);
        }

        foreach (var field in message.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            var value = field.GetValue(message);
            // Arrays are shown by their length, not their contents.
            var array = value as Array;
            text.Append(" " + field.Name + "=" + (null != array ? array.Length.ToString() : Convert.ToString(value)));
        }

        Engine.Print(text.ToString());
    }
}
