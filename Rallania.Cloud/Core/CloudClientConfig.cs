using Amazon;

namespace Rallania.Cloud.Core
{
	/// <summary>
	/// What the Signature Version 4 signer scopes a signature to: the region and the service.
	/// </summary>
	public class CloudClientConfig
	{
		public CloudClientConfig(RegionEndpoint regionEndpoint)
		{
			RegionEndpoint = regionEndpoint;
			// The backend is served through API Gateway, whose signing name this is.
			AuthenticationServiceName = "execute-api";
		}

		public RegionEndpoint RegionEndpoint { get; }

		public string AuthenticationServiceName { get; set; }
	}
}
