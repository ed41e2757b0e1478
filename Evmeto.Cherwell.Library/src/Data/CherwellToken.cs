/*
 * Wraps a token response and turns its relative ExpiresIn seconds into an absolute UTC expiry at
 * construction. IsExpired therefore counts from when this object was built rather than when the
 * server issued the token. It reports expiry a minute early and never reports expiry when the
 * response gave no lifetime.
 */
using IO.Swagger.Model;
using System;

namespace Evmeto.Cherwell.Library.Data
{
    public class CherwellToken : ICherwellToken
    {
        private readonly TrebuchetWebApiDataContractsSecurityTokenResponse _tokenResponse;

        public CherwellToken(TrebuchetWebApiDataContractsSecurityTokenResponse tokenResponse)
        {
            _tokenResponse = tokenResponse ?? throw new ArgumentNullException(nameof(tokenResponse));

            InitializeExpiryTime(tokenResponse);
        }

        private void InitializeExpiryTime(TrebuchetWebApiDataContractsSecurityTokenResponse tokenResponse)
        {
            // A missing lifetime leaves _expiryTimeUtc null; a lifetime shorter than the
            // tolerance, such as 30 seconds, makes the token count as expired at once.
            if (tokenResponse.ExpiresIn == null)
            {
                return;
            }

            // Example: ExpiresIn 1200 read at 10:00:00 UTC gives an expiry of 10:20:00, and with
            // the 60-second tolerance IsExpired turns true from 10:19:00 on.
            _expiryTimeUtc = DateTime.UtcNow + TimeSpan.FromSeconds(tokenResponse.ExpiresIn.Value);
        }


        public string AccessToken => _tokenResponse.AccessToken;

        public string RefreshToken => _tokenResponse.RefreshToken;

        public int? ExpiresIn => _tokenResponse.ExpiresIn;

        private DateTime? _expiryTimeUtc = null;

        // Don't check for expiration too close to the actual expiration to avoid
        // using expired tokens by turn-around time (DNS/etc.)
        private const int ExpiryToleranceSeconds = 60;

        public bool IsExpired
        {
            get
            {
                if (_expiryTimeUtc == null)
                {
                    // We don't know when this token actually expires - don't treat it as expired
                    return false;
                }

                var now = DateTime.UtcNow;
                var expiration = _expiryTimeUtc - TimeSpan.FromSeconds(ExpiryToleranceSeconds);

                if (expiration == null)
                {
                    return false;
                }

                return now >= expiration;
            }
        }
    }
}
