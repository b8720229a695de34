// Replaces the hand reader class of the reader maker's .NET SDK (RecogSys.RdrAccess), which can't
// be had here. Each command goes with the reader's address over the attached network's connection;
// the answer fills the caller's object in place, and the command returns 1 or 0.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RecogSys.RdrAccess
{
    public class CRsiHandReader : IDisposable
    {
        internal CRsiNetwork network;

        private byte address;
        private RSI_ERROR error;
        private RSI_DATA_ERROR dataError;

        public void SetAddress(byte address)
        {
            this.address = address;
        }

        public int IsConnected()
        {
            return network != null && network.GetCom() != null && network.GetCom().IsOpen() ? 1 : 0;
        }

        public int CmdGetStatus(RSI_STATUS status)
        {
            return Send("CmdGetStatus", null, status);
        }

        public int CmdGetStatus()
        {
            return CmdGetStatus(new RSI_STATUS());
        }

        public int CmdBeep(int count, int length)
        {
            return Send("CmdBeep", new[] { count, length }, null);
        }

        public int CmdOutputControl(RSI_OUTPUT_STATE state)
        {
            return Send("CmdOutputControl", state, null);
        }

        public int CmdGetUser(RSI_ID id, RSI_USER_RECORD record)
        {
            return CmdGetUser(id.GetID(), record);
        }

        public int CmdGetUser(string id, RSI_USER_RECORD record)
        {
            return Send("CmdGetUser", id, record);
        }

        public int CmdEnterIdleMode2()
        {
            return Send("CmdEnterIdleMode2", null, null);
        }

        public int CmdExitIdleMode()
        {
            return Send("CmdExitIdleMode", null, null);
        }

        public int CmdGetReaderInfo(RSI_READER_INFO info)
        {
            return Send("CmdGetReaderInfo", null, info);
        }

        public int CmdPutUserRecord(RSI_USER_RECORD record)
        {
            return Send("CmdPutUserRecord", record, null);
        }

        public int CmdPutDisplayMessage(RSI_DISPLAY_MESSAGE message)
        {
            return Send("CmdPutDisplayMessage", message.pMsg.Get(), null);
        }

        public int CmdGetTemplate(RSI_LAST_TEMPLATE template)
        {
            return Send("CmdGetTemplate", null, template);
        }

        public int CmdGetResults(RSI_RESULTS results)
        {
            return Send("CmdGetResults", null, results);
        }

        public int CmdGetDatalog(RSI_DATALOG log)
        {
            return Send("CmdGetDatalog", null, log);
        }

        public int CmdRemoveUser(RSI_ID id)
        {
            return Send("CmdRemoveUser", id.GetID(), null);
        }

        public int CmdEnrollUser(RSI_PROMPT prompt)
        {
            return CmdEnrollUser(prompt, new RSI_STATUS());
        }

        public int CmdEnrollUser(RSI_PROMPT prompt, RSI_STATUS status)
        {
            return Send("CmdEnrollUser", prompt, status);
        }

        /// <summary>
        /// The error of the last command.
        /// </summary>
        public RSI_ERROR GetError()
        {
            return error;
        }

        public RSI_DATA_ERROR GetDataError()
        {
            return dataError;
        }

        private int Send(string command, object data, object answer)
        {
            error = RSI_ERROR.RSI_ERR_NO_RESPONSE;
            dataError = RSI_DATA_ERROR.RSI_DATA_ERR_NONE;
            if (IsConnected() == 0)
            {
                return 0;
            }
            try
            {
                JObject reply = network.GetCom().Exchange(new JObject
                {
                    ["Address"] = address,
                    ["Command"] = command,
                    ["Data"] = data == null ? JValue.CreateNull() : JToken.FromObject(data)
                });
                error = reply["Error"].ToObject<RSI_ERROR>();
                dataError = reply["DataError"].ToObject<RSI_DATA_ERROR>();
                if (answer != null && reply["Data"] is JObject filled)
                {
                    JsonConvert.PopulateObject(filled.ToString(), answer);
                }
                return (int)reply["Result"];
            }
            catch (IOException)
            {
                return 0;
            }
        }

        public void LocalDispose()
        {
            network = null;
        }

        public void Dispose()
        {
            LocalDispose();
        }
    }
}
