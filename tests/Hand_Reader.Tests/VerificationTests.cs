using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Hand_Reader.Tests
{
    public class VerificationTests : IDisposable
    {
        private readonly ReaderStandIn reader = new ReaderStandIn("127.0.0.8");

        [Fact]
        public void GetLogWritesWhatTheReaderDid()
        {
            Assert.Equal(0, reader.Run("ENROLL_USER", "5001", "10,20,30", reader.IP));
            reader.PlaceHand("5001 10,20,31");
            Assert.True(reader.Saw("Verified"));
            Assert.Equal(5, reader.Run("DELETE_USER", "5001", reader.IP));

            Assert.Equal(2, reader.Run("GET_LOG", reader.IP));
            // GET_LOG writes a JSON array to Logs/Logs plus the address plus .log, with entries in
            // the order the actions happened.
            JArray log = JArray.Parse(File.ReadAllText(Path.Combine(reader.Folder, "Logs", "Logs" + reader.IP + ".log")));
            Assert.Equal(new[] { "USER_ENROLLED", "IDENTITY_VERIFIED", "USER_REMOVED" }, log.Select(entry => (string)entry["Type"]));
            Assert.All(log, entry => Assert.Equal("5001", (string)entry["Operand"]));
            Assert.All(log, entry => Assert.Equal(DateTime.Now.Year, ((DateTime)entry["Timestemp"]).Year));
        }

        [Fact]
        public void ApproveAddsARowForAScoreBelow500Only()
        {
            string approve = Path.Combine(reader.Folder, "approve.csv");
            Assert.Equal(0, reader.Run("ENROLL_USER", "6001", "10,20,30", reader.IP));
            reader.PlaceHand("6001 10,20,31");
            Assert.True(reader.Saw("Verified"));
            // Without a gate name the run fails with 252.
            Assert.Equal(252, reader.Run("SERVER", "APPROVE", reader.IP));
            Assert.Equal(14, reader.Run("SERVER", "APPROVE", "Gate1", reader.IP));
            // The first line of approve.csv comes before the row, and the row ends with the
            // address, the gate, the user and Approved.
            Assert.EndsWith("," + reader.IP + ",Gate1,6001,Approved", File.ReadAllLines(approve)[1]);

            // The denied verification adds no row, so after the second run the file still has two
            // lines.
            reader.PlaceHand("6001 FF,FF,FF,FF");
            Assert.True(reader.Saw("Denied"));
            Assert.Equal(14, reader.Run("SERVER", "APPROVE", "Gate1", reader.IP));
            Assert.Equal(2, File.ReadAllLines(approve).Length);
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
