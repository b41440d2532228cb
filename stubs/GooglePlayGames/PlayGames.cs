// Stand-in for Google's Play Games plugin and services (sign-in, leaderboards, achievements, saved
// games), written for this project from the game's calls: all is kept in memory, and every answer
// comes on the next frame (Engine.Post), as the real service answers later.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;
using GooglePlayGames.BasicApi.SavedGame;

namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Receives an invitation; shouldAutoAccept is true when the player has already accepted it.
    /// </summary>
    public delegate void InvitationReceivedDelegate(Invitation invitation, bool shouldAutoAccept);

    public enum DataSource
    {
        ReadNetworkOnly
    }

    /// <summary>
    /// Settings given to PlayGamesPlatform.InitializeInstance. Only the invitation delegate matters.
    /// </summary>
    public class PlayGamesClientConfiguration
    {
        public InvitationReceivedDelegate InvitationDelegate { get; private set; }

        public class Builder
        {
            private PlayGamesClientConfiguration mConfig = new PlayGamesClientConfiguration();

            public Builder EnableSavedGames()
            {
                return this;
            }

            public Builder WithInvitationDelegate(InvitationReceivedDelegate invitationDelegate)
            {
                mConfig.InvitationDelegate = invitationDelegate;
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return mConfig;
            }
        }
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum SavedGameRequestStatus
    {
        Success, AuthenticationError
    }

    public enum SelectUIStatus
    {
        SavedGameSelected
    }

    public enum ConflictResolutionStrategy
    {
        UseUnmerged
    }

    public interface ISavedGameMetadata
    {
        string Filename { get; }
    }

    /// <summary>
    /// Changes to a slot's metadata; nothing reads them, so none is kept.
    /// </summary>
    public class SavedGameMetadataUpdate
    {
        public class Builder
        {
            public Builder WithUpdatedDescription(string description)
            {
                return this;
            }

            public SavedGameMetadataUpdate Build()
            {
                return new SavedGameMetadataUpdate();
            }
        }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate update, byte[] data, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> callback);
    }
}

namespace GooglePlayGames
{
    /// <summary>
    /// The Play Games platform: the local player "Player" signs in at once, silent or not. Reports,
    /// rooms and saved games are answered from memory; reports and saved games need sign-in.
    /// </summary>
    public class PlayGamesPlatform : ISocialPlatform, ISavedGameClient
    {
        /// <summary>
        /// One cloud save slot, kept in memory under its file name.
        /// </summary>
        private class Slot : ISavedGameMetadata
        {
            public string Filename { get; set; }
            public byte[] Data = new byte[0];
        }

        public static bool DebugLogEnabled;
        private static PlayGamesPlatform mInstance;
        private bool mSignedIn;
        private SortedDictionary<string, double> mAchievements = new SortedDictionary<string, double>();
        private SortedDictionary<string, double> mScores = new SortedDictionary<string, double>();
        private Dictionary<string, Slot> mSlots = new Dictionary<string, Slot>();

        internal PlayGamesClientConfiguration Config { get; private set; }
        public RealTimeClient RealTime { get; private set; }

        private PlayGamesPlatform()
        {
            RealTime = new RealTimeClient();
            Config = new PlayGamesClientConfiguration();
        }

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (null == mInstance)
                {
                    mInstance = new PlayGamesPlatform();
                }
                return mInstance;
            }
        }

        public static void InitializeInstance(PlayGamesClientConfiguration config)
        {
            Instance.Config = config;
        }

        /// <summary>
        /// Makes the platform Social.Active.
        /// </summary>
        public static void Activate()
        {
            Social.Active = Instance;
        }

        public ISavedGameClient SavedGame
        {
            get { return this; }
        }

        public void Authenticate(Action<bool> callback, bool silent)
        {
            Engine.Post(() =>
            {
                mSignedIn = true;
                callback(true);
            });
        }

        public void SignOut()
        {
            mSignedIn = false;
        }

        public bool IsAuthenticated()
        {
            return mSignedIn;
        }

        public string GetUserDisplayName()
        {
            return mSignedIn ? "Player" : "";
        }

        private static void Answer(Action<bool> callback, bool result)
        {
            if (null != callback)
            {
                Engine.Post(() => callback(result));
            }
        }

        /// <summary>
        /// Records the achievement's new value and prints it, when signed in.
        /// </summary>
        private void Achieve(string id, double value, string shown, Action<bool> callback)
        {
            if (mSignedIn)
            {
                mAchievements[id] = value;
                Engine.Print("social: achievement " + id + " " + shown);
            }
            Answer(callback, mSignedIn);
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Achieve(achievementID, progress, Format(progress), callback);
        }

        public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
        {
            double old;
            mAchievements.TryGetValue(achievementID, out old);
            Achieve(achievementID, old + steps, "+" + steps, callback);
        }

        /// <summary>
        /// Records the score when signed in; a leaderboard keeps its best score.
        /// </summary>
        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (mSignedIn)
            {
                double best;
                mScores[board] = mScores.TryGetValue(board, out best) ? Math.Max(best, score) : score;
                Engine.Print("social: score " + board + " " + score);
            }
            Answer(callback, mSignedIn);
        }

        public void ShowAchievementsUI()
        {
            Show("achievements", mAchievements);
        }

        public void ShowLeaderboardUI()
        {
            Show("leaderboards", mScores);
        }

        /// <summary>
        /// Prints "social: WHAT ID=VALUE ..." ("none" when empty), in id order.
        /// </summary>
        private static void Show(string what, SortedDictionary<string, double> records)
        {
            string line = "social: " + what;
            foreach (KeyValuePair<string, double> pair in records)
            {
                line += " " + pair.Key + "=" + Format(pair.Value);
            }
            Engine.Print(0 == records.Count ? line + " none" : line);
        }

        private static string Format(double value)
        {
            return value.ToString("0.##", CultureInfo.InvariantCulture);
        }

        private SavedGameRequestStatus Status
        {
            get { return mSignedIn ? SavedGameRequestStatus.Success : SavedGameRequestStatus.AuthenticationError; }
        }

        /// <summary>
        /// Opens the slot (created empty when new) or, signed out, answers with an error and no slot.
        /// </summary>
        void ISavedGameClient.OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            Slot slot = null;
            if (mSignedIn && !mSlots.TryGetValue(filename, out slot))
            {
                slot = mSlots[filename] = new Slot { Filename = filename };
            }
            SavedGameRequestStatus status = Status;
            Engine.Post(() => callback(status, slot));
        }

        void ISavedGameClient.CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate update, byte[] data, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            if (mSignedIn)
            {
                mSlots[metadata.Filename].Data = (byte[])data.Clone();
            }
            SavedGameRequestStatus status = Status;
            Engine.Post(() => callback(status, metadata));
        }

        void ISavedGameClient.ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> callback)
        {
            byte[] data = mSignedIn ? (byte[])mSlots[metadata.Filename].Data.Clone() : null;
            SavedGameRequestStatus status = Status;
            Engine.Post(() => callback(status, data));
        }
    }
}
