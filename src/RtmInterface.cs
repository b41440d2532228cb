/*
 * Defines the platform-neutral side of real-time multiplayer: handler delegates, the participant
 * record, the abstract RtmInterface that a backend such as RtmGooglePlay fills in, and the
 * fixed-layout message structs sent between clients. RtmInterface owns four tables: participants
 * by id and in order, views by byte id, and views by NetEntity. Initialize creates these tables
 * and Reset clears them. Backends call the protected Add, Remove, AssignLeader and Dispatch
 * helpers from their callbacks, while views register themselves through the public Update methods.
 * Incoming messages reach either the no-view event or one or all registered views through
 * DistributeMessageToViews.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;

public delegate void FloatParameterHandler(float progress);
public delegate void BoolParameterHandler(bool isSuccess);
public delegate void StringListParameterHandler(string[] participantIds);
public delegate void ParticipantParameterHandler(RtmParticipant participant);
public delegate void BoolStringMessageParameterHandler(bool isReliable, string senderId, RtmMessages.Message message);
public delegate void NoParameterHandler();
public delegate void MessageIncomeHandler(bool isReliable, string senderId, RtmMessages.Message message);

/// <summary>
/// Participant record keyed by its platform id, which is fixed at construction; IsLocal starts
/// false and is set by the backend, and Entity is left unset here.
/// </summary>
public class RtmParticipant
{
    public RtmParticipant(string id)
    {
        IsLocal = false;
        Id = id;
    }

    public string Id { get; private set; }
    public string Name { get; set; }
    public bool IsLocal { get; set; }
    public NetEntity Entity { get; set; }
}

public abstract class RtmInterface
{
    public event FloatParameterHandler RoomSetupProgressEvent;
    public event BoolParameterHandler RoomConnectedEvent;
    public event NoParameterHandler LeftRoomEvent;
    public event StringListParameterHandler PeersConnectedEvent;
    public event StringListParameterHandler PeersDisconnectedEvent;
    public event ParticipantParameterHandler ParticipantDisconnectedEvent;
    public event BoolStringMessageParameterHandler NoViewMessageReceivedEvent;
    public event NoParameterHandler SavedGamesLoadedEvent;
    public event NoParameterHandler SavedGamesWrittenEvent;
    public event NoParameterHandler SavedGamesCanceled;

    /// <summary>
    /// Must run before any other member touches the tables, since they start null. The tables are
    /// created before OnInitialize so a backend's setup can already rely on them.
    /// </summary>
    public void Initialize()
    {
        mParticipants = new Dictionary<string, RtmParticipant>();
        mParticipantList = new List<RtmParticipant>();
        mEntityViews = new Dictionary<NetEntity, RtmView>();
        mViews = new Dictionary<byte, RtmView>();

        OnInitialize();
    }

    /// <summary>
    /// Hook for backend setup, called once per Initialize after the tables exist; empty by default.
    /// </summary>
    protected virtual void OnInitialize()
    {
    }

    public abstract void Connect();
    public abstract void ConnectSilent();
    public abstract void SignOut();
    public abstract void Disconnect();
    public abstract string PlayerName { get; }
    public abstract bool IsAuthenticated();
    public abstract void LeaveRoom();
    public abstract void QuickMatch1v1(uint variant);
    public abstract void InviteFriends1v1(uint variant);
    /// <summary>
    /// The default target NoViews sends a message that the receiver raises on
    /// NoViewMessageReceivedEvent instead of handing it to a view.
    /// </summary>
    public abstract void SendToAll(bool reliable, RtmMessages.Message message, byte targetViewId = (byte)RtmView.EnViewId.NoViews);
    public abstract void SendToParticipant(bool reliable, string participantId, RtmMessages.Message message, byte targetViewId);
    public abstract void SaveToCloud();
    public abstract void IncrementAchievementBySteps(string achievementID, int steps);
    public abstract void SetAchievementByPercent(string achievementID, float percentage);
    public abstract void UnlockAchievement(string achievementID, System.Action<bool> callback);
    public abstract void ReportScore(string leaderboard, long score);
    public abstract void OpenLeaderboardUI();
    public abstract void OpenAchievementsUI();
    public abstract void OpenSavedGamesUI();

    protected RtmInterface()
    {
    }

    /// <summary>
    /// Each Dispatch helper raises its event only when it has subscribers, since invoking an event
    /// field with none would throw NullReferenceException.
    /// </summary>
    protected void DispatchRoomSetupProgress(float percent)
    {
        if (RoomSetupProgressEvent != null)
        {
            RoomSetupProgressEvent(percent);
        }
    }

    protected void DispatchRoomConnected(bool success)
    {
        if (RoomConnectedEvent != null)
        {
            RoomConnectedEvent(success);
        }
    }

    protected void DispatchLeftRoom()
    {
        if (LeftRoomEvent != null)
        {
            LeftRoomEvent();
        }
    }

    protected void DispatchPeersConnected(string[] participantIds)
    {
        if (PeersConnectedEvent != null)
        {
            PeersConnectedEvent(participantIds);
        }
    }

    protected void DispatchPeersDisconnected(string[] participantIds)
    {
        if (PeersDisconnectedEvent != null)
        {
            PeersDisconnectedEvent(participantIds);
        }
    }

    protected void DispatchParticipantDisconnected(RtmParticipant participant)
    {
        if (ParticipantDisconnectedEvent != null)
        {
            ParticipantDisconnectedEvent(participant);
        }
    }

    protected void DispatchNoViewMessageReceived(bool isReliable, string senderId, RtmMessages.Message message)
    {
        if (NoViewMessageReceivedEvent != null)
        {
            NoViewMessageReceivedEvent(isReliable, senderId, message);
        }
    }

    protected void DispatchSavedGamesLoaded()
    {
        if (SavedGamesLoadedEvent != null)
        {
            SavedGamesLoadedEvent();
        }
    }

    protected void DispatchSavedGamesWritten()
    {
        if (SavedGamesWrittenEvent != null)
        {
            SavedGamesWrittenEvent();
        }
    }

    protected void DispatchSavedGamesCanceled()
    {
        if (SavedGamesCanceled != null)
        {
            SavedGamesCanceled();
        }
    }

    /// <summary>
    /// Clears every table and the self reference. ParticipantLeader is not touched here;
    /// AssignLeader recomputes it.
    /// </summary>
    protected void Reset()
    {
        mParticipants.Clear();
        mParticipantList.Clear();
        mEntityViews.Clear();
        mViews.Clear();
        this.ParticipantSelf = null;
    }

    protected void AddParticipant(RtmParticipant participant)
    {
        // Dictionary.Add throws ArgumentException for an id already present, so each id can be
        // added once until it is removed or the tables are reset; the list keeps insertion order
        // for Participants.
        mParticipants.Add(participant.Id, participant);
        mParticipantList.Add(participant);
    }

    protected void RemoveParticipant(string id)
    {
        RtmParticipant rtmPlayer = GetParticipant(id);
        if (null == rtmPlayer)
        {
            return;
        }

        // Removes the participant from both participant tables, then drops at most one view it
        // owns from both view tables.
        mParticipantList.Remove(rtmPlayer);
        mParticipants.Remove(id);

        foreach (KeyValuePair<NetEntity, RtmView> entityView in mEntityViews)
        {
            if (entityView.Value.OwnerParticipant == rtmPlayer)
            {
                mViews.Remove(entityView.Value.ViewId);
                mEntityViews.Remove(entityView.Key);
                // The break ends the enumeration right after mEntityViews is changed; continuing
                // would make the dictionary's enumerator throw InvalidOperationException.
                break;
            }
        }
    }

    /// <summary>
    /// Sorted by ordinal comparison, so that every client derives the same order from the same set
    /// of ids whatever its culture.
    /// </summary>
    public List<string> GetSortedParticipantIdList()
    {
        List<string> ids = new List<string>();

        foreach (RtmParticipant player in this.Participants)
        {
            ids.Add(player.Id);
        }

        ids.Sort(string.CompareOrdinal);

        return ids;
    }

    protected void AssignLeader()
    {
        // Cleared first so an empty room leaves no leader.
        this.ParticipantLeader = null;

        List<string> ids = GetSortedParticipantIdList();

        if (ids.Count > 0)
        {
            // Every client holds the same id set, so taking the first ordinal id gives all of them
            // the same leader without exchanging messages. For example, with ids p_2 and p_10,
            // ordinal comparison puts '1' before '2', so p_10 leads even though 2 is smaller than
            // 10.
            string firstParticipantId = ids[0];
            this.ParticipantLeader = mParticipants[firstParticipantId];
        }
    }

    protected void DistributeMessageToViews(byte targetViewId, bool isReliable, string senderId, RtmMessages.Message message)
    {
        // AllViews (0) fans out to every registered view in dictionary order. Any other id goes to
        // at most one view, and a message for an id nobody registered is dropped silently.
        if (targetViewId == (byte)RtmView.EnViewId.AllViews)
        {
            foreach (KeyValuePair<byte, RtmView> entry in mViews)
            {
                entry.Value.OnMessageToView(isReliable, senderId, message);
            }
        }
        else
        {
            RtmView view = FindView(targetViewId);
            if (null != view)
            {
                view.OnMessageToView(isReliable, senderId, message);
            }
        }
    }

    /// <summary>
    /// Add-or-replace: registering a second view for the same entity replaces the first without
    /// error.
    /// </summary>
    public void UpdateEntityViewDictionary(NetEntity entity, RtmView view)
    {
        if (mEntityViews.ContainsKey(entity))
        {
            mEntityViews[entity] = view;
        }
        else
        {
            mEntityViews.Add(entity, view);
        }
    }

    /// <summary>
    /// Called from RtmView's ViewId setter. Two views with the same id cannot both be registered;
    /// the later one wins.
    /// </summary>
    public void UpdateViewDictionary(RtmView view)
    {
        if (mViews.ContainsKey(view.ViewId))
        {
            mViews[view.ViewId] = view;
        }
        else
        {
            mViews.Add(view.ViewId, view);
        }
    }

    /// <summary>
    /// Both FindView overloads return null rather than throw when nothing is registered under the
    /// key.
    /// </summary>
    public RtmView FindView(NetEntity entity)
    {
        if (mEntityViews.ContainsKey(entity))
        {
            return mEntityViews[entity];
        }

        return null;
    }

    public RtmView FindView(byte viewId)
    {
        if (mViews.ContainsKey(viewId))
        {
            return mViews[viewId];
        }

        return null;
    }

    /// <summary>
    /// Behaves the same as GetParticipant: null when the id is not in the table.
    /// </summary>
    public RtmParticipant FindParticipant(string participantId)
    {
        if (mParticipants.ContainsKey(participantId))
        {
            return mParticipants[participantId];
        }

        return null;
    }

    /// <summary>
    /// Set by the backend when the room connects and cleared by Reset.
    /// </summary>
    public RtmParticipant ParticipantSelf { get; protected set; }
    /// <summary>
    /// Chosen by AssignLeader as the participant with the first id in ordinal order.
    /// </summary>
    public RtmParticipant ParticipantLeader { get; protected set; }
    /// <summary>
    /// A read-only wrapper over the live list, so it shows later additions and removals;
    /// enumerating it while participants are added or removed would throw.
    /// </summary>
    public ReadOnlyCollection<RtmParticipant> Participants { get { return mParticipantList.AsReadOnly(); } }
    public RtmParticipant GetParticipant(string id)
    {
        if (mParticipants.ContainsKey(id))
        {
            return mParticipants[id];
        }

        return null;
    }

    /// <summary>
    /// mParticipants and mParticipantList hold the same participants. Every add and remove updates
    /// both, so the dictionary gives lookup by id and the list keeps order.
    /// </summary>
    private Dictionary<string, RtmParticipant> mParticipants;
    /// <summary>
    /// mEntityViews and mViews index views by entity and by byte id; RemoveParticipant drops a view
    /// from both.
    /// </summary>
    private Dictionary<NetEntity, RtmView> mEntityViews;
    private List<RtmParticipant> mParticipantList;
    private Dictionary<byte, RtmView> mViews;
}

namespace RtmMessages
{

    /// <summary>
    /// Each message struct implements Message and exposes a distinct MESSAGEID from 1 to 6, which
    /// receivers switch on after deserialization.
    /// </summary>
    public struct Setup : Message
    {
        public const byte MESSAGEID = 1;

        public byte IsReady;
        public byte Reserved1;
        public byte Reserved2;
        public byte Reserved3;
        /// <summary>
        /// ByValTStr fixes this string at 12 characters in the marshalled layout.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 12)] public string Car;

        public byte MessageId { get { return MESSAGEID; } }
    }

    public struct Info : Message
    {
        public const byte MESSAGEID = 2;

        public enum EnCommand : int
        {
            RaceAgain = 1,
            Finished = 2,
            HitAICar = 3,
            Score = 4,
        };

        /// <summary>
        /// Holds one of the EnCommand values as a plain int, with Data as its accompanying value.
        /// </summary>
        public int Command;
        public int Data;

        public byte MessageId { get { return MESSAGEID; } }
    }

    /// <summary>
    /// Snapshot written by RtmPlayerSync. Time is the sender's race time, the rotation fields are
    /// Euler angles in degrees, SteerAngle is already scaled, and States holds
    /// RtmPlayerSync.EnStates bits.
    /// </summary>
    public struct PlayerState : Message
    {
        public const byte MESSAGEID = 3;

        public float Time;
        public float PositionX;
        public float PositionY;
        public float PositionZ;
        public float RotationX;
        public float RotationY;
        public float RotationZ;
        public float SteerAngle;
        public int States;

        public byte MessageId { get { return MESSAGEID; } }
    }

    public struct LicensePlate : Message
    {
        public const byte MESSAGEID = 4;

        /// <summary>
        /// Fixed at 16 characters when marshalled.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 16)]
        public string Text;

        public byte MessageId { get { return MESSAGEID; } }
    }

    public struct TrafficCarList : Message
    {
        public const byte MESSAGEID = 5;
        public const byte CarCount = 40;

        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = CarCount)]
        public TrafficCar[] Cars;

        /// <summary>
        /// Build this message with Create rather than new TrafficCarList(): the default struct
        /// leaves Cars null, while the marshalling attribute declares exactly CarCount (40)
        /// entries.
        /// </summary>
        public static TrafficCarList Create()
        {
            TrafficCarList list = new TrafficCarList();
            list.Cars = new TrafficCar[CarCount];
            return list;
        }

        public byte MessageId { get { return MESSAGEID; } }

    }

    public struct StringMessage : Message
    {
        public const byte MESSAGEID = 6;

        public enum EnCommand : int
        {
            Color = 1,
        };

        /// <summary>
        /// Data1 and Data2 are 16-bit values; Text is fixed at 12 characters when marshalled, like
        /// Setup.Car.
        /// </summary>
        public short Data1;
        public short Data2;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 12)] public string Text;

        public byte MessageId { get { return MESSAGEID; } }
    }
}
