using System;
using Rallania.Cloud.Core;
using Xamarin.Forms;

namespace ElnoRex.Common.Constants
{
    public class  ElnoRexEnvironment
    {
		/// <summary>
		/// Shared settings for every cloud call the app makes; the pool and client values must be
		/// filled in before use. Built on every read, so ELNOREX_API_ENDPOINT is read when the
		/// service is created; without it the address below stays.
		/// </summary>
		public  static CloudConfiguration CloudConfiguration=>new CloudConfiguration() {
			Tenant = "exampletenant",
			Platform = "platform",
			Environment = "live",
			Stage = "prod",
			Region = CloudRegion.USEast1,
			ApiEndpoint = new Uri(System.Environment.GetEnvironmentVariable("ELNOREX_API_ENDPOINT") ?? "https://api.vendor.example"),
			ApiVersion= "v1",
			IdentityPoolId = "YOUR_IDENTITY_POOL_ID",
			UserPoolId = "YOUR_USER_POOL_ID",
			UserPoolClientId = "YOUR_USER_POOL_CLIENT_ID",
			UserPoolClientSecret = "YOUR_USER_POOL_CLIENT_SECRET",        
			DeviceOS = Device.OnPlatform<string>("ios","android",null),
		};

    }
}
