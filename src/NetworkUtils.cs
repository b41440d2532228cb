/*
 * Holds the state of a 1v1 real-time match in static members. Initialize creates one RtmGooglePlay
 * connection and subscribes to its room-connected and message events. On a successful connection,
 * per-match values are reset, the leader and opponent are chosen and the license plate is sent.
 * The public methods wrap values in RtmMessages and send them reliably to all. Incoming messages
 * are routed by MessageId into the Opponent properties that other code reads. Initialize must run
 * first, because the methods that skip the null check on Rtm dereference it directly.
 */
using UnityEngine;

public static class NetworkUtils
{
    private static RtmInterface mRtm;

    public static void Initialize()
    {
        // Later calls return here, so the event handlers are subscribed only once.
        if (null != mRtm)
        {
            return;
        }
        else
        {
            mRtm = new RtmGooglePlay();
            if (null != mRtm)
            {
                mRtm.Initialize();

                mRtm.NoViewMessageReceivedEvent += mRtm_NoViewMessageReceivedEvent;
                mRtm.RoomConnectedEvent += mRtm_RoomConnectedEvent;
            }
        }
    }

    private static void mRtm_RoomConnectedEvent(bool success)
    {
        // A failed connection leaves all match state as it was.
        if (success)
        {
            ResetMatchStartValues();
            User = Rtm.ParticipantSelf;

            // With two or more participants, the one at index 0 is the leader, and the opponent is
            // the first non-local one among the first two. With fewer, IamLeader and Opponent keep
            // their earlier values, since ResetMatchStartValues does not clear them.
            if (Rtm.Participants.Count >= 2)
            {
                IamLeader = Rtm.Participants[0].IsLocal;

                // Get the first opponent that is not local?
                if (!Rtm.Participants[0].IsLocal)
                {
                    Opponent = Rtm.Participants[0];
                }
                else if (!Rtm.Participants[1].IsLocal)
                {
                    Opponent = Rtm.Participants[1];
                }
            }

            // This is sent on every successful connection, and the other side stores it through
            // HandleLicensePlate.
            var lPlate = new RtmMessages.LicensePlate();
            lPlate.Text = Registry.LicensePlate;
            Rtm.SendToAll(true, lPlate);
        }
    }

    public static RtmInterface Rtm
    {
        get
        {
            return mRtm;
        }
    }

    public static RtmParticipant User { get; private set; }

    public static RtmParticipant Opponent { get; private set; }

    public static string OpponentCar { get; private set; }

    public static string OpponentLicensePlate { get; private set; }

    // Optional, opponent may not have color data 
    public static string OpponentColor { get; private set; }

    public static bool UserWantsRaceAgain { get; private set; }

    public static bool OpponentWantsRaceAgain { get; private set; }

    public static bool OpponentIsReady { get; private set; }

    public static float OpponentFinishedAtTime { get; private set; }

    public static int OpponentScore { get; private set; }

    public static bool IamLeader { get; private set; }

    /// <summary>
    /// This stays null until a traffic list message arrives and is cleared again at each match
    /// start.
    /// </summary>
    public static RtmMessages.TrafficCarList? ReceivedTrafficList { get; private set; }

    public enum EnMultiplayerType
    {
        Random,

        Friend
    }

    public static EnMultiplayerType MultiplayerType { get; set; }

    public static uint LastReceivedInvitationVariant { get; set; }

    public static void RaceAgain()
    {
        if (null != Rtm)
        {
            UserWantsRaceAgain = true;

            var info = new RtmMessages.Info();
            // The receiver's HandleInfo reads Data 1 as true.
            info.Command = (int)RtmMessages.Info.EnCommand.RaceAgain;
            info.Data = 1;
            Rtm.SendToAll(true, info);
        }
    }

    public static void Finish()
    {
        if (null != Rtm)
        {
            // Send race time
            var raceTime = GameManager.Instance.RaceTime;
            // Info.Data holds an int, so the race time's bytes are reinterpreted rather than
            // converted. HandleInfo turns them back with BitConverter.ToSingle.
            var bytes = System.BitConverter.GetBytes(raceTime);
            var intVal = System.BitConverter.ToInt32(bytes, 0);

            // Race was finished -> means user have arrived to finish
            var info = new RtmMessages.Info();
            info.Command = (int)RtmMessages.Info.EnCommand.Finished;
            info.Data = intVal;
            // The finish time goes out first, and the score follows as a second Info message.
            Rtm.SendToAll(true, info);

            // Send score
            SendScore(GameManager.Instance.Score);
        }
    }

    public static void Ready()
    {
        if (null != Rtm)
        {
            var me = new RtmMessages.Setup();
            me.Car = Registry.CurrentCar;
            // The receiving HandleReady treats only 1 as ready.
            me.IsReady = 1;
            Rtm.SendToAll(true, me);
        }
    }

    /// <summary>
    /// Unlike the methods above, this method and the send methods below do not check Rtm, so they
    /// need Initialize to have run.
    /// </summary>
    public static void SendTrafficCars(RtmMessages.TrafficCarList trafficCars)
    {
        Rtm.SendToAll(true, trafficCars);
    }

