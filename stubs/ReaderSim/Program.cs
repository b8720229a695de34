// Stands in for the hand reader device, which can't be had here. It serves the reader's commands
// from stubs/RsiDotNet on TCP port 3001, one connection after another, and prints each command it
// gets. Hands are placed on its standard input, one a line: "ID template", the template as
// comma-separated hex. Arguments: the IP to listen on (default 127.0.0.1), the reader's address
// (default 0) and how many users it holds (default no limit).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RecogSys.RdrAccess;

namespace ReaderSim
{
    class Program
    {
        static readonly object state = new object();
        static readonly Dictionary<string, RSI_USER_RECORD> users = new Dictionary<string, RSI_USER_RECORD>();
        static readonly Queue<RSI_DATALOG> datalog = new Queue<RSI_DATALOG>();
        static readonly RSI_STATUS status = new RSI_STATUS();
        static RSI_LAST_TEMPLATE lastTemplate = new RSI_LAST_TEMPLATE();
        static RSI_RESULTS lastResult = new RSI_RESULTS();
        static string display = "";
        static bool enrolling;
        static byte address;
        static int capacity;

        static void Main(string[] args)
        {
            IPAddress ip = IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1");
            address = args.Length > 1 ? byte.Parse(args[1]) : (byte)0;
            capacity = args.Length > 2 ? int.Parse(args[2]) : int.MaxValue;
            TcpListener listener = new TcpListener(ip, 3001);
            listener.Start();
            Console.WriteLine($"Reader {address} listening on {ip}:3001");
            new Thread(ReadHands) { IsBackground = true }.Start();
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (StreamReader input = new StreamReader(client.GetStream()))
                using (StreamWriter output = new StreamWriter(client.GetStream()) { AutoFlush = true })
                {
                    try
                    {
                        string line;
                        while ((line = input.ReadLine()) != null)
                        {
                            output.WriteLine(Answer(JObject.Parse(line)).ToString(Formatting.None));
                        }
                    }
                    catch (IOException)
                    {
                        // The program went away mid-command; serve the next connection.
                    }
                }
            }
        }

        static JObject Answer(JObject command)
        {
            string name = (string)command["Command"];
            JToken data = command["Data"];
            Console.WriteLine($"{name} {data.ToString(Formatting.None)}");
            if ((byte)command["Address"] != address)
            {
                return Reply(0, RSI_ERROR.RSI_ERR_NO_RESPONSE, RSI_DATA_ERROR.RSI_DATA_ERR_NONE, null);
            }
            lock (state)
            {
                switch (name)
                {
                    case "CmdGetStatus":
                        return Ok(status);
                    case "CmdBeep":
                        Console.WriteLine("Beep");
                        return Ok(null);
                    case "CmdOutputControl":
                        status.lock_st = data.ToObject<RSI_OUTPUT_STATE>() == RSI_OUTPUT_STATE.RSI_OUT_LOCK ? (byte)1 : (byte)0;
                        Console.WriteLine("Lock output " + (status.lock_st == 1 ? "on" : "off"));
                        return Ok(null);
                    case "CmdGetUser":
                        return users.TryGetValue((string)data ?? "", out RSI_USER_RECORD user) ? Ok(user) : UnknownId();
                    case "CmdPutUserRecord":
                        RSI_USER_RECORD record = data.ToObject<RSI_USER_RECORD>();
                        if (!users.ContainsKey(record.pID.GetID()) && users.Count >= capacity)
                        {
                            Console.WriteLine("User memory full");
                            return Reply(0, RSI_ERROR.RSI_ERR_CMD_FAILED, RSI_DATA_ERROR.RSI_DATA_ERR_NONE, null);
                        }
                        users[record.pID.GetID()] = record;
                        Log(RSI_DATALOG_FORMAT.DATALOG_FORMAT_ENROLL, record.pID);
                        return Ok(null);
                    case "CmdRemoveUser":
                        if (!users.Remove((string)data ?? ""))
                        {
                            return UnknownId();
                        }
                        Log(RSI_DATALOG_FORMAT.DATALOG_FORMAT_MAN_REMOVE, Id((string)data));
                        return Ok(null);
                    case "CmdGetDatalog":
                        return Ok(datalog.Count > 0 ? datalog.Dequeue() : new RSI_DATALOG());
                    case "CmdPutDisplayMessage":
                        display = (string)data;
                        Console.WriteLine("Display: " + display);
                        return Ok(null);
                    case "CmdEnrollUser":
                        enrolling = true;
                        status.cmd_bsy = 1;
                        return Ok(status);
                    case "CmdGetTemplate":
                        return Ok(lastTemplate);
                    case "CmdGetResults":
                        status.verify_rdy = 0;
                        return Ok(lastResult);
                    case "CmdGetReaderInfo":
                        return Ok(new RSI_READER_INFO());
                    default:
                        return Ok(null);
                }
            }
        }

