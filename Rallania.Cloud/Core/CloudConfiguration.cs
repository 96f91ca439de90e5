using System;

namespace Rallania.Cloud.Core
{
	/// <summary>
	/// Where the app's cloud lives: the backend address and version, the region and the Cognito
	/// pools, and the OS named in the device header.
	/// </summary>
	public class CloudConfiguration
	{
		public string Tenant { get; set; }

		public string Platform { get; set; }

		public string Environment { get; set; }

		public string Stage { get; set; }

		public CloudRegion Region { get; set; }

		/// <summary>
		/// The backend root; requests go to ApiEndpoint/ApiVersion/path.
		/// </summary>
		public Uri ApiEndpoint { get; set; }

		public string ApiVersion { get; set; }

		public string IdentityPoolId { get; set; }

		public string UserPoolId { get; set; }

		public string UserPoolClientId { get; set; }

		public string UserPoolClientSecret { get; set; }

		public string DeviceOS { get; set; }
	}
}
