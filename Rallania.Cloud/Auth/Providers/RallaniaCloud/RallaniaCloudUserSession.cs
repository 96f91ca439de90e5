/*
 * Holds a signed-in session's three tokens and its expiry, stored in UTC, and reports whether a
 * refresh is due. The expiry comes either as a date or as a lifetime in seconds from now.
 */
namespace Rallania.Cloud.Auth.Providers.RallaniaCloud
{
    using System;

    public class RallaniaCloudUserSession
    {
        private DateTime? _utcExpiresAt;

        public RallaniaCloudUserSession(string idToken, string accessToken, string refreshToken, DateTime? expiresAt)
        {
            IdToken = idToken;
            RefreshToken = refreshToken;
            AccessToken = accessToken;
            ExpiresAt = expiresAt;
        }

        /// <summary>
        /// expiresIn counts seconds from the moment of construction; for example, 3600 sets expiry
        /// one hour after UtcNow.
        /// </summary>
        public RallaniaCloudUserSession(string idToken, string accessToken, string refreshToken, int expiresIn)
            : this(idToken, accessToken, refreshToken, DateTime.UtcNow.AddSeconds(expiresIn))
        {
        }

        public string IdToken { get; private set; }

        public string AccessToken { get; private set; }

        public string RefreshToken { get; private set; }

        public DateTime? ExpiresAt
        {
            get
            {
                return _utcExpiresAt;
            }

            private set
            {
                if (value == null)
                {
                    _utcExpiresAt = null;
                }
                else
                {
                    // ToUniversalTime treats an Unspecified kind as local time, so the comparison
                    // against UtcNow in NeedsRefresh lines up.
                    _utcExpiresAt = value.Value.ToUniversalTime();
                }
            }
        }

        public bool NeedsRefresh
        {
            get
            {
                // Without a refresh token no refresh is possible, so this returns false even when
                // the session has expired.
                if (string.IsNullOrWhiteSpace(RefreshToken))
                {
                    return false;
                }

                // True when the expiry is unknown or falls within five minutes; for example,
                // expiry 12:04 UTC at 12:00 UTC gives true.
                return
                    !ExpiresAt.HasValue ||
                    DateTime.Compare(DateTime.UtcNow.AddMinutes(5), ExpiresAt.Value) >= 0;
            }
        }
    }
}
