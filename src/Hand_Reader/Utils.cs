using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace Hand_Reader
{
    public class Utils
    {
        static readonly string APPROVE_FILE = @"approve.csv";
        
        /// <summary>
        /// Copy a array of vars into a json array file, the diroctory need to be a json file
        /// </summary>
        /// <typeparam name="T">Template, vars type</typeparam>
        /// <param name="dir">References to a existing .json file</param>
        /// <param name="objs">A array of vars to copy</param>
        /// <param name="checkDouble">Check if the object already in the file</param>
        public static void Jsonify<T>(string dir, T[] objs, bool checkDouble = true)
        {
            // This overload checks for duplicates by default, while the single-object overload
            // does not.
            foreach (var obj in objs)
            {
                Jsonify(dir, obj, checkDouble);
            }
        }

        /// <summary>
        /// Copy a var into a json array file, the dirocotry need to be a json file
        /// </summary>
        /// <typeparam name="T">Template, var type</typeparam>
        /// <param name="dir">References to a existing .json file</param>
        /// <param name="obj">A var to copy into the array</param>
        /// <param name="checkDouble">Check if the object already in the file</param>
        public static void Jsonify<T>(string dir, T obj, bool checkDouble = false)
        {
            List<T> arr = new List<T>();
            // The whole file is read and rewritten for each object, so an array of n objects reads
            // and writes the file n times.
            if (File.Exists(dir))
            {
                arr = JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(dir));

                // An empty file deserializes to null, so it is treated as an empty list.
                if(arr==null)
                {
                    arr = new List<T>();
                }
            }
            else
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dir)));
                File.Create(dir).Close();
                arr = new List<T>();
            }
            // Duplicates are found with List.Contains, which uses T's Equals. Without an override,
            // that means reference equality.
            if (!checkDouble || !arr.Contains(obj))
            {
                arr.Add(obj);
                string json = JsonConvert.SerializeObject(arr);

                using (var tw = new StreamWriter(dir))
                {
                    tw.Write(json);
                    tw.Close();
                }
            }
            arr = null;
        }

        /// <summary>
        /// Overwrite whats in the file
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dir">References to a existing .json file </param>
        /// <param name="obj">A var to copy</param>
        public static void JsonifyOverwrite<T>(string dir, T obj)
        {
            if(File.Exists(dir))
            {
                // Deleting first leaves a file holding a one-element JSON array with only obj.
                File.Delete(dir);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dir)));
            File.Create(dir).Close();
            Jsonify(dir, obj, false);
        }

        /// <summary>
        /// Connect to the authentication system
        /// </summary>
        /// <param name="ip">The device IP</param>
        /// <param name="clientStream">A refference the the Named pipe</param>
        /// <returns>True for success false for fail</returns>
        public static bool ConnectToAuthSystem(string ip, out NamedPipeClientStream clientStream)
        {
            // Connects to a named pipe on the local machine called "HandReader-" plus the IP. The
            // stream is handed back through out even when connecting fails.
            clientStream = new NamedPipeClientStream("HandReader-" + ip);
            try
            {
                // Waits at most 250 ms for the server. A timeout is caught below and returns
                // false.
                clientStream.Connect(250);
                if (clientStream.IsConnected)
                {
        
                    return true;

                }
                return false;
            }
            catch (TimeoutException)
            {
                Console.WriteLine("Unable to reach Authentication manger");
                return false;
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Copy a msg  to a named pipe Server 
        /// </summary>
        /// <param name="ToSend">The msg to send</param>
        /// <param name="clientStream">Connected Pip</param>
        public static void WriteToNamedPipe(string ToSend, NamedPipeClientStream clientStream)
        {
            Thread.Sleep(50);

            foreach (var c in ToSend)
            {
               // Each char is cast to one byte, so characters above 0xFF lose their high bits.
               clientStream.WriteByte((byte)c);
            }

            // A zero byte marks the end of the message for the reader on the other end of the
            // pipe.
            clientStream.WriteByte(0);
            Thread.Sleep(300);

        }

        
        private static void AddText(FileStream fs, string value)
        {
            // GetBytes does not add the byte-order mark, even though the encoding was created with
            // one enabled.
            byte[] info = new UTF8Encoding(true).GetBytes(value);
            fs.Write(info, 0, info.Length);
        }

        public static void WriteToApproveFile(string ID, string ip, string facility, int tries = 0)
        {
            try
            {
                // The CSV header is written only when the file does not exist yet.
                if (!File.Exists(APPROVE_FILE))
                {
                    using (FileStream fs = File.Open(APPROVE_FILE, FileMode.OpenOrCreate))
                    {
                        AddText(fs, "TimeStemp,DeviceIP,facility,ID,Status\n");
                    }
                }

                using (FileStream fs = File.Open(APPROVE_FILE, FileMode.Append))
                {
                    AddText(fs, DateTime.Now.ToString() + "," + ip + "," + facility + "," + ID + ",Approved\n");
                }
                 
            }
            catch(IOException e)
            {
                // IOException, for example when another process holds the file, is retried up to 5
                // times, 6 attempts in all, before giving up.
                if(tries==5)
                {
                    Console.WriteLine("Unable to Write results,");
                    Console.WriteLine("ExceptionMsg: " + e.Message);
                    return;
                }

                Random rnd = new Random();
                // Next() is never negative, so each wait is between 30 and 279 ms. The random wait
                // keeps competing writers from retrying at the same moment.
                Thread.Sleep(30 + rnd.Next() % 250);
                WriteToApproveFile(ID, ip, facility, tries + 1);


            }
            catch (Exception ex)
            {
                // Any other exception is logged and not retried.
                Console.WriteLine(ex.Message);
            }
        }
    }
}
