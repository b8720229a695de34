// Stands in for the companion authentication service, which can't be had here. It serves the
// named pipe HandReader-<IP> (IP from its argument, default 127.0.0.1), one connection after
// another, prints each zero-terminated message it reads, and ends after KILL.
using System;
using System.IO.Pipes;
using System.Text;

namespace AuthManager
{
    class Program
    {
        static void Main(string[] args)
        {
            string pipeName = "HandReader-" + (args.Length > 0 ? args[0] : "127.0.0.1");
            Console.WriteLine("Serving " + pipeName);
            NamedPipeServerStream pipe = new NamedPipeServerStream(pipeName, PipeDirection.In, 2);
            bool killed = false;
            while (!killed)
            {
                pipe.WaitForConnection();
                // The next instance listens before this one closes, so no client is lost between.
                NamedPipeServerStream next = new NamedPipeServerStream(pipeName, PipeDirection.In, 2);
                StringBuilder message = new StringBuilder();
                int c;
                while ((c = pipe.ReadByte()) != -1)
                {
                    if (c != 0)
                    {
                        message.Append((char)c);
                        continue;
                    }
                    Console.WriteLine(message);
                    killed |= message.ToString() == "KILL";
                    message.Clear();
                }
                pipe.Dispose();
                pipe = next;
            }
            pipe.Dispose();
        }
    }
}
