/*
 * Checks movement-order lists and track permissions through what they report. Orders appended to a
 * MovementOrderList are chained by predecessor ID. Copying a list gives new order objects with the
 * same links and settings. Permissions tell a deny on one track apart from the station-wide
 * checks.
 */
using System;
using System.Drawing;
using Common.Helpers;
using RenviRen.Infrastructure;
using RenviRen.MovementOrders;
using Xunit;

namespace Signals.Tests
{
    public class MovementOrderTests
    {
        [Fact]
        public void ChainLinksEachOrderToThePreviousOneAndUnlinksTheNewFirst()
        {
            MovementOrderList orders = new MovementOrderList();
            // The first constructor argument (5, 7, 9) is the ID the next order's PredecessorID
            // points to. The list sets the chain itself on AddLast, so the expected values are -1,
            // 5 and 7.
            orders.AddLast(new CallOrder(5, "4512", 99, "T1", "HGL", 5));
            orders.AddLast(new TurnaroundOrder(7, 42, "4512", "T2", "HGL", 7));
            orders.AddLast(new SwitchLockOrder(9, "4512", 42, "T3", "HGL", "GL1", "4513", 9));

            Assert.Equal(-1, orders.First.Value.PredecessorID);
            Assert.Equal(5, orders.First.Next.Value.PredecessorID);
            Assert.Equal(7, orders.Last.Value.PredecessorID);

            // Removing the head makes the turnaround order first, and its PredecessorID goes back
            // to -1, so no order points at one that has left the list.
            orders.RemoveFirst();

            Assert.Equal(MovementOrder.Kind.Turnaround, orders.First.Value.MovementKind);
            Assert.Equal(-1, orders.First.Value.PredecessorID);
        }

        [Fact]
        public void CopiedListHoldsOwnOrdersWithTheSameLinks()
        {
            MovementOrderList orders = new MovementOrderList();
            TargetOrder target = new TargetOrder(3, "4512", -1, "", "HGL", 3);
            target.TargetTracks.Add("T5");
            orders.AddLast(target);
            SwitchLockOrder switchLock = new SwitchLockOrder(4, "4512", 3, "T3", "HGL", "GL1", "", 4);
            switchLock.OrderAction = SwitchLockOrder.Action.Unlock;
            orders.AddLast(switchLock);

            // The copy holds its own orders: adding T6 to the copy's target order leaves the
            // original with only T5. The switch-lock order keeps its predecessor 3 and its Unlock
            // action.
            MovementOrderList copy = new MovementOrderList(orders);
            ((TargetOrder)copy.First.Value).TargetTracks.Add("T6");

            Assert.NotSame(target, copy.First.Value);
            Assert.Equal(3, copy.Last.Value.PredecessorID);
            Assert.Equal(SwitchLockOrder.Action.Unlock, ((SwitchLockOrder)copy.Last.Value).OrderAction);
            Assert.Single(target.TargetTracks);
            // Has tells whether any order of the given kind is in the list.
            Assert.True(copy.Has(MovementOrder.Kind.SwitchLock));
            Assert.False(copy.Has(MovementOrder.Kind.Couple));
        }

        [Fact]
        public void DenyOnOneTrackKeepsTheStationAllowedButNotAllowedAll()
        {
            // simTimer is static, so every Track built afterwards in the process shares this
            // clock.
            Track.simTimer = new SimTimer(new DateTime(2027, 3, 29, 6, 0, 0), 1000, 1);
            Track t1 = new Track(new Point(0, 0), Track.Type.Interior, 300, 40, null, null, "T1", null, null, RenviRen.Direction.Neutral, null, null);
            Track t2 = new Track(new Point(1, 0), Track.Type.Interior, 300, 40, null, null, "T2", null, null, RenviRen.Direction.Neutral, null, null);
            Permissions permissions = new Permissions();
            // T1 gets an explicit Deny for Couple, while T2 is set with no kind or value, and the
            // test expects T2 to allow Couple.
            permissions.Set("HGL", t1, MovementOrder.Kind.Couple, Permissions.Value.Deny);
            permissions.Set("HGL", t2);

            Assert.False(permissions.Allowed("HGL", t1, MovementOrder.Kind.Couple));
            // Allowed without a track holds when any track of the station allows the kind, as T2
            // does. AllowedAll needs every track, so T1's deny fails it for Couple but not for
            // Uncouple. The station "ASD" has no entries and is allowed nothing.
            Assert.True(permissions.Allowed("HGL", MovementOrder.Kind.Couple));
            Assert.False(permissions.AllowedAll("HGL", MovementOrder.Kind.Couple));
            Assert.True(permissions.AllowedAll("HGL", MovementOrder.Kind.Uncouple));
            Assert.False(permissions.Allowed("ASD", MovementOrder.Kind.Couple));
        }
    }
}
