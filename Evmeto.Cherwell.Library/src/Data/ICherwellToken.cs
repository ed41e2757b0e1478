namespace Evmeto.Cherwell.Library.Data
{
    /// <summary>
    /// Token returned by the authentication endpoint
    /// </summary>
    public interface ICherwellToken
    {
        /// <summary>
        /// Client must use this bearer token with every request to the CSM.
        /// </summary>
        string AccessToken { get; }

        /// <summary>
        /// Client can use this refresh token to obtain a new access token after the
        /// current one has expired. Refresh tokens can only be used once and the client
        /// must obtain a new refresh token each time it authenticates or refreshes.
        /// </summary>
        string RefreshToken { get; }

        /// <summary>
        /// Returns true when this token is expired
        /// </summary>
        bool IsExpired { get; }
    }
}
