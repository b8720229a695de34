/*
 * Checks the messages the program sends over the pipe HandReader-IP. Reader commands are framed by
 * Pause and UnPause, and KILL_SERVER puts KILL between them. RESUME_SERVER sends only UnPause, and
 * a failed command still sends UnPause. The constructor starts a thread that accepts one client
 * after another, reads each connection to its end and adds the zero-separated messages to a shared
 * list. Messages polls that list. Dispose stops the thread with one last empty connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using Xunit;

namespace Hand_Reader.Tests
{
    /// <summary>
    /// The test serves the pipe HandReader-IP itself and keeps each zero-terminated message.
    /// </summary>
    public class CompanionServiceTests : IDisposable
    {
        /// <summary>
        /// The pipe name is built from reader.IP, so each test class needs its own address.
        /// </summary>
        private readonly ReaderStandIn reader = new ReaderStandIn("127.0.0.4");
        /// <summary>
        /// The server thread adds to this list and the test thread copies it; both do so under a
        /// lock on the list.
        /// </summary>
        private readonly List<string> messages = new List<string>();
        private readonly Thread server;
        /// <summary>
        /// Volatile so the server thread sees the flag that Dispose sets.
        /// </summary>
        private volatile bool stopping;

        public CompanionServiceTests()
        {
            // Two instances are allowed so the next one can be made while the current one is still
            // open.
            NamedPipeServerStream pipe = new NamedPipeServerStream("HandReader-" + reader.IP, PipeDirection.In, 2);
            server = new Thread(() =>
            {
                while (!stopping)
                {
                    pipe.WaitForConnection();
                    // The next instance listens before this one closes, so no client is lost between.
                    NamedPipeServerStream next = new NamedPipeServerStream("HandReader-" + reader.IP, PipeDirection.In, 2);
                    // ReadToEnd returns only when the client closes its end, so one connection may
                    // carry several messages. Latin-1 turns each byte into one char.
                    string text = new StreamReader(pipe, Encoding.Latin1).ReadToEnd();
                    pipe.Dispose();
                    pipe = next;
                    // Removing empty entries drops the empty piece after the last terminator, so
                    // "Pause\0UnPause\0" gives Pause and UnPause.
                    lock (messages) messages.AddRange(text.Split('\0', StringSplitOptions.RemoveEmptyEntries));
                }
                pipe.Dispose();
            });
            server.Start();
        }

        /// <summary>
        /// The messages so far, once there are at least count of them or two seconds have passed.
        /// </summary>
        private string[] Messages(int count)
        {
            for (int wait = 0; wait < 100 && messages.Count < count; wait++)
            {
                Thread.Sleep(20);
            }
            lock (messages) return messages.ToArray();
        }

        [Fact]
        public void KillServerSendsKillAndNoAnswerWithNobodyListening()
        {
            Assert.Equal(7, reader.Run("KILL_SERVER", reader.IP));
            // The three messages must come in this order: Pause, KILL, UnPause.
            Assert.Equal(new[] { "Pause", "KILL", "UnPause" }, Messages(3));

            Assert.Equal(255, reader.Run("KILL_SERVER", "127.0.0.5"));
        }

        [Fact]
        public void ResumeServerSendsUnPause()
        {
            Assert.Equal(11, reader.Run("SERVER", "RESUME_SERVER", reader.IP));
            Assert.Equal(new[] { "UnPause" }, Messages(1));
            Assert.Equal("RESUME_SERVER", (string)reader.Response()["ReturnState"]);
        }

        [Fact]
        public void ReaderCommandIsFramedByPauseAndUnPauseUnlessFromTheServer()
        {
            Assert.Equal(3, reader.Run("PING", reader.IP));
            Assert.Equal(new[] { "Pause", "UnPause" }, Messages(2));

            // With SERVER first no messages are sent. Messages(3) therefore waits the full two
            // seconds and still finds only the two from the first run.
            Assert.Equal(3, reader.Run("SERVER", "PING", reader.IP));
            Assert.Equal(new[] { "Pause", "UnPause" }, Messages(3));
        }

        [Fact]
        public void AFailedCommandStillResumesTheService()
        {
            string users = Path.Combine(reader.Folder, "users.json");
            // The file holds a single object with only an ID, and ENROLL_USER_FILE gives 253 for
            // it.
            File.WriteAllText(users, "{\"ID\":\"2001\"}");
            Assert.Equal(253, reader.Run("ENROLL_USER_FILE", users, reader.IP));
            Assert.Equal(new[] { "Pause", "UnPause" }, Messages(2));
        }

        public void Dispose()
        {
            stopping = true;
            // This empty connection releases the blocked WaitForConnection. The loop then sees
            // stopping and ends.
            using (NamedPipeClientStream last = new NamedPipeClientStream("HandReader-" + reader.IP))
            {
                last.Connect(1000);
            }
            server.Join();
            reader.Dispose();
        }
    }
}
