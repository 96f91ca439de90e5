// Stands in for Amazon.CognitoIdentityProvider.AmazonCognitoIdentityProviderClient: the called operations, answered by the user pool stand-in in Internal/.
using System.Threading;
using System.Threading.Tasks;
using Amazon.CognitoIdentityProvider.Internal;
using Amazon.CognitoIdentityProvider.Model;
using Amazon.Runtime;

namespace Amazon.CognitoIdentityProvider
{
	public class AmazonCognitoIdentityProviderClient
	{
		readonly UserPool _pool;

		public AmazonCognitoIdentityProviderClient(AWSCredentials credentials, RegionEndpoint region)
		{
			_pool = new UserPool();
		}

		public Task<SignUpResponse> SignUpAsync(SignUpRequest request, CancellationToken cancellationToken = default(CancellationToken))
		{
			return Task.Run(() => _pool.SignUp(request), cancellationToken);
		}

		public Task<ConfirmSignUpResponse> ConfirmSignUpAsync(ConfirmSignUpRequest request, CancellationToken cancellationToken = default(CancellationToken))
		{
			return Task.Run(() => _pool.ConfirmSignUp(request), cancellationToken);
		}

		public Task<ResendConfirmationCodeResponse> ResendConfirmationCodeAsync(ResendConfirmationCodeRequest request, CancellationToken cancellationToken = default(CancellationToken))
		{
			return Task.Run(() => _pool.ResendConfirmationCode(request), cancellationToken);
		}

		public Task<ForgotPasswordResponse> ForgotPasswordAsync(ForgotPasswordRequest request, CancellationToken cancellationToken = default(CancellationToken))
		{
			return Task.Run(() => _pool.ForgotPassword(request), cancellationToken);
		}

		public Task<ConfirmForgotPasswordResponse> ConfirmForgotPasswordAsync(ConfirmForgotPasswordRequest request, CancellationToken cancellationToken = default(CancellationToken))
		{
			return Task.Run(() => _pool.ConfirmForgotPassword(request), cancellationToken);
		}

		public Task<InitiateAuthResponse> InitiateAuthAsync(InitiateAuthRequest request, CancellationToken cancellationToken = default(CancellationToken))
		{
			return Task.Run(() => _pool.InitiateAuth(request), cancellationToken);
		}

		public Task<RespondToAuthChallengeResponse> RespondToAuthChallengeAsync(RespondToAuthChallengeRequest request, CancellationToken cancellationToken = default(CancellationToken))
		{
			return Task.Run(() => _pool.RespondToAuthChallenge(request), cancellationToken);
		}

		public Task<ChangePasswordResponse> ChangePasswordAsync(ChangePasswordRequest request, CancellationToken cancellationToken = default(CancellationToken))
		{
			return Task.Run(() => _pool.ChangePassword(request), cancellationToken);
		}

		public Task<UpdateUserAttributesResponse> UpdateUserAttributesAsync(UpdateUserAttributesRequest request, CancellationToken cancellationToken = default(CancellationToken))
		{
			return Task.Run(() => _pool.UpdateUserAttributes(request), cancellationToken);
		}

		public Task<VerifyUserAttributeResponse> VerifyUserAttributeAsync(VerifyUserAttributeRequest request, CancellationToken cancellationToken = default(CancellationToken))
		{
			return Task.Run(() => _pool.VerifyUserAttribute(request), cancellationToken);
		}
	}
}
