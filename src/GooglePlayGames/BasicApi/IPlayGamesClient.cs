using System;
using System.Collections.Generic;

namespace GooglePlayGames.BasicApi
{
    /// <summary>
    ///  Main interface for the Play Games API.
    /// </summary>
    public interface IPlayGamesClient
    {
        /// <summary>
        ///  Authenticates the user with the Play Games service.
        /// </summary>
        /// <remarks>
        ///  This method will set up the access tokens required by the
        ///  Play Games SDK by communicating with the Google+ API. This
        ///  method should be called when the application starts.
        ///  Authentication status will be reported using the callback provided. If the user
        ///  has already previously authenticated, then authentication should happen silently
        ///  in the background.  If this method is called while not authenticated and
        ///  silent=true, the operation should complete with a result code of
        ///  SIGN_IN_REQUIRED if user action is required.
        ///
        ///  A user can avoid ever seeing an authentication pop-up
        ///  by denying a pop-up and passing silent=true in subsequent calls.
        ///  </remarks>
        /// <param name="callback"> A callback to report the results of authentication.</param>
        /// <param name="silent">Set to true for silent sign-in, false otherwise.</param>
        void Authenticate(Action<bool> callback, bool silent);

        /// <summary>
        /// Gets the achievement associated with the achId.
        /// </summary>
        /// <param name="achId">The achId for the achievement you want.</param>
        Achievement GetAchievement(string achId);

        /// <summary>
        /// Gets the list of achievements.  Presents results from the cache immediately.
        /// </summary>
        /// <remarks>If there is no cache, will wait until the network is available.</remarks>
        List<Achievement> GetAchievements();

        /// <summary>
        /// Determines the display name of the player.
        /// </summary>
        /// <returns>The display name.</returns>
        string GetUserDisplayName();

        /// <summary>
        /// Gets the users immutable, opaque and normalized user id.
        /// </summary>
        string GetUserId();

        /// <summary>
        /// Increments the achievement.
        /// </summary>
        /// <param name="achId">The achievement id to increment.</param>
        /// <param name="steps">Steps to increment by.</param>
        /// <param name="callback">Callback when operation is complete.</param>
        void IncrementAchievement(string achId, int steps, Action<bool> callback);

        /// <summary>
        /// Is the current user authenticated/signed-in.
        /// </summary>
        bool IsAuthenticated();

        /// <summary>
        /// Loads the named state from cloud.
        /// </summary>
        /// <param name="slot">The numeric identifier of the slot.</param>
        /// <param name="listener">Callback.</param>
        void LoadState(int slot, OnStateLoadedListener listener);

        /// <summary>
        /// Reloads the achievements from server.  Op is asynchronous.
        /// </summary>
        void ReloadAchievements(Action<bool> callback);

        /// <summary>
        /// Reveals the achievement.
        /// </summary>
        /// <param name="achId">The achievement to reveal.</param>
        /// <param name="callback">Callback when op is done.</param>
        void RevealAchievement(string achId, Action<bool> callback);

        /// <summary>
        /// Sets the cloud cache encrypter which is given the opportunity to
        /// encrypt and decrypt bytes from the cloud cache
        /// </summary>
        /// <param name="encrypter">Encrypter used for cloud cache (currently savegames).</param>
        void SetCloudCacheEncrypter(BufferEncrypter encrypter);

        /// <summary>
        /// Shows the standard Achievements UI.
        /// </summary>
        void ShowAchievementsUI();

        /// <summary>
        /// Shows the standard Leaderboard UI.
        /// </summary>
        /// <param name="lbId">Leaderboard id to show.</param>
        void ShowLeaderboardUI(string lbId);

        /// <summary>
        /// Signs out of the Play Games service, clearing the access token.
        /// </summary>
        /// <remarks>
        /// Future calls to Authenticate will return the current
        /// player, even after signing out.
        /// </remarks>
        void SignOut();

        /// <summary>
        /// Submits a score.
        /// </summary>
        /// <param name="lbId">The leaderboard to submit the score to.</param>
        /// <param name="score">The score.</param>
        /// <param name="callback">Callback when done.</param>
        void SubmitScore(string lbId, long score, Action<bool> callback);

        /// <summary>
        /// Unlocks the achievement.
        /// </summary>
        /// <param name="achId">Achievement to unlock.</param>
        /// <param name="callback">Callback when complete.</param>
        void UnlockAchievement(string achId, Action<bool> callback);

        /// <summary>
        /// Updates the state in the cloud.
        /// </summary>
        /// <param name="slot">The numeric identifier of the slot.</param>
        /// <param name="data">Data to update.</param>
        /// <param name="listener">Callback.</param>
        void UpdateState(int slot, byte[] data, OnStateLoadedListener listener);
    }
}
