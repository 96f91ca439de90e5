/*
 * Checks how EventModel arranges performances into headed groups for a list. Consecutive
 * performances share a group while their day and stage stay the same, and each group shows the
 * date as its name and the stage as its short name. Pages added later extend the last group only
 * when they match it, and ReplacePerformances starts over. ReplacePerformance swaps one item in
 * place and reports whether its grouping still holds. Helpers build one-hour UTC performances and
 * format the expected header from the local start time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElnoRex.Common.Models;
using Xunit;

namespace ElnoRex.Tests.App
{
    public class EventModelTests
    {
        /// <summary>
        /// Builds a one-hour performance that starts at the given UTC day and hour on the given
        /// stage; a null stage stays null.
        /// </summary>
        static PerformanceModel Performance(string id, int day, int hour, string stage)
        {
            var start = new DateTime(2024, 6, day, hour, 0, 0, DateTimeKind.Utc);
            return new PerformanceModel { PerformanceId = id, StartDateTime = start, EndDateTime = start.AddHours(1), StageName = stage };
        }

        /// <summary>
        /// The expected group header is the local start date as day, full month name and year,
        /// formatted in the current culture.
        /// </summary>
        static string Day(PerformanceModel performance)
        {
            return string.Format("{0:dd MMMM yyyy}", performance.LocalStartDateTime);
        }

        [Fact]
        public void AddPerformances_GroupsConsecutivePerformancesByDayAndStage()
        {
            var model = new EventModel();
            var a1 = Performance("a1", 1, 12, "Main");
            var a2 = Performance("a2", 1, 14, "Main");
            var b1 = Performance("b1", 1, 15, "Tent");
            var c1 = Performance("c1", 2, 12, null);
            var c2 = Performance("c2", 2, 13, null);
            var d1 = Performance("d1", 3, 12, "  ");

            // Six items give four groups: a1 and a2 share day 1 on Main, b1 switches to Tent, c1
            // and c2 share day 2 with no stage, and d1 starts day 3.
            model.AddPerformances(new List<PerformanceModel> { a1, a2, b1, c1, c2, d1 });

            var groups = model.GroupedPerformances;
            Assert.Equal(4, groups.Count);
            Assert.Equal(new[] { a1, a2 }, groups[0]);
            Assert.Equal(Day(a1), groups[0].GroupName);
            Assert.Equal("Main", groups[0].GroupShortName);
            Assert.Equal(new[] { b1 }, groups[1]);
            Assert.Equal("Tent", groups[1].GroupShortName);
            // Without a stage name a group has only its date header; a blank name counts as none.
            Assert.Equal(new[] { c1, c2 }, groups[2]);
            Assert.Equal(Day(c1), groups[2].GroupName);
            Assert.False(groups[2].HasGroupShortName);
            Assert.Equal(new[] { d1 }, groups[3]);
            Assert.False(groups[3].HasGroupShortName);
        }

        [Fact]
        public void AddPerformances_NextPageContinuesTheLastGroupOnlyForTheSameDayAndStage()
        {
            var model = new EventModel();
            var a1 = Performance("a1", 1, 12, "Main");
            var a2 = Performance("a2", 1, 14, "Main");
            var a3 = Performance("a3", 2, 14, "Main");

            // The two calls act as pages: a2 joins a1's group because day and stage match, while
            // a3 on day 2 opens a new group.
            model.AddPerformances(new List<PerformanceModel> { a1 });
            model.AddPerformances(new List<PerformanceModel> { a2, a3 });

            Assert.Equal(2, model.GroupedPerformances.Count);
            Assert.Equal(new[] { a1, a2 }, model.GroupedPerformances[0]);
            Assert.Equal(new[] { a3 }, model.GroupedPerformances[1]);
        }

        [Fact]
        public void ReplacePerformances_DropsThePreviousGroups()
        {
            var model = new EventModel();
            model.AddPerformances(new List<PerformanceModel> { Performance("a1", 1, 12, "Main"), Performance("b1", 2, 12, "Tent") });
            var fresh = Performance("a1", 1, 12, "Main");

            // Every earlier group is dropped, and the one left holds the new instance itself, not
            // the equal-looking earlier one.
            model.ReplacePerformances(new List<PerformanceModel> { fresh });

            Assert.Single(model.GroupedPerformances);
            Assert.Same(fresh, model.GroupedPerformances[0].Single());
        }

        [Theory]
        [InlineData(0, null, true)]
        [InlineData(1, null, false)]
        [InlineData(0, "Tent", false)]
        public void ReplacePerformance_SwapsInPlaceAndTellsWhetherTheGroupingStillHolds(int hoursLater, string otherStage, bool expected)
        {
            var model = new EventModel();
            var old = Performance("a1", 1, 12, "Main");
            var other = Performance("a2", 1, 14, "Main");
            model.AddPerformances(new List<PerformanceModel> { old, other });
            var updated = Performance("a1", 1, 12 + hoursLater, otherStage ?? "Main");

            Assert.Equal(expected, model.ReplacePerformance(old, updated));
            // In every row, updated takes old's place ahead of other in the one group, even when
            // the method returns false.
            Assert.Equal(new[] { updated, other }, model.GroupedPerformances.Single());
        }

        [Fact]
        public void ReplacePerformance_UnknownPerformanceChangesNothing()
        {
            var model = new EventModel();
            var known = Performance("a1", 1, 12, "Main");
            model.AddPerformances(new List<PerformanceModel> { known });

            // A performance that is not in the model returns false and leaves the group alone,
            // even with a matching day and stage.
            Assert.False(model.ReplacePerformance(Performance("x", 1, 12, "Main"), Performance("y", 1, 12, "Main")));
            Assert.Same(known, model.GroupedPerformances.Single().Single());
        }
    }
}
