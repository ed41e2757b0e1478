using IO.Swagger.Client;
using Evmeto.Cherwell.Library.Data;
using System;
using System.Collections.Generic;

namespace Evmeto.Cherwell.Library.Domain
{
    /// <summary>
    /// Manages access tokens, so that a token isn't fetched for every call
    /// </summary>
    public sealed class CherwellTokenManager
    {
        private readonly ICherwellClient _client;

        /// <summary>
        /// The client is only used to log in and to refresh tokens; the token store is static and
        /// shared by every instance.
        /// </summary>
        public CherwellTokenManager(ICherwellClient client)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
        }

        /// <summary>
        /// It reuses or refreshes the cached token first and only logs in with credentials when no
        /// token could be had that way.
        /// </summary>
        public string GetAccessToken(ConnectionProperties connection)
        {
            var token = TryRefreshToken(connection) ?? Login(connection);
            return token.AccessToken;
        }

        /// <summary>
        /// It returns the cached token while it is valid and refreshes it once it has expired. It
        /// returns null when there is no cached token or when the refresh fails. A failed refresh
        /// also evicts the entry, so the next login starts fresh.
        /// </summary>
        private ICherwellToken TryRefreshToken(ConnectionProperties connection)
        {
            var id = new ConnectionId(connection);

            if (TryRetrieveToken(id, out var existingToken) && existingToken != null)
            {
                if (!existingToken.IsExpired)
                {
                    return existingToken;
                }

                try
                {
                    var refreshedToken = _client.RefreshToken(connection, existingToken.RefreshToken);
                    SaveToken(id, refreshedToken);
                    return refreshedToken;
                }
                catch (ApiException)
                {
                    RemoveToken(id);
                }
            }

            return null;
        }

        private ICherwellToken Login(ConnectionProperties connection)
        {
            var id = new ConnectionId(connection);

            // It checks the cache again inside the lock, so threads that queued behind a login
            // reuse that token instead of each logging in.
            lock (LoginAccess)
            {
                if (TryRetrieveToken(id, out var existingToken) && existingToken != null && !existingToken.IsExpired)
                {
                    return existingToken;
                }

                var token = _client.Login(connection);
                SaveToken(id, token);

                return token;
            }
        }

        private static void SaveToken(ConnectionId connectionId, ICherwellToken token)
        {
            lock (TokenAccess)
            {
                Tokens[connectionId] = token;
            }
        }

        private static bool TryRetrieveToken(ConnectionId connectionId, out ICherwellToken token)
        {
            lock (TokenAccess)
            {
                return Tokens.TryGetValue(connectionId, out token);
            }
        }

        private static void RemoveToken(ConnectionId connectionId)
        {
            lock (TokenAccess)
            {
                Tokens.Remove(connectionId);
            }
        }

        /// <summary>
        /// The token store is static, so every manager in the process shares it, keyed by user name
        /// and client key.
        /// </summary>
        private static readonly IDictionary<ConnectionId, ICherwellToken> Tokens = new Dictionary<ConnectionId, ICherwellToken>();
        private static readonly object TokenAccess = new object();
        private static readonly object LoginAccess = new object();
    }
}
