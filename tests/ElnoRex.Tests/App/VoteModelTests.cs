/*
 * Checks VoteModel.Summary, which joins the event, performer and song names that are present with
 * ", " and keeps the text from its first read, so a name set later does not show.
 */
using ElnoRex.Common.Models;
using Xunit;

namespace ElnoRex.Tests.App
{
    public class VoteModelTests
    {
        [Theory]
        [InlineData("Fest", "Band", "Hey", "Fest, Band, Hey")]
        [InlineData("Fest", null, "Hey", "Fest, Hey")]
        [InlineData(null, "Band", null, "Band")]
        [InlineData(null, null, "Hey", "Hey")]
        [InlineData(null, null, null, "")]
        public void Summary_JoinsThePresentNames(string eventName, string performerName, string songTitle, string expected)
        {
            var vote = new VoteModel { EventName = eventName, PerformerName = performerName, SongTitle = songTitle };

            Assert.Equal(expected, vote.Summary);
        }

        [Fact]
        public void Summary_IsKeptFromTheFirstRead()
        {
            var vote = new VoteModel { EventName = "Fest" };
            var first = vote.Summary;

            vote.SongTitle = "Hey";

            Assert.Equal("Fest", first);
            Assert.Equal("Fest", vote.Summary);
        }
    }
}
