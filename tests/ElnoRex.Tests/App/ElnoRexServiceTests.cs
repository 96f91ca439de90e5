/*
 * Checks how ElnoRexService turns a failure into a resource key and a flag that asks for a
 * log-out. It also checks that every key, and every store failure reason, has a translated string
 * in AppResources. The service is created without running its constructor. A table pairs each
 * exception with the key and flag it should give.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;
using ElnoRex.Common.Resx;
using ElnoRex.Common.Service;
using Rallania.Cloud.Auth.Exceptions;
using Rallania.Cloud.Net;
using Rallania.Purchases.Service;
using Xunit;

namespace ElnoRex.Tests.App
{
    public class ElnoRexServiceTests
    {
        // GetExceptionInfo reads no state; the constructor would need Xamarin.Forms' Device running.
        static readonly ElnoRexService Service = (ElnoRexService)RuntimeHelpers.GetUninitializedObject(typeof(ElnoRexService));

        /// <summary>
        /// Each row holds the failure, the key expected in Item1 and whether Item2 asks for a
        /// log-out. A key names the source, its area and then the status or exception name, e.g.
        /// ConnectFailure gives "web:status:ConnectFailure".
        /// </summary>
        public static IEnumerable<object[]> Failures()
        {
            yield return new object[] { new WebException("down", WebExceptionStatus.ConnectFailure), "web:status:ConnectFailure", false };
            yield return new object[] { new CloudHttpClientRequestException(HttpStatusCode.PreconditionFailed, "Precondition Failed"), "cloud:net:PreconditionFailed", false };
            yield return new object[] { new CloudHttpClientRequestException(HttpStatusCode.NotFound, "Not Found"), "cloud:net:NotFound", false };
            // Only this row expects the log-out flag; the other authentication failures leave it
            // false.
            yield return new object[] { new InvalidSessionException(), "cloud:auth:InvalidSession", true };
            yield return new object[] { new InvalidUsernamePasswordException(), "cloud:auth:InvalidUsernamePassword", false };
            yield return new object[] { new UserExistsException(), "cloud:auth:UserExists", false };
            yield return new object[] { new InvalidVerificationCodeException(), "cloud:auth:InvalidVerificationCode", false };
            yield return new object[] { new PasswordResetRequiredException(), "cloud:auth:PasswordResetRequired", false };
        }

        [Theory]
        [MemberData(nameof(Failures))]
        public void GetExceptionInfo_NamesATranslatedMessageAndOnlyAnInvalidSessionLogsOut(Exception failure, string key, bool logOut)
        {
            var info = Service.GetExceptionInfo(failure);

            Assert.Equal(key, info.Item1);
            Assert.Equal(logOut, info.Item2);
            // The key must exist in the resources, so a new mapping without a translation fails
            // here.
            Assert.NotNull(AppResources.ResourceManager.GetString(key));
        }

        [Fact]
        public void GetExceptionInfo_UnknownFailureHasNoKey()
        {
            var info = Service.GetExceptionInfo(new InvalidOperationException());

            Assert.Null(info.Item1);
            Assert.False(info.Item2);
        }

        [Fact]
        public void EveryStoreFailureReasonHasAMessage()
        {
            // Enum.GetValues walks every reason, so adding one to ProductExceptionReason without
            // an "android" message fails this test.
            foreach (ProductException.ProductExceptionReason reason in Enum.GetValues(typeof(ProductException.ProductExceptionReason)))
            {
                Assert.NotNull(AppResources.ResourceManager.GetString("ProductExceptionReason:android:" + reason));
            }
        }
    }
}
