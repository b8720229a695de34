using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Hand_Reader.Tests
{
    public class AddUserTests : IDisposable
    {
        // The reader holds one user.
        private readonly ReaderStandIn reader = new ReaderStandIn("127.0.0.7", 1);

        [Fact]
        public async Task AddUserStoresTheHandPlacedOnTheReader()
        {
            // ADD_USER blocks while it waits for a hand, so it runs on another task and the test
            // drives the reader meanwhile.
            Task<int> run = Task.Run(() => reader.Run("ADD_USER", "7001", "120", "1", reader.IP));
            // Waiting for CmdEnrollUser matters: in ReaderSim a hand placed while not enrolling is
            // checked against a stored user instead of completing the enrolment.
            Assert.True(reader.Saw("CmdEnrollUser"));
            reader.PlaceHand("7001 5,6,7");
            Assert.Equal(10, await run);

            JObject user = reader.StoredUser("7001");
            // ReaderSim fills a nine-byte template from the values given and leaves the rest zero,
            // so "5,6,7" is stored as 5,6,7 followed by six zeros.
            Assert.Equal("5,6,7,0,0,0,0,0,0", (string)user["TemplateVector"]);
            Assert.Equal(120, (int)user["RejectThreshold"]);
        }

        [Fact]
        public void AddUserWithoutAHandFailsAndStoresNothing()
        {
            Assert.Equal(253, reader.Run("ADD_USER", "7002", "120", "1", reader.IP));
            Assert.Equal("the user 7002 not enrolled", (string)reader.Response()["ExtraInfo"]);
            // 254 from GET_USER shows that the failed ADD_USER stored no record for 7002.
            Assert.Equal(254, reader.Run("GET_USER", "7002", "user.json", reader.IP));
        }

        [Fact]
        public async Task AddUserFailsWhenTheReaderRefusesToStoreTheHand()
        {
            // This takes the reader's only slot, so the next new ID finds the store at capacity.
            Assert.Equal(0, reader.Run("ENROLL_USER", "7003", "1,2", reader.IP));
            Task<int> run = Task.Run(() => reader.Run("ADD_USER", "7004", "120", "1", reader.IP));
            Assert.True(reader.Saw("CmdEnrollUser"));
            reader.PlaceHand("7004 5,6,7");
            Assert.Equal(253, await run);
            // ReaderSim prints this when CmdPutUserRecord meets a new ID and its user count has
            // reached capacity.
            Assert.True(reader.Saw("User memory full"));
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
