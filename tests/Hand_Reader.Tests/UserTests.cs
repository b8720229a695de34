using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Hand_Reader.Tests
{
    public class UserTests : IDisposable
    {
        private readonly ReaderStandIn reader = new ReaderStandIn("127.0.0.6");

        [Fact]
        public void EnrollUserStoresTheRecordAndRefusesABadTemplate()
        {
            Assert.Equal(0, reader.Run("ENROLL_USER", "1001", "A,B,C", reader.IP));
            // The stored template is padded with zeros to nine values, so the three values A,B,C
            // come back followed by six zeros.
            Assert.Equal("A,B,C,0,0,0,0,0,0", (string)reader.StoredUser("1001")["TemplateVector"]);

            // A template holding XZ makes the whole enrollment fail with 252.
            Assert.Equal(252, reader.Run("ENROLL_USER", "1002", "A,XZ", reader.IP));
        }

        [Fact]
        public void EnrollUserFileStoresEachUserAndWantsAPath()
        {
            string users = Path.Combine(reader.Folder, "users.json");
            // The JSON array holds the same fields that GET_USER writes back.
            File.WriteAllText(users, "[{\"ID\":\"2001\",\"TemplateVector\":\"1,2\",\"EnumAuth\":1,\"RejectThreshold\":90,\"TimeZone\":0},"
                + "{\"ID\":\"2002\",\"TemplateVector\":\"3,4\",\"EnumAuth\":0,\"RejectThreshold\":100,\"TimeZone\":0}]");
            Assert.Equal(6, reader.Run("ENROLL_USER_FILE", users, reader.IP));
            Assert.Contains("the user 2002 was enrolled", (string)reader.Response()["ExtraInfo"]);
            Assert.Equal("1,2,0,0,0,0,0,0,0", (string)reader.StoredUser("2001")["TemplateVector"]);
            Assert.Equal("3,4,0,0,0,0,0,0,0", (string)reader.StoredUser("2002")["TemplateVector"]);

            // Leaving out the file path gives the same 252 as a refused template.
            Assert.Equal(252, reader.Run("ENROLL_USER_FILE", reader.IP));
        }

        [Fact]
        public void GetUserWritesTheStoredRecordAndKnowsNoStranger()
        {
            // The two values between the template and the address become RejectThreshold 150 and
            // EnumAuth 2, as the checks below read back.
            Assert.Equal(0, reader.Run("ENROLL_USER", "3001", "1F,2E,3D", "150", "2", reader.IP));
            JObject user = reader.StoredUser("3001");
            Assert.Equal("3001", (string)user["ID"]);
            Assert.Equal("1F,2E,3D,0,0,0,0,0,0", (string)user["TemplateVector"]);
            Assert.Equal(150, (int)user["RejectThreshold"]);
            Assert.Equal(2, (int)user["EnumAuth"]);

            // An unknown ID gives 254, and no output file is created.
            Assert.Equal(254, reader.Run("GET_USER", "3999", "stranger.json", reader.IP));
            Assert.False(File.Exists(Path.Combine(reader.Folder, "stranger.json")));
        }

        [Fact]
        public void DeleteUserRemovesTheUserOnce()
        {
            Assert.Equal(0, reader.Run("ENROLL_USER", "4001", "1,2", reader.IP));
            Assert.Equal(5, reader.Run("DELETE_USER", "4001", reader.IP));
            Assert.Equal(254, reader.Run("GET_USER", "4001", "gone.json", reader.IP));

            // A second delete of the same ID gives 253 rather than 5.
            Assert.Equal(253, reader.Run("DELETE_USER", "4001", reader.IP));
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
