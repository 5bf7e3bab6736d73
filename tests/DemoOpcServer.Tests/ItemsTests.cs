/*
 * Checks how DemoOpcServer builds its item tree from DemoOpcServer.xml and how OnStart replays
 * item values into events and leaf values. Each test uses either the shipped file or its own
 * content through ServerXml, which puts the shipped file back on dispose. The replay goes on after
 * OnStart returns, so tests wait on the collected events or poll with SpinWait, both bounded by
 * Framework.Timeout, and each test that calls OnStart ends with OnStop. Leaves are compared as
 * "qualified name:hierarchy:detector type" strings.
 */
using System.Collections.Concurrent;
using System.Threading;
using Bosch.BIS.CommonRequirementsInterfaces;
using OpcServerFramework;
using Xunit;

namespace DemoOpcServer.Tests
{
    public class ItemsTests
    {
        /// <summary>
        /// The type an item is expected to get when it names none, names an empty one or names one
        /// that is not registered.
        /// </summary>
        const string Default = "default detector type";
        /// <summary>
        /// Two leaves under node a that the replay tests write to: a.x receives numbers and a.t
        /// text.
        /// </summary>
        const string Items = "<DaItems><DaItem Path='a.x'/><DaItem Path='a.t'/></DaItems>";

        [Fact]
        public void CreateItems_BuildsTheTreeOfTheShippedFile()
        {
            DemoOpcServer server = Framework.CreateServer();

            // Hierarchy 4 is Plant. Framework.Leaves lists the leaves of child nodes before a
            // node's own leaves, which puts the root leaf Status last.
            Assert.Equal(new[] { "Plant.Line1.Station1.Pressure:4:" + Default, "Plant.Line1.Station1.Temperature:4:" + Default,
                "Plant.Line2.Robot.State:2:" + Default, "Status:4:" + Default }, Framework.Leaves(server.CombiNode));
        }

        [Fact]
        public void CreateItems_GivesTheNamedDetectorTypeElseTheDefaultAndSkipsItemsWithoutPath()
        {
            // The item without Path is skipped, and both the empty DetectorType and the
            // unregistered 'None' fall back to the default. The expected leaves come in name
            // order, not file order.
            using (new ServerXml("<DaItems><DaItem Path='a.named' DetectorType='Other'/><DaItem Path='a.empty' DetectorType=''/>"
                + "<DaItem Path='a.unknown' DetectorType='None'/><DaItem DetectorType='Other'/></DaItems>"))
            {
                DemoOpcServer server = new DemoOpcServer();
                server.CreateDetectorTypes();
                // Registered after CreateDetectorTypes and before CreateItems, so that CreateItems
                // finds 'Other' by name.
                server.CmdItem.CreateNewDetectorType("Other");
                server.CreateEventSpace();
                server.CreateItems();

                Assert.Equal(new[] { "a.empty:4:" + Default, "a.named:4:Other", "a.unknown:4:" + Default }, Framework.Leaves(server.CombiNode));
            }
        }

        [Fact]
        public void CreateItems_LowersTheHierarchyForEachSingleChildParentDownToDevice()
        {
            // The expected values fit this rule: count the single-child parents directly above a
            // leaf, going up until a parent with more than one child. For x.y.z that is y and x,
            // so 4 drops to 2. For d.e.f.g.h.d it is five, so the level stops at Device, 1. a.a1
            // and r sit under parents with several children and stay at 4.
            using (new ServerXml("<DaItems><DaItem Path='a.a1'/><DaItem Path='a.a2'/><DaItem Path='x.y.z'/><DaItem Path='b.c.c2'/>"
                + "<DaItem Path='b.c.c1'/><DaItem Path='d.e.f.g.h.d'/><DaItem Path='r'/></DaItems>"))
            {
                DemoOpcServer server = Framework.CreateServer();

                // b.c.c1 is added first and gets 2; its sibling b.c.c2 raises it to 4.
                Assert.Equal(new[] { "a.a1:4:" + Default, "a.a2:4:" + Default, "b.c.c1:4:" + Default, "b.c.c2:4:" + Default,
                    "d.e.f.g.h.d:1:" + Default, "x.y.z:2:" + Default, "r:4:" + Default }, Framework.Leaves(server.CombiNode));
            }
        }