        /// <summary>
        /// Reads the hands placed on the reader: one completes a waiting enrolment, any other is
        /// verified against the stored user.
        /// </summary>
        static void ReadHands()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 2)
                {
                    continue;
                }
                byte[] hand = new byte[9];
                string[] values = parts[1].Split(',');
                for (int i = 0; i < values.Length && i < hand.Length; i++)
                {
                    hand[i] = Convert.ToByte(values[i], 16);
                }
                lock (state)
                {
                    lastTemplate = new RSI_LAST_TEMPLATE();
                    lastTemplate.pTemplateVector.Set(hand);
                    if (enrolling)
                    {
                        enrolling = false;
                        status.cmd_bsy = 0;
                        Console.WriteLine("Hand enrolled");
                    }
                    else if (!users.TryGetValue(parts[0], out RSI_USER_RECORD user))
                    {
                        Log(RSI_DATALOG_FORMAT.DATALOG_FORMAT_ID_UNKNOWN, Id(parts[0]));
                        Console.WriteLine("Identity unknown");
                    }
                    else
                    {
                        byte[] stored = user.pTemplateVector.Get();
                        int score = hand.Select((b, i) => Math.Abs(b - stored[i])).Sum();
                        lastResult = new RSI_RESULTS { pID = Id(parts[0]), score = (ushort)score };
                        status.verify_rdy = 1;
                        bool verified = score <= user.rejectThreshold;
                        Log(verified ? RSI_DATALOG_FORMAT.DATALOG_FORMAT_VERIFIED : RSI_DATALOG_FORMAT.DATALOG_FORMAT_DENIED, user.pID);
                        Console.WriteLine((verified ? "Verified, score " : "Denied, score ") + score);
                    }
                }
            }
        }

        static RSI_ID Id(string id)
        {
            RSI_ID result = new RSI_ID();
            result.SetID(id);
            return result;
        }

        /// <summary>
        /// Queues a datalog entry stamped with the reader's two-digit year.
        /// </summary>
        static void Log(RSI_DATALOG_FORMAT format, RSI_ID operand)
        {
            DateTime now = DateTime.Now;
            RSI_DATALOG entry = new RSI_DATALOG { format = format, pOperand = operand };
            entry.pTimestamp = new RSI_TIMESTAMP { year = now.Year % 100, month = now.Month, day = now.Day, hour = now.Hour, minute = now.Minute, second = now.Second };
            datalog.Enqueue(entry);
        }

        static JObject Ok(object data)
        {
            return Reply(1, RSI_ERROR.RSI_ERR_NONE, RSI_DATA_ERROR.RSI_DATA_ERR_NONE, data);
        }

        static JObject UnknownId()
        {
            return Reply(0, RSI_ERROR.RSI_ERR_CMD_FAILED, RSI_DATA_ERROR.RSI_DATA_ERR_UNKNOWN_ID, null);
        }

        static JObject Reply(int result, RSI_ERROR error, RSI_DATA_ERROR dataError, object data)
        {
            return new JObject
            {
                ["Result"] = result,
                ["Error"] = (int)error,
                ["DataError"] = (int)dataError,
                ["Data"] = data == null ? JValue.CreateNull() : JToken.FromObject(data)
            };
        }
    }
}
