/*
 * Exercises the Android-side credential store and device info against a temporary data folder.
 * Each test instance points ANDROID_DATA_DIR at a fresh folder under the temp path and deletes it
 * again in Dispose. Stores are opened anew to show that values are persisted per preference name
 * rather than held in memory, and that clearing one user pool's session leaves other entries
 * alone. DeviceInfoProvider is compared with the AndroidManifest.xml found next to the test
 * binaries.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Android.App;
using Rallania.Cloud.Auth;
using Rallania.Cloud.Auth.Providers.RallaniaCloud;
using Rallania.Cloud.Core;
using Xunit;

namespace ElnoRex.Tests.Cloud.Net
{
    // ANDROID_DATA_DIR is process-wide, so this shares the collection that runs one test at a time.
    [Collection("running app")]
    public sealed class AndroidPartTests : IDisposable
    {
        /// <summary>
        /// A GUID in N form makes each test's folder unique, so persisted preferences never carry
        /// over between tests.
        /// </summary>
        readonly string _folder = Path.Combine(Path.GetTempPath(), "netcore-prefs-" + Guid.NewGuid().ToString("N"));

        public AndroidPartTests()
        {
            // Set before any test body runs, so every store the test opens works under this fresh
            // folder.
            Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", _folder);
        }

        public void Dispose()
        {
            // The existence check covers tests that never wrote anything; the recursive delete
            // removes whatever files were written.
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        static ICredentialStore Store(string name = "authCache")
        {
            return new SharedPreferencesCredentialStore(Application.Context, name);
        }

        static RallaniaCloudUserSession Session(string id)
        {
            // A fixed UTC expiry lets the round-trip test compare ExpiresAt exactly.
            return new RallaniaCloudUserSession("id-" + id, "access-" + id, "refresh-" + id, new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc));
        }

        [Fact]
        public void CredentialStore_KeepsValuesForANewStoreOnTheSameFileOnly()
        {
            var first = Store();
            first.StoreCurrentDeviceId("d-1");
            first.StoreUserSession("pool", "user-1", Session("1"));

            // A second instance on the same name must read from storage, which shows the values
            // were persisted.
            var again = Store();
            string deviceId, username;
            RallaniaCloudUserSession session;
            Assert.True(again.RetrieveCurrentDeviceId(out deviceId));
            Assert.Equal("d-1", deviceId);
            Assert.True(again.RetrieveUserSession("pool", out username, out session));
            Assert.Equal(new[] { "user-1", "id-1", "access-1", "refresh-1" }, new[] { username, session.IdToken, session.AccessToken, session.RefreshToken });
            // Converted to UTC before comparing, so only the instant has to survive the round
            // trip, not the DateTimeKind.
            Assert.Equal(new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc), session.ExpiresAt.Value.ToUniversalTime());

            // A store with another name sees nothing, so data is kept apart by name.
            Assert.False(Store("otherCache").RetrieveCurrentDeviceId(out deviceId));
        }

        [Fact]
        public void CredentialStore_ClearingASessionDeletesOnlyTheKeysStartingWithItsPrefix()
        {
            var store = Store();
            store.StoreCurrentDeviceId("d-1");
            store.StoreUserSession("pool", "user-1", Session("1"));
            store.StoreUserSession("pool2", "user-2", Session("2"));

            // pool2 begins with the same letters as pool yet must survive the clear, and so must
            // the device id.
            Assert.True(store.ClearUserSession("pool"));

            var again = Store();
            string value;
            RallaniaCloudUserSession session;
            Assert.False(again.RetrieveUserSession("pool", out value, out session));
            Assert.True(again.RetrieveUserSession("pool2", out value, out session));
            Assert.Equal("id-2", session.IdToken);
            Assert.True(again.RetrieveCurrentDeviceId(out value));
        }

        [Fact]
        public void DeviceInfoProvider_ReportsTheManifestsBuildNumberPackageAndLabel()
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;

            var device = new DeviceInfoProvider();

            // versionCode and label are read in the android namespace, while package is a plain
            // attribute.
            Assert.Equal((string)manifest.Attribute(android + "versionCode"), device.ApplicationBuildVersion);
            Assert.Equal((string)manifest.Attribute("package"), device.ApplicationIdentifier);
            Assert.Equal((string)manifest.Element("application").Attribute(android + "label"), device.ApplicationName);
            Assert.Equal("android", device.DeviceType);
        }
    }
}
