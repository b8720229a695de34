/*
 * Tests OPEN_DOOR, which must turn the lock output on before it turns it off and must reject a
 * time that is not a number. It also tests ReaderManger: its template and user calls give 0 before
 * Connect and work after it, and LockDoor leaves the lock output off.
 */
using System;
using RecogSys.RdrAccess;
using Xunit;

namespace Hand_Reader.Tests
{
    public class DoorTests : IDisposable
    {
        private readonly ReaderStandIn reader = new ReaderStandIn("127.0.0.9");

        [Fact]
        public void OpenDoorTurnsTheLockOutputOnThenOffAndWantsANumber()
        {
            Assert.Equal(13, reader.Run("OPEN_DOOR", "100", reader.IP));
            Assert.True(reader.Saw("Lock output off"));
            int on = reader.Lines().IndexOf("Lock output on");
            // IndexOf gives -1 when a line is missing, so the range check needs "on" present and
            // before "off".
            Assert.InRange(on, 0, reader.Lines().IndexOf("Lock output off") - 1);

            // A time that is not a number gives 252.
            Assert.Equal(252, reader.Run("OPEN_DOOR", "soon", reader.IP));
        }

        [Fact]
        public void ReaderMangerGetsTheTemplateAndLocksTheDoorOnceConnected()
        {
            Assert.Equal(0, reader.Run("ENROLL_USER", "8001", "1,2,3,4,5,6,7,8,9", reader.IP));
            ReaderManger manager = new ReaderManger(reader.IP);
            byte[] template = new byte[9];
            // Before Connect, both calls give 0.
            Assert.Equal(0, manager.GetTemplate("8001", ref template));
            Assert.Equal(0, manager.AddNewUser("8002"));
            Assert.Equal(1, manager.Connect());
            Assert.Equal(1, manager.GetTemplate("8001", ref template));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 }, template);

            manager.reader.CmdOutputControl(RSI_OUTPUT_STATE.RSI_OUT_LOCK);
            manager.LockDoor();
            Assert.Equal(1, manager.UpdateReaderStatus());
            // In ReaderSim only RSI_OUT_LOCK sets lock_st to 1. Reading 0 here shows LockDoor
            // turned the output back off after the direct lock above.
            Assert.Equal(0, manager.GetStatus().lock_st);
            manager.Dispose();
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