        [Fact]
        public void OnStart_ReplaysTheShippedValues()
        {
            DemoOpcServer server = Framework.CreateServer();
            BlockingCollection<IAeEvent> events = Framework.Events(server);
            server.OnStart();
            try
            {
                IAeEvent aeEvent;
                // The first event of the shipped replay is for Temperature in the default
                // category, with the replayed value 20 as its state.
                Assert.True(events.TryTake(out aeEvent, Framework.Timeout));
                Assert.Equal("default category", aeEvent.Category.Name);
                Assert.Equal("Plant.Line1.Station1.Temperature", aeEvent.Leaf.QualifiedName);
                Assert.Equal((BisState)20, aeEvent.State);
                // Polled rather than read at once, since the replay may write the values after the
                // event has arrived.
                Assert.True(SpinWait.SpinUntil(() => aeEvent.Leaf.Value == "20", Framework.Timeout));
                Assert.True(SpinWait.SpinUntil(() => server.GetDaItem("Status").Value == "Starting", Framework.Timeout));
            }
            finally
            {
                // In finally so the replay is stopped even when an assertion above fails.
                server.OnStop();
            }
        }

        [Fact]
        public void OnStart_LoopsInFileOrderUntilOnStop()
        {
            using (new ServerXml(Items + "<DaItemValues Delay='20' Loop='true'><DaItemValue Path='a.x' Value='1'/><DaItemValue Path='a.x' Value='2'/></DaItemValues>"))
            {
                DemoOpcServer server = Framework.CreateServer();
                BlockingCollection<IAeEvent> events = Framework.Events(server);
                server.OnStart();

                // With Loop='true' the two steps repeat in file order, giving states 1, 2, 1, 2.
                foreach (ulong state in new ulong[] { 1, 2, 1, 2 })
                {
                    IAeEvent aeEvent;
                    Assert.True(events.TryTake(out aeEvent, Framework.Timeout));
                    Assert.Equal((BisState)state, aeEvent.State);
                }

                server.OnStop();
                // The sleep lets a step already under way finish and the drain empties what
                // arrived; then 300 ms without an event shows the loop has stopped.
                Thread.Sleep(100);
                while (events.TryTake(out _))
                {
                }
                Assert.False(events.TryTake(out _, 300));
            }
        }

        [Fact]
        public void OnStart_WritesTextWithoutEventLeavesOutStepsWithoutValueAndStopsAfterTheLastWithoutLoop()
        {
            // Loop='yes' does not count as looping, so the steps play once. The step without Value
            // leaves a.t at 'on', which is written without an event. The step for b.none, which
            // names no item, raises no event. So the only event is a.x with state 3.
            using (new ServerXml(Items + "<DaItemValues Delay='20' Loop='yes'><DaItemValue Path='a.t' Value='on'/><DaItemValue Path='a.t'/>"
                + "<DaItemValue Path='b.none' Value='7'/><DaItemValue Path='a.x' Value='3'/></DaItemValues>"))
            {
                DemoOpcServer server = Framework.CreateServer();
                BlockingCollection<IAeEvent> events = Framework.Events(server);
                server.OnStart();

                IAeEvent aeEvent;
                Assert.True(events.TryTake(out aeEvent, Framework.Timeout));
                Assert.Equal("a.x", aeEvent.Leaf.QualifiedName);
                Assert.Equal((BisState)3, aeEvent.State);
                Assert.True(SpinWait.SpinUntil(() => server.GetDaItem("a.t").Value == "on", Framework.Timeout));
                Assert.False(events.TryTake(out _, 300));
                server.OnStop();
            }
        }

        [Fact]
        public void OnStart_NeverPlaysAMissingUnparseableOrZeroDelay()
        {
            // Only the last block, with Delay 20 and no loop, plays. A missing Delay, 'soon' and 0
            // each keep their block from running, so a.x is never written and no event fires,
            // while a.t ends as 'done'.
            using (new ServerXml(Items + "<DaItemValues Loop='true'><DaItemValue Path='a.x' Value='1'/></DaItemValues>"
                + "<DaItemValues Delay='soon' Loop='true'><DaItemValue Path='a.x' Value='2'/></DaItemValues>"
                + "<DaItemValues Delay='0' Loop='true'><DaItemValue Path='a.x' Value='3'/></DaItemValues>"
                + "<DaItemValues Delay='20'><DaItemValue Path='a.t' Value='done'/></DaItemValues>"))
            {
                DemoOpcServer server = Framework.CreateServer();
                BlockingCollection<IAeEvent> events = Framework.Events(server);
                server.OnStart();

                Assert.True(SpinWait.SpinUntil(() => server.GetDaItem("a.t").Value == "done", Framework.Timeout));
                Assert.False(events.TryTake(out _, 300));
                Assert.Null(server.GetDaItem("a.x").Value);
                server.OnStop();
            }
        }
    }
}
