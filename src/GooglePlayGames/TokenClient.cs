using System;

namespace GooglePlayGames
{
    /// <summary>
    /// Abstract interface to acquire tokens from underlying APIs.
    /// </summary>
    internal interface TokenClient
    {
        /// <summary>
        /// Gets the email address associated with the currently logged in account, or
        /// null if the currently logged
        /// in player does not have an email address stored in the profile.
        /// </summary>
        /// <returns>The email.</returns>
        string GetEmail();

        /// <summary>
        /// Gets the auth code associated with the currently logged in account.
        /// </summary>
        /// <returns>The auth code.</returns>
        string GetAuthCode();

        /// <summary>
        /// Gets the ID token associated with the currently logged in account.
        /// </summary>
        /// <returns>The ID token.</returns>
        string GetIdToken();

        /// <summary>
        /// Signout the current user.
        /// </summary>
        void Signout();

        /// <summary>
        /// Sets whether to request the auth code.
        /// </summary>
        /// <param name="flag">If set to <c>true</c> flag.</param>
        /// <param name="forceRefresh">Forces a refresh of the code.</param>
        void SetRequestAuthCode(bool flag, bool forceRefresh);

        /// <summary>
        /// Sets whether to request the email.
        /// </summary>
        /// <param name="flag">If set to <c>true</c> flag.</param>
        void SetRequestEmail(bool flag);

        /// <summary>
        /// Sets whether to request the ID token.
        /// </summary>
        /// <param name="flag">If set to <c>true</c> flag.</param>
        void SetRequestIdToken(bool flag);

        /// <summary>
        /// Sets the web client identifier.  This is required to get the auth code and
        /// an ID token.
        /// </summary>
        /// <param name="webClientId">The client ID for the token request (from the
        /// Google Cloud console).</param>
        void SetWebClientId(string webClientId);

        /// <summary>
        /// Sets the account to be used.
        /// </summary>
        /// <param name="accountName">Account name (email address).</param>
        void SetAccountName(string accountName);

        /// <summary>
        /// Adds the OAuth scopes.
        /// </summary>
        /// <param name="scopes">Scopes.</param>
        void AddOauthScopes(string[] scopes);

        /// <summary>
        /// Sets whether popups should be hidden.
        /// </summary>
        /// <param name="flag">If set to <c>true</c> flag.</param>
        void SetHidePopups(bool flag);

        /// <summary>
        /// Whether or not the token client needs to run the registered callback in
        /// a separate thread.  In situtations where the token client implementation
        /// communicates back over the network, this function should return <c>true</c>.
        /// Otherwise, the client will return <c>false</c> and the token client should
        /// return the values synchronously.
        /// </summary>
        /// <returns><c>true</c>, if a separate thread should be used, <c>false</c> otherwise.</returns> 
        bool NeedsToRun();

        /// <summary>
        /// Fetches the tokens, but does not return them.  Instead, it calls the supplied
        /// callback with the status code for the corresponding CommonStatusCodes.
        /// </summary>
        /// <param name="callback">Callback to execute.</param>
        void FetchTokens(Action<int> callback);
    }
}
