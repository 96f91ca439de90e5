// Part of the Cognito user pool stand-in: the pool's ids and client secret (cognito-settings.json beside this assembly) and its data folder (COGNITO_DATA_DIR).
using System;
using System.IO;
using Newtonsoft.Json;

namespace Amazon.CognitoIdentityProvider.Internal
{
	internal class PoolSettings
	{
		public string Region { get; set; }

		public string UserPoolId { get; set; }

		public string UserPoolClientId { get; set; }

		public string UserPoolClientSecret { get; set; }

		public string IdentityPoolId { get; set; }

		[JsonIgnore]
		public string DataFolder { get; private set; }

		// The provider name a federated login is filed under, also the tokens' issuer without its scheme.
		[JsonIgnore]
		public string ProviderName
		{
			get { return "cognito-idp." + Region + ".amazonaws.com/" + UserPoolId; }
		}

		public static PoolSettings Load()
		{
			var folder = Path.GetDirectoryName(typeof(PoolSettings).Assembly.Location);
			var settings = JsonConvert.DeserializeObject<PoolSettings>(File.ReadAllText(Path.Combine(folder, "cognito-settings.json")));
			settings.DataFolder = Environment.GetEnvironmentVariable("COGNITO_DATA_DIR") ?? Path.Combine(".", ".data", "cognito");
			Directory.CreateDirectory(settings.DataFolder);
			return settings;
		}
	}
}