    public static void SendHitAICar(int index)
    {
        var hit = new RtmMessages.Info();
        hit.Command = (int)RtmMessages.Info.EnCommand.HitAICar;
        hit.Data = index;
        Rtm.SendToAll(true, hit);
    }

    public static void SendScore(int score)
    {
        var info = new RtmMessages.Info();
        info.Command = (int)RtmMessages.Info.EnCommand.Score;
        info.Data = score;
        Rtm.SendToAll(true, info);
    }

    public static void SendColor()
    {
        var carColor = new RtmMessages.StringMessage();
        // Data1 selects what Text means, and Color is the only value the receiver acts on.
        carColor.Data1 = (short)RtmMessages.StringMessage.EnCommand.Color;
        carColor.Text = Registry.GetCarColor(Registry.CurrentCar);
        Rtm.SendToAll(true, carColor);
    }

    /// <summary>
    /// Only per-race values are cleared here. User, Opponent, IamLeader, OpponentCar and
    /// OpponentLicensePlate are overwritten by later events instead.
    /// </summary>
    public static void ResetMatchStartValues()
    {
        OpponentIsReady = false;
        UserWantsRaceAgain = false;
        OpponentWantsRaceAgain = false;
        OpponentFinishedAtTime = 0;
        OpponentScore = 0;
        ReceivedTrafficList = null;
        OpponentColor = string.Empty;
    }

    public static void QuickMatch1v1(uint variant)
    {
        if (null != Rtm)
        {
            // The match type is recorded before the request is made, and variant is passed through
            // unchanged.
            MultiplayerType = EnMultiplayerType.Random;

            Rtm.QuickMatch1v1(variant);
        }
    }

    public static void InviteFriend1v1(uint variant)
    {
        if (null != Rtm)
        {
            MultiplayerType = EnMultiplayerType.Friend;

            Rtm.InviteFriends1v1(variant);
        }
    }

    #region Event processors

    private static void mRtm_NoViewMessageReceivedEvent(bool isReliable, string senderId, RtmMessages.Message message)
    {
        // Null messages and unknown MessageId values are ignored.
        if (null == message)
        {
            return;
        }

        switch (message.MessageId)
        {
            case RtmMessages.Setup.MESSAGEID: // Ready
                HandleReady(senderId, (RtmMessages.Setup)message);
                break;
            case RtmMessages.Info.MESSAGEID: // Info
                HandleInfo(senderId, (RtmMessages.Info)message);
                break;
            case RtmMessages.LicensePlate.MESSAGEID: // LicensePlate
                HandleLicensePlate(senderId, (RtmMessages.LicensePlate)message);
                break;
            // Traffic lists are stored without looking up the sender.
            case RtmMessages.TrafficCarList.MESSAGEID:
                ReceivedTrafficList = (RtmMessages.TrafficCarList)message;
                break;
            case RtmMessages.StringMessage.MESSAGEID:
                HandleStringMessage(senderId, (RtmMessages.StringMessage)message);
                break;
            default:
                break;
        }
    }

    private static void HandleReady(string senderId, RtmMessages.Setup message)
    {
        // Messages from senders not found in the room are dropped.
        var participant = Rtm.GetParticipant(senderId);
        if (null == participant)
        {
            return;
        }

        // Any value other than 1 marks the opponent as not ready.
        OpponentIsReady = (1 == message.IsReady);
        OpponentCar = message.Car;
    }

    private static void HandleInfo(string senderId, RtmMessages.Info message)
    {
        var participant = Rtm.GetParticipant(senderId);
        if (null == participant)
        {
            return;
        }

        if (message.Command == (int)RtmMessages.Info.EnCommand.RaceAgain) // RaceAgain
        {
            OpponentWantsRaceAgain = (1 == message.Data);
        }
        else if (message.Command == (int)RtmMessages.Info.EnCommand.Finished) // Race time
        {
            // This reverses the byte reinterpretation done in Finish.
            var raceTime = message.Data;
            var val = System.BitConverter.GetBytes(raceTime);
            OpponentFinishedAtTime = System.BitConverter.ToSingle(val, 0);
        }
        else if (message.Command == (int)RtmMessages.Info.EnCommand.HitAICar) // HitAICar
        {
            // Unity's bool conversion is false for a missing or destroyed GameManager, so remote
            // hits are then skipped.
            if (GameManager.Instance)
            {
                GameManager.Instance.HitAICarRemote(message.Data);
            }
        }
        else if (message.Command == (int)RtmMessages.Info.EnCommand.Score) // Score
        {
            OpponentScore = message.Data;
        }
    }

    private static void HandleLicensePlate(string senderId, RtmMessages.LicensePlate message)
    {
        // There is no participant lookup here, unlike in HandleReady and HandleInfo.
        OpponentLicensePlate = message.Text;
    }

    // TRICKY : this cannot be used for anything else in a 1v1 app
    private static void HandleStringMessage(string senderId, RtmMessages.StringMessage message)
    {
        // Only the Color command is handled, and other Data1 values are ignored.
        if ((short)RtmMessages.StringMessage.EnCommand.Color == message.Data1) // Color
        {
            OpponentColor = message.Text;
        }
    }

    #endregion
}
