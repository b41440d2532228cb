// Stand-in for the Play Games plugin's real-time multiplayer (rooms, participants, invitations),
// written for this project from the game's calls; Peer is the other phone, driven by the player.
using System;
using System.Collections.Generic;
using UnityEngine;
using GooglePlayGames.BasicApi.Multiplayer;

namespace GooglePlayGames.BasicApi.Multiplayer
{
    /// <summary>
    /// Receives a room's results and events.
    /// </summary>
    public interface RealTimeMultiplayerListener
    {
        void OnRoomSetupProgress(float percent);
        void OnRoomConnected(bool success);
        void OnLeftRoom();
        void OnParticipantLeft(Participant participant);
        void OnPeersDisconnected(string[] participantIds);
        void OnRealTimeMessageReceived(bool isReliable, string senderId, byte[] data);
    }

    public class Participant
    {
        public Participant(string participantId, string displayName)
        {
            ParticipantId = participantId;
            DisplayName = displayName;
        }

        public string ParticipantId { get; private set; }
        public string DisplayName { get; private set; }
    }

    public class Invitation
    {
        public Invitation(string invitationId, int variant)
        {
            InvitationId = invitationId;
            Variant = variant;
        }

        public string InvitationId { get; private set; }
        public int Variant { get; private set; }
    }

    /// <summary>
    /// One room at a time: a new room stays pending until Peer connects or fails it.
    /// </summary>
    public class RealTimeClient
    {
        /// <summary>
        /// The room's listener, null when there is no room.
        /// </summary>
        internal RealTimeMultiplayerListener mListener;
        internal bool mConnected;
        internal Participant mOpponent;
        internal List<Participant> mParticipants = new List<Participant>();
        internal Participant mSelf = new Participant("p1", "Player");

        internal void Open(RealTimeMultiplayerListener listener)
        {
            mListener = listener;
            mConnected = false;
            mOpponent = null;
            mParticipants.Clear();
        }

        public void CreateQuickGame(uint minOpponents, uint maxOpponents, uint variant, RealTimeMultiplayerListener listener)
        {
            Open(listener);
        }

        public void CreateWithInvitationScreen(uint minOpponents, uint maxOpponents, uint variant, RealTimeMultiplayerListener listener)
        {
            Open(listener);
        }

        public void AcceptInvitation(string invitationId, RealTimeMultiplayerListener listener)
        {
            Open(listener);
        }

        public void AcceptFromInbox(RealTimeMultiplayerListener listener)
        {
            Open(listener);
        }

        /// <summary>
        /// Ends any room; its listener hears OnLeftRoom on the next frame.
        /// </summary>
        public void LeaveRoom()
        {
            RealTimeMultiplayerListener listener = mListener;
            Open(null);
            if (null != listener)
            {
                Engine.Post(listener.OnLeftRoom);
            }
        }

        public void SendMessageToAll(bool reliable, byte[] data)
        {
            SendMessage(reliable, null, data);
        }

        /// <summary>
        /// Raises Peer.MessageSent while the room is connected (participantId null: to all).
        /// </summary>
        public void SendMessage(bool reliable, string participantId, byte[] data)
        {
            if (mConnected)
            {
                Peer.Sent(reliable, participantId, data);
            }
        }

        public List<Participant> GetConnectedParticipants()
        {
            return new List<Participant>(mParticipants);
        }

        public Participant GetSelf()
        {
            return mSelf;
        }
    }
}

namespace GooglePlayGames
{
    /// <summary>
    /// The other phone, driven by the player's peer commands. Its calls reach the game on the next
    /// frame and return false when the room is not in the state they need.
    /// </summary>
    public static class Peer
    {
        private static int mInvitations;

        /// <summary>
        /// (reliable, participantId or null for all, data) of each message the game sends while a
        /// room is connected.
        /// </summary>
        public static event Action<bool, string, byte[]> MessageSent;

        private static RealTimeClient Room
        {
            get { return PlayGamesPlatform.Instance.RealTime; }
        }

        internal static void Sent(bool reliable, string participantId, byte[] data)
        {
            if (null != MessageSent)
            {
                MessageSent(reliable, participantId, data);
            }
        }

        /// <summary>
        /// The room's listener when it is pending (connected false) or connected with the opponent
        /// still in it (connected true); otherwise null.
        /// </summary>
        private static RealTimeMultiplayerListener Listener(bool connected)
        {
            RealTimeClient room = Room;
            bool ok = connected ? room.mConnected && null != room.mOpponent : !room.mConnected;
            return ok ? room.mListener : null;
        }

        /// <summary>
        /// The pending room connects with the opponent; participants are sorted by id.
        /// </summary>
        public static bool Join(string name, string id)
        {
            RealTimeMultiplayerListener listener = Listener(false);
            if (null == listener)
            {
                return false;
            }
            RealTimeClient room = Room;
            room.mOpponent = new Participant(id, name);
            room.mParticipants.Add(room.mSelf);
            room.mParticipants.Add(room.mOpponent);
            room.mParticipants.Sort((a, b) => string.CompareOrdinal(a.ParticipantId, b.ParticipantId));
            room.mConnected = true;
            Engine.Post(() =>
            {
                listener.OnRoomSetupProgress(100f);
                listener.OnRoomConnected(true);
            });
            return true;
        }

        public static bool Fail()
        {
            RealTimeMultiplayerListener listener = Listener(false);
            if (null == listener)
            {
                return false;
            }
            Room.Open(null);
            Engine.Post(() => listener.OnRoomConnected(false));
            return true;
        }

        /// <summary>
        /// The opponent's message reaches the listener as reliable.
        /// </summary>
        public static bool Send(byte[] data)
        {
            RealTimeMultiplayerListener listener = Listener(true);
            if (null == listener)
            {
                return false;
            }
            string id = Room.mOpponent.ParticipantId;
            Engine.Post(() => listener.OnRealTimeMessageReceived(true, id, data));
            return true;
        }

        /// <summary>
        /// The opponent leaves the connected room.
        /// </summary>
        public static bool Leave()
        {
            RealTimeMultiplayerListener listener = Listener(true);
            if (null == listener)
            {
                return false;
            }
            Participant opponent = Room.mOpponent;
            Room.mOpponent = null;
            Room.mParticipants.Remove(opponent);
            Engine.Post(() =>
            {
                listener.OnPeersDisconnected(new string[] { opponent.ParticipantId });
                listener.OnParticipantLeft(opponent);
            });
            return true;
        }

        /// <summary>
        /// A friend's invitation reaches the configured invitation delegate.
        /// </summary>
        public static bool Invite(bool autoAccept, uint variant)
        {
            BasicApi.InvitationReceivedDelegate received = PlayGamesPlatform.Instance.Config.InvitationDelegate;
            if (null == received)
            {
                return false;
            }
            Invitation invitation = new Invitation("invitation" + (++mInvitations), (int)variant);
            Engine.Post(() => received(invitation, autoAccept));
            return true;
        }
    }
}
