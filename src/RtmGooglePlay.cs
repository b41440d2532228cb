/*
 * Adapts Google Play Games Services to the RtmInterface contract. It configures and activates the
 * platform, signs players in and creates two-player real-time rooms. Room and message callbacks
 * are fed back into the base class's participant and view tables and its events. Outgoing messages
 * are serialized with RtmDataManipulator together with a target view id, and incoming bytes are
 * decoded the same way and routed either to the no-view event or to registered views. Cloud saves
 * use a single fixed saved-game file: writing and reading each open it first, then chain through
 * status callbacks that end in a loaded, written or canceled event.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi.Multiplayer;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using GooglePlayGames;

public class RtmGooglePlay : RtmInterface, RealTimeMultiplayerListener
{
    /// <summary>
    /// Set only when an invitation arrives without auto-accept, just before the inbox flow is
    /// opened.
    /// </summary>
    private Invitation mIncomingInvitation = null;
    /// <summary>
    /// Name of the one saved-game slot that both SaveToCloud and OpenSavedGamesUI open, so a load
    /// reads the file the last save wrote.
    /// </summary>
    private const string SavedGameFileName = "racingonline1";

    public RtmGooglePlay()
    {
    }

    /// <summary>
    /// Called by RtmInterface.Initialize after the base tables are created. Activate makes this
    /// platform Social.Active, which the saved-game, achievement and leaderboard methods below cast
    /// or call through, so those methods need Initialize to have run first.
    /// </summary>
    protected override void OnInitialize()
    {
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
            .EnableSavedGames()
			.WithInvitationDelegate(OnInvitationReceived)
			.Build();

        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.Activate();
    }

    private void OnInvitationReceived(Invitation invitation, bool shouldAutoAccept)
    {
        // The variant is recorded in NetworkUtils before any filtering. An invitation whose
        // variant protocol is unsupported, or whose track is not road1, then returns without being
        // accepted.
        NetworkUtils.LastReceivedInvitationVariant = (uint)invitation.Variant;
        if (GameManager.IsVariantSupportedProtocol(NetworkUtils.LastReceivedInvitationVariant) == false)
        {
            return;
        }

        string trackName = GameManager.ExtractTrackNameFromVariant(NetworkUtils.LastReceivedInvitationVariant);
        if (String.Compare("road1", trackName) != 0)
        {
            return;
        }

        // Only reached for a supported road1 invitation; marks the coming match as a friend game
        // before either accept path starts.
        NetworkUtils.MultiplayerType = NetworkUtils.EnMultiplayerType.Friend;

        if (shouldAutoAccept)
        {
            // Auto-accepted invitations join the room at once with this object as room listener,
            // then switch to the garage scene unless it is already loaded (the name is compared
            // ignoring case).
            PlayGamesPlatform.Instance.RealTime.AcceptInvitation(invitation.InvitationId, this);
            if (false == Application.loadedLevelName.Equals("garage", StringComparison.OrdinalIgnoreCase))
            {
                Application.LoadLevel("garage");
            }
        }
        else
        {
            // Otherwise the invitation is kept and the platform's invitation inbox is opened for
            // the player; any room that results reports back to this listener.
            mIncomingInvitation = invitation;
            PlayGamesPlatform.Instance.RealTime.AcceptFromInbox(this);
        }
    }

    public override void Connect()
    {
        // Interactive sign-in (silent flag false). The result callback is discarded, so callers
        // learn the outcome by polling IsAuthenticated.
        PlayGamesPlatform.Instance.Authenticate((bool success) => { return; }, false);
    }

    public override void ConnectSilent()
    {
		// Same as Connect but with the silent flag set, so no sign-in UI is requested.
		PlayGamesPlatform.Instance.Authenticate((bool success) => { return; }, true);
    }

    public override void SignOut()
    {
        PlayGamesPlatform.Instance.SignOut();
    }

    public override void Disconnect()
    {
    }

    public override bool IsAuthenticated()
    {
        return PlayGamesPlatform.Instance.IsAuthenticated();
    }

    public override void LeaveRoom()
    {
        PlayGamesPlatform.Instance.RealTime.LeaveRoom();
    }

    public override void QuickMatch1v1(uint variant)
    {
        // Minimum and maximum opponents are both 1, giving a two-player room; the variant limits
        // matchmaking to players who asked for the same variant.
        PlayGamesPlatform.Instance.RealTime.CreateQuickGame(1, 1, variant, this);
    }

    public override void InviteFriends1v1(uint variant)
    {
        // Same two-player room size, but opponents are picked by the player on the platform's
        // invitation screen; the variant travels with the invitation and is what
        // OnInvitationReceived checks on the other device.
        PlayGamesPlatform.Instance.RealTime.CreateWithInvitationScreen(1, 1, variant, this);
    }

    public override void SendToAll(bool reliable, RtmMessages.Message message, byte targetViewId)
    {
        // The target view id is packed with the message so the receiver's
        // OnRealTimeMessageReceived can route it; reliable selects the platform's reliable or
        // unreliable channel.
        byte[] data = RtmDataManipulator.SerializeMessage(message, targetViewId);
        PlayGamesPlatform.Instance.RealTime.SendMessageToAll(reliable, data);
    }

    public override void SendToParticipant(bool reliable, string participantId, RtmMessages.Message message, byte targetViewId)
    {
        byte[] data = RtmDataManipulator.SerializeMessage(message, targetViewId);
        PlayGamesPlatform.Instance.RealTime.SendMessage(reliable, participantId, data);
    }

    public override string PlayerName
    {
        get
        {
            return PlayGamesPlatform.Instance.GetUserDisplayName();
        }
    }

    public void OnRoomSetupProgress(float percent)
    {
        DispatchRoomSetupProgress(percent);
    }

    public void OnRoomConnected(bool success)
    {
        // The tables are cleared before rebuilding so that state from a previous room does not
        // survive. This also drops every registered view, so views must set their ViewId again
        // after the room connects. On failure the tables stay empty and AssignLeader leaves
        // ParticipantLeader null.
        Reset();

        if (success)
        {
            List<Participant> connectedPlayers = PlayGamesPlatform.Instance.RealTime.GetConnectedParticipants();

            foreach (Participant player in connectedPlayers)
            {
                RtmParticipant rtmPlayer = new RtmParticipant(player.ParticipantId);
                rtmPlayer.Name = player.DisplayName;

                // The entry whose id equals GetSelf's is flagged local and stored as
                // ParticipantSelf; every other entry is remote.
                if (PlayGamesPlatform.Instance.RealTime.GetSelf().ParticipantId == player.ParticipantId)
                {
                    rtmPlayer.IsLocal = true;
                    this.ParticipantSelf = rtmPlayer;
                }
                else
                {
                    rtmPlayer.IsLocal = false;
                }

                AddParticipant(rtmPlayer);
            }
        }

        // Runs after the table is filled so that every client picks the leader from the same
        // complete id set.
        AssignLeader();
        DispatchRoomConnected(success);
    }

    public void OnLeftRoom()
    {
        Reset();
        DispatchLeftRoom();
    }

    public void OnPeersConnected(string[] participantIds)
    {
        foreach (string participantId in participantIds)
        {
        }
        DispatchPeersConnected(participantIds);
    }

    public void OnPeersDisconnected(string[] participantIds)
    {
        foreach (string participantId in participantIds)
        {
            // Ids not in the table are skipped for the per-participant event, but the batch event
            // below still receives the full id array.
            RtmParticipant participant = GetParticipant(participantId);
            if (participant != null)
            {
                RemoveParticipant(participantId);
				DispatchParticipantDisconnected(participant);
			}
        }
        DispatchPeersDisconnected(participantIds);
    }

    public void OnParticipantLeft(Participant participant)
    {
        // Same removal as a peer disconnect, so a participant reported by both callbacks is
        // removed and announced once: the second lookup finds nothing.
        RtmParticipant rtmPlayer = GetParticipant(participant.ParticipantId);
        if (rtmPlayer != null)
        {
            RemoveParticipant(participant.ParticipantId);
            DispatchParticipantDisconnected(rtmPlayer);
        }
    }

    public void OnRealTimeMessageReceived(bool isReliable, string senderId, byte[] data)
    {
        byte targetViewId = 0;
        // DeserializeMessage returns the decoded message and writes the view id it was sent with
        // into targetViewId; a null result drops the packet.
        RtmMessages.Message message = RtmDataManipulator.DeserializeMessage(data, ref targetViewId);
        if (message == null)
        {
            return;
        }

        // NoViews (255) marks messages meant for listeners on NoViewMessageReceivedEvent; any
        // other id, including AllViews (0), goes through the view tables.
        if (targetViewId == (byte)RtmView.EnViewId.NoViews)
        {
            DispatchNoViewMessageReceived(isReliable, senderId, message);
        }
        else
        {
            DistributeMessageToViews(targetViewId, isReliable, senderId, message);
        }
    }

    public override void SaveToCloud()
    {
        // First step of a save. It opens the fixed file from the network only, resolving conflicts
        // with the unmerged copy, and hands off to OnSavedGameOpenedForWrite, which serializes and
        // commits.
        ISavedGameClient savedGameClient = ((PlayGamesPlatform)Social.Active).SavedGame;
        savedGameClient.OpenWithAutomaticConflictResolution(
            SavedGameFileName,
            GooglePlayGames.BasicApi.DataSource.ReadNetworkOnly,
            ConflictResolutionStrategy.UseUnmerged,
            OnSavedGameOpenedForWrite);
    }

    void SaveGameInternal(ISavedGameMetadata game, byte[] savedData)
    {
        ISavedGameClient savedGameClient = ((PlayGamesPlatform)Social.Active).SavedGame;
        SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder();
        // The description records the local time of the save in the universal sortable format.
        builder = builder.WithUpdatedDescription("Saved game at " + System.DateTime.Now.ToString("u"));
        SavedGameMetadataUpdate updatedMetadata = builder.Build();
        savedGameClient.CommitUpdate(game, updatedMetadata, savedData, OnSavedGameWritten);
    }

    /// <summary>
    /// Last step of a save; any non-success status is reported through the same canceled event used
    /// for failed opens and reads.
    /// </summary>
    public void OnSavedGameWritten(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            DispatchSavedGamesWritten();
        }
        else
        {
            DispatchSavedGamesCanceled();
        }
    }

    /// <summary>
    /// Second step of a load: only a successfully opened file is read, and its bytes arrive in
    /// OnSavedGameDataRead.
    /// </summary>
    private void OnSavedGameOpenedForRead(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            ISavedGameClient savedGameClient = ((PlayGamesPlatform)Social.Active).SavedGame;
            savedGameClient.ReadBinaryData(game, OnSavedGameDataRead);
        }
        else
        {
            DispatchSavedGamesCanceled();
        }
    }

    private void OnSavedGameOpenedForWrite(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            // The bytes come from SavedGamesHelper.Serialize at the moment the file finished
            // opening, not when SaveToCloud was called.
            SaveGameInternal(game, SavedGamesHelper.Serialize());
        }
        else
        {
            DispatchSavedGamesCanceled();
        }
    }

    private void OnSavedGameDataRead(SavedGameRequestStatus status, byte[] data)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            // Game state is overwritten by Deserialize before listeners hear that the load
            // finished.
            SavedGamesHelper.Deserialize(data);
            DispatchSavedGamesLoaded();
        }
        else
        {
            DispatchSavedGamesCanceled();
        }
    }

    /// <summary>
    /// The platform result is ignored here, as in SetAchievementByPercent and ReportScore; only
    /// UnlockAchievement passes its caller's callback through.
    /// </summary>
    public override void IncrementAchievementBySteps(string achievementID, int steps)
    {
        ((PlayGamesPlatform)Social.Active).IncrementAchievement(achievementID, steps, (bool success) => { return; });
    }

    public override void SetAchievementByPercent(string achievementID, float percentage)
    {
        Social.ReportProgress(achievementID, percentage, (bool success) => { return; });
    }

    public override void UnlockAchievement(string achievementID, System.Action<bool> callback)
    {
        // Unlocking is reported as 100 percent progress through Unity's Social API.
        Social.ReportProgress(achievementID, 100.0f, callback);
    }

    public override void ReportScore(string leaderboard, long score)
    {
        Social.ReportScore(score, leaderboard, (bool success) => { return; });
    }

    public override void OpenLeaderboardUI()
    {
        Social.ShowLeaderboardUI();
    }

    public override void OpenAchievementsUI()
    {
        Social.ShowAchievementsUI();
    }

    public override void OpenSavedGamesUI()
    {
        // No selection UI is shown here. It opens the same fixed file as SaveToCloud and continues
        // into OnSavedGameOpenedForRead to load it.
        ISavedGameClient savedGameClient = ((PlayGamesPlatform)Social.Active).SavedGame;
        savedGameClient.OpenWithAutomaticConflictResolution(
            SavedGameFileName,
            GooglePlayGames.BasicApi.DataSource.ReadNetworkOnly,
            ConflictResolutionStrategy.UseUnmerged,
            OnSavedGameOpenedForRead);
    }

    /// <summary>
    /// Only a status other than a selection has an effect, raising the canceled event.
    /// </summary>
    public void OnSavedGameSelected(SelectUIStatus status, ISavedGameMetadata game)
    {
        if (status == SelectUIStatus.SavedGameSelected)
        {
        }
        else
        {
            DispatchSavedGamesCanceled();
        }
    }
}
