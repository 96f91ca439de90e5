/*
 * Checks when a session built from a refresh token and an optional expiry reports NeedsRefresh,
 * with the expiry set relative to the current UTC time.
 */
using System;
using Rallania.Cloud.Auth.Providers.RallaniaCloud;
using Xunit;

namespace ElnoRex.Tests.Cloud.Auth
{
	public class RallaniaCloudUserSessionTests
	{
		/// <summary>
		/// Refresh is due with four or minus ten minutes left or with no expiry at all, but not
		/// with six; a null or whitespace refresh token always gives false, even when expired.
		/// </summary>
		[Theory]
		[InlineData("refresh", 60.0, false)]
		[InlineData("refresh", 6.0, false)]
		[InlineData("refresh", 4.0, true)]
		[InlineData("refresh", -10.0, true)]
		[InlineData("refresh", null, true)]
		[InlineData(null, -10.0, false)]
		[InlineData(" ", null, false)]
		public void NeedsRefresh_IsDueFiveMinutesBeforeExpiryWhenThereIsARefreshToken(string refreshToken, double? minutesLeft, bool expected)
		{
			var expiresAt = minutesLeft.HasValue ? DateTime.UtcNow.AddMinutes(minutesLeft.Value) : (DateTime?)null;

			var session = new RallaniaCloudUserSession("id", "access", refreshToken, expiresAt);

			Assert.Equal(expected, session.NeedsRefresh);
		}
	}
}
