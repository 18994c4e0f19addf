/*
 * Integration tests that drive the shared company database through the CoConnection singleton and
 * check the results with direct single-value SQL reads. The workflow test seeds queue rows with
 * raw inserts, then checks queue lookup, forward and backward links, and dequeue. The "Company"
 * collection keeps xUnit from running these tests in parallel with others in that collection.
 */
using DG.DB;
using DG.EA.BL;
using DG.Exceptions;
using Xunit;

namespace DG.EA.Tests {
    [Collection("Company")]
    public class TMTests {
        static CoTM TM => CoConnection.Instance.TM;

        [Fact]
        public void DeviceTypesAndAgentDevices() {
            CoTMDeviceType dt = TM.CreateDeviceType();
            dt.Description = "SMS-T"; dt.Address = "@sms.example.com"; dt.CheckMaxLength = true; dt.MaxMessageLength = 160; dt.Active = true;
            int id = TM.InsertDeviceType(dt);
            Assert.Equal(160, Connection.GetSingleDBValueInt("MaxMessageLength", "TMDeviceTypes", "DeviceTypeID = " + id));

            CoShAgent agent = CoConnection.Instance.SH.CreateAgent();
            agent.AgentNumber = "TM-AG1"; agent.LastName = "Tech"; agent.FirstName = "Terry"; agent.Active = true;
            agent.Devices.Add(new CoTMDevice { Description = "Phone", DeviceTypeID = id, Identification = "5550100", DefaultDevice = true });
            agent.Save();

            // The device type changes after the agent is saved, so the loaded device must report
            // the type's current description.
            dt.Description = "Text message"; dt.MaxMessageLength = 140;
            TM.UpdateDeviceType(id, dt);
            CoShAgent loaded = CoConnection.Instance.SH.CreateAgent();
            Assert.True(loaded.Load(agent.AgentID));
            Assert.Equal((1, "5550100", "Text message"), (loaded.Devices.Count, loaded.Devices[0].Identification, loaded.Devices[0].DeviceTypeDescription));
            // The update left CheckMaxLength unchanged, so it must still read true.
            Assert.True(Connection.GetSingleDBValueBool("CheckMaxLength", "TMDeviceTypes", "DeviceTypeID = " + id));

            TM.DeleteDeviceType(id);
            Assert.Equal(0, Connection.GetSingleDBValueNZInt("COUNT(*)", "TMDeviceTypes", "DeviceTypeID = " + id));
        }

        [Fact]
        public void InsertedDeviceTypeGetsItsOwnIDWhenDescriptionsRepeat() {
            CoTMDeviceType dt = TM.CreateDeviceType();
            dt.Description = "Pager-T"; dt.MaxMessageLength = 80; dt.Active = true;
            int first = TM.InsertDeviceType(dt);
            // The same object is inserted again with the same description, and the second insert
            // must create a separate row.
            dt.MaxMessageLength = 120;
            int second = TM.InsertDeviceType(dt);
            Assert.NotEqual(first, second);
            Assert.Equal(120, Connection.GetSingleDBValueInt("MaxMessageLength", "TMDeviceTypes", "DeviceTypeID = " + second));
        }

        [Fact]
        public void WorkflowQueueDequeues() {
            // Only 9001 names a next queue, so 9002's PreviousQueueID of 9001 must come from that
            // forward link.
            Connection.Execute("INSERT INTO CoQueues (ID, TextID, Description, NextQueueID) VALUES (9001, 'NEW', 'New orders', 9002)");
            Connection.Execute("INSERT INTO CoQueues (ID, TextID, Description) VALUES (9002, 'DONE', 'Done')");
            Connection.Execute("INSERT INTO CoQueueDetails (QueueID, ObjectID) VALUES (9001, 77)");
            CoQueues queues = CoConnection.Instance.WF.Queues;
            CoQueue q = queues[9001];
            Assert.Equal(("NEW", 9002, 77), (q.TextID, q.NextQueueID, q[77]));
            Assert.Equal(9001, queues[9002].PreviousQueueID);
            Assert.True(q.Dequeue(77));
            // After dequeue, the queue indexer gives 0 for the missing object.
            Assert.Equal(0, q[77]);
            // A second dequeue of the same object throws instead of returning false.
            Assert.Throws<InformationalException>(() => q.Dequeue(77));
            Assert.Null(queues[9003]);
        }
    }
}
