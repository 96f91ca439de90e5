/*
 * Reads and writes the credentials as string entries under three key shapes: deviceId,
 * identityId:<pool> and session:<pool>:<field>, with five session fields. Subclasses supply the
 * storage; this class builds the keys and turns the expiry time into text and back. A session is
 * read back only when all five fields are there, and it is cleared as a whole by key prefix.
 */
using System;
using System.Globalization;

using Rallania.Cloud.Auth.Providers.RallaniaCloud;

namespace Rallania.Cloud.Auth
{
	/// <summary>
	/// An <see cref="ICredentialStore"/> over five string primitives, so a platform only says
	/// where the strings are kept.
	/// </summary>
	public abstract class AbstractCredentialStore : ICredentialStore
	{
		const string DeviceIdKey = "deviceId";

		protected abstract bool Store(string key, string value);

		protected abstract bool Retrieve(string key, out string outValue);

		protected abstract bool Delete(string key);

		/// <summary>
		/// Deletes every entry whose key starts with <paramref name="query"/>; null deletes all.
		/// </summary>
		protected abstract bool DeleteEntriesMatchingQuery(string query);

		protected abstract bool Contains(string key);

		public bool RetrieveCurrentDeviceId(out string deviceId)
		{
			return Retrieve(DeviceIdKey, out deviceId);
		}

		public bool StoreCurrentDeviceId(string deviceId)
		{
			return Store(DeviceIdKey, deviceId);
		}

		public bool RetrieveIdentityId(string identityPoolId, out string identityId)
		{
			return Retrieve(IdentityIdKey(identityPoolId), out identityId);
		}

		public bool StoreIdentityId(string identityPoolId, string identityId)
		{
			return Store(IdentityIdKey(identityPoolId), identityId);
		}

		public bool ClearIdentityId(string identityPoolId)
		{
			return Delete(IdentityIdKey(identityPoolId));
		}

		public bool RetrieveUserSession(string userPoolId, out string username, out RallaniaCloudUserSession session)
		{
			string idToken, accessToken, refreshToken, expiresAt;
			// session stays null on every false return, but username may already hold the stored
			// name when a later field is missing.
			session = null;
			username = null;
			// Contains on the username entry decides whether a session exists at all; the || chain
			// then stops at the first field that cannot be read.
			if (!Contains(SessionKey(userPoolId, "username")) ||
				!Retrieve(SessionKey(userPoolId, "username"), out username) ||
				!Retrieve(SessionKey(userPoolId, "idToken"), out idToken) ||
				!Retrieve(SessionKey(userPoolId, "accessToken"), out accessToken) ||
				!Retrieve(SessionKey(userPoolId, "refreshToken"), out refreshToken) ||
				!Retrieve(SessionKey(userPoolId, "expiresAt"), out expiresAt))
			{
				return false;
			}

			// RoundtripKind reads back the "o" text that StoreUserSession writes, so an expiry
			// stored as UTC comes back as UTC.
			session = new RallaniaCloudUserSession(idToken, accessToken, refreshToken,
				DateTime.Parse(expiresAt, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));
			return true;
		}

		/// <summary>
		/// The non-short-circuit &amp; runs every Store even after one fails, and the result is
		/// true only when all five writes succeed. ExpiresAt must have a value, because .Value is
		/// read.
		/// </summary>
		public bool StoreUserSession(string userPoolId, string username, RallaniaCloudUserSession session)
		{
			// Written field by field; the username goes last, since its presence marks a whole session.
			return Store(SessionKey(userPoolId, "idToken"), session.IdToken) &
				Store(SessionKey(userPoolId, "accessToken"), session.AccessToken) &
				Store(SessionKey(userPoolId, "refreshToken"), session.RefreshToken) &
				Store(SessionKey(userPoolId, "expiresAt"), session.ExpiresAt.Value.ToString("o", CultureInfo.InvariantCulture)) &
				Store(SessionKey(userPoolId, "username"), username);
		}

		public bool ClearUserSession(string userPoolId)
		{
			// An empty field gives the prefix session:<pool>:, which matches all five fields; the
			// trailing colon keeps pool us_1 from also matching us_10.
			return DeleteEntriesMatchingQuery(SessionKey(userPoolId, string.Empty));
		}

		static string IdentityIdKey(string identityPoolId)
		{
			return "identityId:" + identityPoolId;
		}

		static string SessionKey(string userPoolId, string field)
		{
			return "session:" + userPoolId + ":" + field;
		}
	}
}
