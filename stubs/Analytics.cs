// Stand-in for the game's analytics service, written for this project: each event is printed.
using UnityEngine;

/// <summary>
/// Prints each event as "analytics: CATEGORY ACTION LABEL".
/// </summary>
public static class Analytics
{
    public enum EventCategory
    {
        Commercial, CommercialHosted
    }

    public enum EventAction
    {
        RewaredVideoProposedInGame, RewaredVideoStartedInGame, CommercialShown, CommercialClickedFromQuit
    }

    public static void SendEvent(EventCategory category, EventAction action, string label)
    {
        Engine.Print("analytics: " + category + " " + action + " " + label);
    }
}
