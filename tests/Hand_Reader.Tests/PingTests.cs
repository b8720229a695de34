using System;
using Xunit;

namespace Hand_Reader.Tests
{
    public class PingTests : IDisposable
    {
        private readonly ReaderStandIn reader = new ReaderStandIn("127.0.0.2");

        [Fact]
        public void PingAnswersFromTheReaderAndNoAnswerWithoutOneOrAtAnotherAddress()
        {
            Assert.Equal(3, reader.Run("PING", reader.IP));
            Assert.True((bool)reader.Response()["Success"]);

            Assert.Equal(255, reader.Run("PING", "127.0.0.3"));
            Assert.Equal("NO_ANSWER", (string)reader.Response("127.0.0.3")["ReturnState"]);

            Assert.Equal(255, reader.Run("PING", reader.IP + "&1"));
        }

        [Fact]
        public void WithoutAnAddressTheHelpIsShown()
        {
            // Both the command without an address and no arguments at all must print the usage
            // text.
            reader.Run("PING");
            Assert.Contains("Usage:", reader.Printed);
            reader.Run();
            Assert.Contains("Usage:", reader.Printed);
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
