using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Hand_Reader.Tests
{
    /// <summary>
    /// Starts the reader stand-in on its own 127.0.0.x for one test, and runs the built program
    /// against it as a child process in a temporary working folder.
    /// </summary>
    public sealed class ReaderStandIn : IDisposable
    {
        public readonly string IP;
        public readonly string Folder = Directory.CreateTempSubdirectory("hand_reader").FullName;
        private readonly Process sim;
        private readonly List<string> output = new List<string>();
        /// <summary>
        /// What the last run printed.
        /// </summary>
        public string Printed;

        public ReaderStandIn(string ip, int users = int.MaxValue)
        {
            IP = ip;
            sim = Start("ReaderSim.dll", ip, "0", users.ToString());
            sim.OutputDataReceived += (sender, line) => { lock (output) output.Add(line.Data); };
            sim.BeginOutputReadLine();
            if (!Saw("listening"))
            {
                throw new InvalidOperationException("The reader stand-in did not start on " + ip);
            }
        }

        private Process Start(string dll, params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { WorkingDirectory = Folder, RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, dll));
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            return Process.Start(start);
        }

        /// <summary>
        /// Runs Hand_Reader with these arguments and gives its exit code.
        /// </summary>
        public int Run(params string[] args)
        {
            using (Process program = Start("Hand_Reader.dll", args))
            {
                Printed = program.StandardOutput.ReadToEnd();
                program.WaitForExit();
                return program.ExitCode;
            }
        }

        public JObject Response(string ip = null)
        {
            return (JObject)JArray.Parse(File.ReadAllText(Path.Combine(Folder, "Responses", "Response" + (ip ?? IP) + ".json")))[0];
        }

        /// <summary>
        /// The user's record as GET_USER writes it, asserting that the reader holds the user.
        /// </summary>
        public JObject StoredUser(string id)
        {
            Xunit.Assert.Equal(1, Run("GET_USER", id, id + ".json", IP));
            return (JObject)JArray.Parse(File.ReadAllText(Path.Combine(Folder, id + ".json")))[0];
        }

        /// <summary>
        /// Places a hand on the reader: "ID template".
        /// </summary>
        public void PlaceHand(string hand)
        {
            sim.StandardInput.WriteLine(hand);
        }

        /// <summary>
        /// Waits until the stand-in has printed a line holding the text.
        /// </summary>
        public bool Saw(string text, int milliseconds = 10000)
        {
            for (Stopwatch watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < milliseconds; Thread.Sleep(20))
            {
                if (Lines().Exists(line => line != null && line.Contains(text)))
                {
                    return true;
                }
            }
            return false;
        }

        public List<string> Lines()
        {
            lock (output)
            {
                return new List<string>(output);
            }
        }

        public void Dispose()
        {
            sim.Kill();
            sim.WaitForExit();
            sim.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
