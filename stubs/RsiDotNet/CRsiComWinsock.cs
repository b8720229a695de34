// Replaces the connection classes of the reader maker's .NET SDK (RecogSys.RdrAccess), which can't
// be had here. The connection is real TCP to the reader on port 3001 (here its stand-in,
// stubs/ReaderSim): one JSON line a command, one JSON line its answer.
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RecogSys.RdrAccess
{
    public class CRsiComWinsock : IDisposable
    {
        private const int PORT = 3001;

        private string host;
        private bool pingDisabled;
        private TcpClient client;
        private StreamReader input;
        private StreamWriter output;

        public void SetHost(string host)
        {
            this.host = host;
        }

        public void DisablePing()
        {
            pingDisabled = true;
        }

        /// <summary>
        /// 1 when the host answers a ping, and always 1 while ping is disabled.
        /// </summary>
        public int Ping()
        {
            return pingDisabled || new Ping().Send(host, 1000).Status == IPStatus.Success ? 1 : 0;
        }

        /// <summary>
        /// Opens the TCP connection to the host; 0 when nobody answers.
        /// </summary>
        public int Connect()
        {
            try
            {
                client = new TcpClient(host, PORT);
                input = new StreamReader(client.GetStream());
                output = new StreamWriter(client.GetStream()) { AutoFlush = true };
                return 1;
            }
            catch (SocketException)
            {
                LocalDispose();
                return 0;
            }
        }

        public int GetPort()
        {
            return PORT;
        }

        internal bool IsOpen()
        {
            return client != null && client.Connected;
        }

        /// <summary>
        /// Sends one command line and reads its answer line.
        /// </summary>
        internal JObject Exchange(JObject command)
        {
            output.WriteLine(command.ToString(Formatting.None));
            string answer = input.ReadLine();
            if (answer == null)
            {
                throw new IOException("The reader closed the connection");
            }
            return JObject.Parse(answer);
        }

        public void LocalDispose()
        {
            client?.Dispose();
            client = null;
        }

        public void Dispose()
        {
            LocalDispose();
        }
    }

    public class CRsiNetwork : IDisposable
    {
        private CRsiComWinsock com;

        public CRsiNetwork(CRsiComWinsock com)
        {
            this.com = com;
        }

        public void Attach(CRsiHandReader reader)
        {
            reader.network = this;
        }

        public void Detach(CRsiHandReader reader)
        {
            if (reader != null && reader.network == this)
            {
                reader.network = null;
            }
        }

        /// <summary>
        /// The name only labels the network; nothing here reads it.
        /// </summary>
        public void SetNetworkName(string name)
        {
        }

        public void SetCom(CRsiComWinsock com)
        {
            this.com = com;
        }

        internal CRsiComWinsock GetCom()
        {
            return com;
        }

        public void LocalDispose()
        {
            com = null;
        }

        public void Dispose()
        {
            LocalDispose();
        }
    }
}
