/*
 * Response record saved as JSON after each run. Program writes ExtraInfo while a command runs,
 * then FillFeilds sets the outcome, command name, state name and a timestamp.
 */
using RecogSys.RdrAccess;
using System;

namespace Hand_Reader {
    public class ProgramLog {
        #region FIELDS
        public bool Success;
        public string Command;
        public string ReturnState;
        public string ExtraInfo;
        public string deviceIP;
        public string Timestamp;
        #endregion
        #region Constructor
        public ProgramLog() {
        }
        public ProgramLog(string IP)
        {
            deviceIP = IP;
        }
        #endregion
        #region Methods
        public void FillFeilds(bool success, string command, string returnValue)
        {
            Success = success;
            this.Command = command;
            ReturnState = returnValue;
            // Local time, formatted as text by the current culture.
            Timestamp = DateTime.Now.ToString();
        }
        /// <summary>
        /// Same as the overload above but also replaces ExtraInfo, which the shorter overload
        /// leaves unchanged.
        /// </summary>
        public void FillFeilds(bool success, string command, string returnValue, string ExtraInfo)
        {
            this.ExtraInfo = ExtraInfo;
            Success = success;
            this.Command = command;
            ReturnState = returnValue;
            Timestamp = DateTime.Now.ToString();
        }
        #endregion
    }
}
