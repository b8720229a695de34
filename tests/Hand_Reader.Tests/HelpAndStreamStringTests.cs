using System.IO;
using System.Reflection;
using Xunit;

namespace Hand_Reader.Tests
{
    public class HelpAndStreamStringTests
    {
        /// <summary>
        /// HELP waits on Console.ReadKey, which a test can't answer, so its text is read through
        /// the program's own Get_HELP_FILE and embedded resource.
        /// </summary>
        [Fact]
        public void HelpGivesTheCommandsTextOrTheErrorText()
        {
            MethodInfo help = typeof(ReaderManger).Assembly.GetType("Hand_Reader.Program").GetMethod("Get_HELP_FILE", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Contains("OPEN_DOOR ms IP", (string)help.Invoke(null, new object[] { "OPEN_DOOR" }));
            Assert.Contains("Unknown command", (string)help.Invoke(null, new object[] { "NO_SUCH_COMMAND" }));
        }

        [Fact]
        public void StreamStringReadsBackWhatItWroteAndCountsWhatItSent()
        {
            MemoryStream stream = new MemoryStream();
            StreamString strings = new StreamString(stream);
            Assert.Equal(14, strings.WriteString("hand ü"));
            Assert.Equal(65537, strings.WriteString(new string('x', 40000)));
            stream.Position = 0;
            Assert.Equal("hand ü", strings.ReadString());
        }
    }
}
