// Stands in for Amazon.CognitoIdentity.AmazonCognitoIdentityClient: the called operations, answered by the identity pool stand-in in Internal/.
using System.Threading;
using System.Threading.Tasks;
using Amazon.CognitoIdentity.Internal;
using Amazon.CognitoIdentity.Model;
using Amazon.Runtime;

namespace Amazon.CognitoIdentity
{
	public class AmazonCognitoIdentityClient
	{
		readonly IdentityPool _pool;

		/// <summary>
		/// This stub ignores the credentials and region; the real client sends its calls to that
		/// region's endpoint.
		/// </summary>
		public AmazonCognitoIdentityClient(AWSCredentials credentials, RegionEndpoint region)
		{
			_pool = new IdentityPool();
		}

		public Task<GetIdResponse> GetIdAsync(GetIdRequest request, CancellationToken cancellationToken = default(CancellationToken))
		{
			return Task.Run(() => _pool.GetId(request), cancellationToken);
		}

		public Task<GetCredentialsForIdentityResponse> GetCredentialsForIdentityAsync(GetCredentialsForIdentityRequest request, CancellationToken cancellationToken = default(CancellationToken))
		{
			return Task.Run(() => _pool.GetCredentialsForIdentity(request), cancellationToken);
		}
	}
}
