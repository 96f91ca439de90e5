/*
 * Checks the HTTP requests that the models build for themselves. A model without CreatedAt is
 * posted to its collection, and one with CreatedAt is put, fetched or deleted at its own resource.
 * Path templates keep {n} placeholders, and their values come separately in PathParameters, where
 * the current user appears as "me". The last test sets the static UserModel.Me, so it must clear
 * it again for the other tests.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ElnoRex.Common.Models;
using Xunit;

namespace ElnoRex.Tests.App
{
    public class BaseModelTests
    {
        /// <summary>
        /// Only needs to be set: the tests take a set CreatedAt to mean that the model was already
        /// saved.
        /// </summary>
        static readonly DateTime Saved = new DateTime(2024, 6, 1, 12, 0, 0, DateTimeKind.Utc);

        [Fact]
        public async Task NewModel_IsPostedToItsCollectionWithItselfAsBody()
        {
            var user = new UserModel { Email = "ann@example.org", FirstName = "Ann" };

            var request = await user.GetSaveRequestAsync();

            Assert.Equal(HttpMethod.Post, request.HttpMethod);
            Assert.Equal("/users", request.Path);
            Assert.Null(request.PathParameters);
            var body = Encoding.UTF8.GetString(request.Content);
            Assert.Contains("\"firstName\":\"Ann\"", body);
            // The model's ResourceId must stay out of the serialised body, while its data fields
            // go in under camel-case names.
            Assert.DoesNotContain("ResourceId", body);
        }

        [Fact]
        public async Task SavedModel_IsPutToItsResourceAfterTheCollectionParameters()
        {
            var performance = new PerformanceModel { EventId = "e1", PerformanceId = "p1", CreatedAt = Saved };
            var fresh = new PerformanceModel { EventId = "e1", PerformanceId = "p2" };

            var request = await performance.GetSaveRequestAsync();
            var freshRequest = await fresh.GetSaveRequestAsync();

            Assert.Equal(HttpMethod.Put, request.HttpMethod);
            Assert.Equal("/users/{0}/events/{1}/performances/{2}", request.Path);
            // The user slot holds "me" even though the performance has no user id set; "e1" and
            // "p1" fill the other two placeholders.
            Assert.Equal(new[] { "me", "e1", "p1" }, request.PathParameters);
            // The same type without CreatedAt counts as new, so it goes to the collection path
            // with one parameter fewer.
            Assert.Equal(HttpMethod.Post, freshRequest.HttpMethod);
            Assert.Equal("/users/{0}/events/{1}/performances", freshRequest.Path);
            Assert.Equal(new[] { "me", "e1" }, freshRequest.PathParameters);
        }

        [Fact]
        public void FetchAndDelete_AddressTheResource()
        {
            var eventModel = new EventModel { EventId = "e1", CreatedAt = Saved };

            var fetch = eventModel.GetFetchRequest();
            var delete = eventModel.GetDeleteRequest();

            Assert.Equal(HttpMethod.Get, fetch.HttpMethod);
            Assert.Equal("/users/{0}/events/{1}", fetch.Path);
            Assert.Equal(new[] { "me", "e1" }, fetch.PathParameters);
            Assert.Equal(HttpMethod.Delete, delete.HttpMethod);
            // Fetch and delete share path and parameters and differ only in the HTTP method.
            Assert.Equal(fetch.Path, delete.Path);
            Assert.Equal(fetch.PathParameters, delete.PathParameters);
        }

        [Fact]
        public void UserPaths_NameTheCurrentUserMe()
        {
            // UserModel.Me is static and shared by all tests, so finally resets it even when an
            // assertion fails.
            try
            {
                UserModel.Me = new UserModel { UserId = "u1" };

                Assert.Equal(new[] { "me" }, new UserModel { UserId = "u1" }.GetFetchRequest().PathParameters);
                // The match is by UserId, not by instance: a new model with id u1 becomes "me",
                // while u2 stays literal.
                Assert.Equal(new[] { "u2" }, new UserModel { UserId = "u2" }.GetFetchRequest().PathParameters);
                // The arguments are user id, then event id, so ("u1", "e1") becomes ["me", "e1"]
                // while Me is u1.
                var details = new EventUserDetailsModel("u1", "e1").GetFetchRequest();
                Assert.Equal("/users/{0}/events/{1}/details", details.Path);
                Assert.Equal(new[] { "me", "e1" }, details.PathParameters);
            }
            finally
            {
                UserModel.ResetCurrentUser();
            }
        }
    }
}
