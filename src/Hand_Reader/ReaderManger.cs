using RecogSys.RdrAccess;
using System;
using System.Collections.Generic;

using System.Threading;

namespace Hand_Reader
{
    /// <summary>
    /// Wraps one hand reader reached over TCP. Every public command checks isConnected first, so a
    /// failed or missing connection gives FALSE, an empty string or no action instead of a call on
    /// a null reader.
    /// </summary>
    public class ReaderManger
    {
        public static int HIGHEST_AUTH = 5;

        public static int MAX_THRESHOLD = 350;
        public static int MIN_THRESHOLD = 30;

        public static int MIN_ID = 0;
        /// <summary>
        /// Eleven digits do not fit in an int, so this limit needs Int64.
        /// </summary>
        public static Int64 MAX_ID = 99999999999;

        /// <summary>
        /// Counted in one-second polls inside AddNewUser, so enrollment waits about 21 seconds at
        /// most.
        /// </summary>
        public static Int64 ENROLL_TIMEOUT = 20;

        /// <summary>
        /// The RsiDotNet commands return ints, and these names stand for the 1 and 0 they use for
        /// success and failure.
        /// </summary>
        static readonly int TRUE = 1, FALSE = 0;

        static readonly string READY_MEASSAGE = "-    READY     -";

        private readonly string IP;
        private readonly byte addres;
        private bool isConnected;

        private CRsiComWinsock mySocket;
        private CRsiNetwork myNetwork;

        public CRsiHandReader reader;
        /// <summary>
        /// Created once in each constructor and refilled in place by CmdGetStatus, so callers of
        /// GetStatus keep holding the same object.
        /// </summary>
        private readonly RSI_STATUS status;

        /// <summary>
        /// Filled by FillLog and DeleteUser. It only grows until ClearLogs is called, so repeated
        /// FillLog calls keep the earlier entries.
        /// </summary>
        private List<ReaderLog> readerLogs;

        /// <summary>
        /// Default constructor
        /// </summary>
        public ReaderManger()
        {
            isConnected = false;
            IP = "";
            addres = 0;
            mySocket = null;
            reader = null;
            status = new RSI_STATUS();
            readerLogs = new List<ReaderLog>();
        }

        /// <summary>
        /// A new instance of class ReaderManger
        /// </summary>
        /// <param name="IP">IP of the fingerPrint Reader</param>
        public ReaderManger(string IP)
        {
            isConnected = false;
            this.IP = IP;
            addres = 0;
            mySocket = null;
            reader = null;
            status = new RSI_STATUS();
            readerLogs = new List<ReaderLog>();
        }

        /// <summary>
        /// A new instance of class ReaderManger
        /// </summary>
        /// <param name="IP">IP of the fingerPrint Reader</param>
        /// <param name="addres">The addres of the Reader - to be used in the multi reader equipment</param>
        public ReaderManger(string IP, byte addres)
        {
            this.IP = IP;
            this.addres = addres;
            isConnected = false;
            mySocket = null;
            reader = null;
            status = new RSI_STATUS();
            readerLogs = new List<ReaderLog>();
        }

        /// <summary>
        /// Destructor dispose the instance
        /// </summary>
        ~ReaderManger()
        {
            Dispose();
        }

        /// <summary>
        /// Get all of the recored logs taken by the reader
        /// </summary>
        /// <returns></returns>
        public ReaderLog[] GetReaderLogs()
        {
            return readerLogs.ToArray();
        }

        public Type GetReaderLogsType()
        {
            return typeof(ReaderLog[]);
        }

        public RSI_STATUS GetStatus()
        {
            return status;
        }

        /// <summary>
        /// Is the device conected
        /// </summary>
        /// <returns></returns>
        public bool IsConnected()
        {
            return isConnected;
        }

        /// <summary>
        /// Creates the socket
        /// </summary>
        /// <returns>Returns the new scoket</returns>
        private CRsiComWinsock CreateWindsock()
        {
            // When a connection already exists the socket is reused, so calling Connect twice
            // opens no second socket.
            if (!isConnected)
            {
                mySocket = new CRsiComWinsock();
                mySocket.SetHost(IP);
                // Ping is disabled before it is called, so the check below depends on what Ping
                // returns in that state.
                mySocket.DisablePing();
                if (TRUE == mySocket.Ping())
                {
                    if (mySocket.Connect() == TRUE)
                    {
                        return mySocket;
                    }
                    else
                    {
                        // A failed connect releases everything through Dispose, which also sets
                        // isConnected to false.
                        Dispose();
                        return null;
                    }
                }
                else
                {
                    Dispose();
                    return null;
                }
            }
            else
            {
                return mySocket;
            }
        }

        /// <summary>
        /// Reader Managment
        /// </summary>
        /// <param name="socket">The socket to connect </param>
        /// <returns></returns>
        private CRsiHandReader ConectToReader(CRsiComWinsock socket)
        {
            CRsiHandReader reader = new CRsiHandReader();

            myNetwork.Attach(reader);
            myNetwork.SetNetworkName(IP);

            reader.SetAddress(addres);

            if (FALSE == reader.IsConnected())
            {
                // Returning null makes Connect report "Connection Failed" and leave isConnected
                // false.
                reader = null;
            }

            return reader;
        }


        /// <summary>
        /// Resets every status field so that bits from an earlier poll do not survive a failed or
        /// skipped status read.
        /// </summary>
        private void ZeroStat(RSI_STATUS stat)
        {
            stat.any_key = 0;
            stat.auxo_st = 0;
            stat.aux_in1 = 0;
            stat.aux_in2 = 0;
            stat.aux_out1 = 0;
            stat.aux_out2 = 0;
            stat.aux_st = 0;
            stat.cmd_bsy = 0;
            stat.dlog_rdy = 0;
            stat.door_st = 0;
            stat.failed_cmd = 0;
            stat.h_read = 0;
            stat.id_nim = 0;
            stat.kp_id = 0;
            stat.led1 = 0;
            stat.led2 = 0;
            stat.led3 = 0;
            stat.led4 = 0;
            stat.lock_st = 0;
            stat.monStat = 0;
            stat.res_sys = 0;
            stat.rex_st = 0;
            stat.rslts_rdy = 0;
            stat.sysStat0 = 0;
            stat.sysStat1 = 0;
            stat.tmpr_st = 0;
            stat.verify_rdy = 0;
        }

        public void ClearLogs()
        {
            readerLogs.Clear();
        }

        /// <summary>
        /// Order matters. The reader is detached and the network is torn down first, then the
        /// socket, then the reader itself.
        /// </summary>
        public void Dispose()
        {
            if(isConnected)
            {
                Console.WriteLine("Connection Disposed");
            }
            isConnected = false;
            if (myNetwork != null)
            {

                // Detach runs while reader is still set. The reader is only released further down.
                myNetwork.Detach(reader);
                myNetwork.SetCom(null);
                myNetwork.Dispose();

                myNetwork.LocalDispose();
                myNetwork = null;
            }

            if (mySocket != null)
            {
                mySocket.LocalDispose();
                mySocket.Dispose();

                mySocket = null;
            }

            if (reader != null)
            {
                reader.LocalDispose();

                reader.Dispose();
                reader = null;
            }
        }

        /// <summary>
        /// Responce of last atuth result
        /// </summary>
        /// <param name="result"></param>
        public void GetCmdResult(ref RSI_RESULTS result)
        {
            // When not connected, result is left unchanged.
            if (isConnected)
            {
                reader.CmdGetResults(result);
            }
        }

        /// <summary>
        /// Connect to the Reader
        /// </summary>
        /// <param name="beep">if the Reader shoud beep</param>
        /// <returns>1 for success 0 failed</returns>
        public int Connect(bool beep=false)
        {
            int ret;
            // Once connected, this returns TRUE without contacting the reader again.
            if (!isConnected)
            {
                ret = FALSE;
                mySocket = CreateWindsock();
                if (mySocket != null)
                {
                    myNetwork = new CRsiNetwork(mySocket);
                    reader = ConectToReader(mySocket);
                   
                    Console.WriteLine($"Port of socket {mySocket.GetPort()}");
                    
                    if (reader != null)
                    {
                        // A successful status read is the real proof of a link, so isConnected
                        // becomes true only on this path.
                        if (TRUE == reader.CmdGetStatus(status))
                        {
                            Console.WriteLine("Connection established");
                            if (beep)
                            {
                                reader.CmdBeep(4, 3);
                            }
                            ret = TRUE;
                        }
                        else
                        {
                            Console.WriteLine("Connection Failed");
                            ret = FALSE;
                        }
                    }
                    else
                    {
                        Console.WriteLine("Connection Failed");
                        ret = FALSE;
                    }
                }
                else
                {
                    Console.WriteLine("Socket Failed");
                    ret = FALSE;
                }

                // Every failure branch above leaves ret at FALSE, so isConnected follows only the
                // status read; a failed connect releases what it opened.
                isConnected = ret == TRUE;
                if (ret != TRUE) Dispose();
            }
            else
            {
                ret = TRUE;
            }
            
            return ret;
        }

        /// <summary>
        /// Open the door of the Reader
        /// </summary>
        /// <param name="delay">TImeout delay</param>
        public void OpenDoor(int delay)
        {
            // Blocks the calling thread for delay milliseconds, given to Thread.Sleep, between the
            // two output states.
            if (isConnected)
            {
                reader.CmdOutputControl(RSI_OUTPUT_STATE.RSI_OUT_LOCK);
                reader.CmdBeep(3, 2);
                Thread.Sleep(delay);
                reader.CmdBeep(3, 1);
                reader.CmdOutputControl(RSI_OUTPUT_STATE.RSI_OUT_UNLOCK);

            }
        }

        public void LockDoor()
        {
            if (isConnected)
            {
                // Sends the same output state that OpenDoor ends with.
                reader.CmdOutputControl(RSI_OUTPUT_STATE.RSI_OUT_UNLOCK);
            }
        }

        /// <summary>
        /// Get the template of the user
        /// </summary>
        /// <param name="ID">The user ID</param>
        /// <param name="retTemp">the template returend (9 bytes only)</param>
        /// <returns>1 for success 0 failed</returns>
        public int GetTemplate(string ID, ref byte[] retTemp)
        {
            // The caller must pass an array of exactly 9 bytes. On success the reference is
            // replaced by the reader's template array and is not copied into it.
            if (retTemp.Length != 9)
            {
                Console.WriteLine("Fatal: Buffer to small");
                return FALSE;
            }
            if (!isConnected)
            {
                Console.WriteLine("Fatal: device not Connected");
                return FALSE;
            }
            int ret = FALSE;
            RSI_ID nID = new RSI_ID();
            nID.SetID(ID);

            RSI_USER_RECORD record = new RSI_USER_RECORD();

            ret = reader.CmdGetUser(nID, record);

            if(ret==TRUE)
            {
                retTemp = record.pTemplateVector.Get();             
            }

            return ret;
        }

        /// <summary>
        /// Get a user from the reader
        /// </summary>
        /// <param name="ID"> the user ID</param>
        /// <param name="personRecored">the Class into which the results will be copied to</param>
        /// <returns>1 for success 0 failed</returns>
        public int GetUser(string ID, PersonRecored personRecored)
        {
            int ret = FALSE;
            RSI_USER_RECORD record = new RSI_USER_RECORD();
            if (isConnected)
            {
                // Idle mode is entered around the lookup and always left afterwards, whatever
                // CmdGetUser returns.
                reader.CmdEnterIdleMode2();
                ret = reader.CmdGetUser(ID, record);
                // FromRec runs even when the lookup fails, so it also receives an empty record.
                personRecored = PersonRecored.FromRec(personRecored, record);

                if (ret == TRUE)
                {
                    reader.CmdBeep(3, 5);
                }
                reader.CmdExitIdleMode();
            }
            return ret;
        }

        /// <summary>
        /// Enroll a user to the Reader
        /// </summary>
        /// <param name="ID">The user ID</param>
        /// <param name="tamplate">the user tamplate</param>
        /// <param name="Threshold">the Rejection threshold</param>
        /// <param name="authLevel">the Authority level</param>
        /// <returns>1 for success 0 failed</returns>
        public int Enroll_User(string ID, byte[] tamplate, ushort Threshold = 0, RSI_AUTHORITY_LEVEL authLevel = RSI_AUTHORITY_LEVEL.AUTH_HIGHEST)
        {
            int ret = FALSE;

            RSI_READER_INFO info = new RSI_READER_INFO();
            RSI_USER_RECORD record = new RSI_USER_RECORD();

            record.authorityLevel = authLevel;
            record.rejectThreshold = Threshold;

            record.pID.SetID(ID);
            record.pTemplateVector.Set(tamplate);




            if (isConnected)
            {
                // The user record is written only after a successful reader-info request, which
                // also serves as a link check.
                ret = reader.CmdGetReaderInfo(info);
                
                if (ret == TRUE)
                {
                    ret = reader.CmdPutUserRecord(record);
                }
            }

            return ret;
        }

        /// <summary>
        /// Enroll a user to the Reader
        /// </summary>
        /// <param name="recored">The user data recored</param>
        /// <returns>1 for success 0 failed</returns>
        public int Enroll_User(PersonRecored recored)
        {
            // Templates are 9 bytes, the same size GetTemplate expects. The record's string form
            // is converted into this buffer.
            byte[] template = new byte[9];
            PersonRecored.StringToByreArray(ref template, recored.TemplateVector);

            return Enroll_User(recored.ID, template, recored.RejectThreshold, (RSI_AUTHORITY_LEVEL)recored.EnumAuth);
        }

        /// <summary>
        /// Update the status of the Reader, master Reader in the auth manger uses it
        /// </summary>
        /// <returns>1 for success 0 failed</returns>
        public int UpdateReaderStatus()
        {
            int ret=FALSE;
            // Zeroed first, so a disconnected or failed poll leaves an all-zero status instead of
            // stale bits.
            ZeroStat(status);
            if (isConnected)
            {
                ret = reader.CmdGetStatus(status);
            }

            return ret;
        }
 
        public string GetError()
        {
            // Returns an empty string when not connected.
            string res = "";

            RSI_ERROR err=0;
            RSI_DATA_ERROR datErr=0;

            if (isConnected)
            {
                err = reader.GetError();
                datErr = reader.GetDataError();
                res = "Error:\t" + Enum.GetName(typeof(RSI_ERROR), err) +
                            "\nError more info:" + Enum.GetName(typeof(RSI_DATA_ERROR), datErr) + "\t";
            }
            
            return res;
        }

        /// <summary>
        /// Get the IP of the Reader
        /// </summary>
        /// <returns></returns>
        internal string GetIP()
        {
            return IP;
        }

        /// <summary>
        /// Get the logs from the memory of the reader
        /// </summary>
        /// <returns>1 for success 0 failed</returns>
        public int FillLog()
        {
            int ret = FALSE;

            RSI_LAST_TEMPLATE rSI_LAST_TEMPLATE = new RSI_LAST_TEMPLATE();

            RSI_RESULTS retRes = new RSI_RESULTS();

            RSI_DISPLAY_MESSAGE msg = new RSI_DISPLAY_MESSAGE();
            msg.pMsg.Set("Taking Logs     From System...");
            
            if (isConnected)
            {
                // Each ret here is overwritten, so the method's result reflects only
                // CmdGetResults.
                ret = reader.CmdEnterIdleMode2();

                ret = reader.CmdPutDisplayMessage(msg);
                ret = reader.CmdGetTemplate(rSI_LAST_TEMPLATE);
                ret = reader.CmdGetResults(retRes);
                RSI_DATALOG datalog;
                // The reader hands out one datalog entry per call. The loop stops at the first
                // entry with the EMPTY format, and that entry is not stored.
                do
                {
                    datalog = new RSI_DATALOG();
                    reader.CmdGetDatalog(datalog);
                    if (datalog.format != RSI_DATALOG_FORMAT.DATALOG_FORMAT_EMPTY)
                    {
                        readerLogs.Add(new ReaderLog(datalog, IP));
                    }

                } while (datalog.format != RSI_DATALOG_FORMAT.DATALOG_FORMAT_EMPTY);

                rSI_LAST_TEMPLATE.Dispose();
                rSI_LAST_TEMPLATE = null;

                // The display is set back to the ready text before idle mode ends, replacing the
                // "Taking Logs" message.
                msg.pMsg.Set(READY_MEASSAGE);

                reader.CmdPutDisplayMessage(msg);
                reader.CmdExitIdleMode();
               
            }

            return ret;
        }

        /// <summary>
        /// Delete a userfrom the Reader
        /// </summary>
        /// <param name="sID"> The user ID</param>
        /// <returns>1 for success 0 failed</returns>
        public int DeleteUser(string sID)
        {
            int ret = FALSE;
            RSI_ID user = new RSI_ID();
            // This is a local log entry for the removal and is not sent to the reader. "00" fills
            // the operator slot.
            RSI_DATALOG removeLog = new RSI_DATALOG() { format=RSI_DATALOG_FORMAT.DATALOG_FORMAT_MAN_REMOVE};

            user.SetID(sID);
            

            removeLog.pOperand = user;

            removeLog.pOperator = new RSI_ID();
            removeLog.pOperator.SetID("00");
          


            if (isConnected)
            {
                ret = reader.CmdRemoveUser(user);

                // The entry is added whenever connected, whether or not CmdRemoveUser succeeded.
                readerLogs.Add(new ReaderLog(removeLog, DateTime.Now, IP));
            }

            return ret;

        }

        /// <summary>
        /// Enroll a new user to the Reader
        /// </summary>
        /// <param name="userID">The user ID</param>
        /// <param name="auth">User authority level</param>
        /// <param name="threshold">The rejection threshold</param>
        /// <returns></returns>
        public int AddNewUser(string userID, RSI_AUTHORITY_LEVEL auth = RSI_AUTHORITY_LEVEL.AUTH_ANY, 
            UInt16 threshold = 0)
        {
            int ret = FALSE;
            bool isBusy, isFaild, isStored = false;
            int timeOut = 0;
            if (!isConnected)
            {
                return FALSE;
            }

            RSI_STATUS rSI_STATUS = new RSI_STATUS();
            RSI_LAST_TEMPLATE rSI_LAST_TEMPLATE = new RSI_LAST_TEMPLATE();
            RSI_USER_RECORD rSI_USER_RECORD = new RSI_USER_RECORD();

            rSI_USER_RECORD.pID.SetID(userID);
            rSI_USER_RECORD.authorityLevel = auth;
            rSI_USER_RECORD.rejectThreshold = threshold;
            rSI_USER_RECORD.timeZone = 0;

            // Starts enrollment with a prompt to wait for an ID. Its result is overwritten by the
            // call below.
            ret = reader.CmdEnrollUser(RSI_PROMPT.PROMPT_WAIT_FOR_ID);


           

                    if (reader.CmdGetStatus() == TRUE)
                    {
                        ret = reader.CmdEnrollUser(RSI_PROMPT.PROMPT_WAIT_FOR_ID, rSI_STATUS);
                        isBusy = rSI_STATUS.cmd_bsy != 0;
                        isFaild = rSI_STATUS.failed_cmd != 0;


                        // The loop stops when a command fails, the reader is no longer busy, the
                        // reader reports failure, or after ENROLL_TIMEOUT+1 polls one second
                        // apart. The post-increment lets the counter go from 0 through 20.
                        while (TRUE == ret && isBusy && !isFaild && timeOut++ <= ENROLL_TIMEOUT)
                        {
                            Thread.Sleep(1000);
                            ret = reader.CmdGetStatus(rSI_STATUS);
                            if (TRUE == ret)
                            {

                                isBusy = rSI_STATUS.cmd_bsy != 0;
                                isFaild = rSI_STATUS.failed_cmd != 0;
                            }

                            if (!isBusy && !isFaild)
                            {
                                ret = reader.CmdGetTemplate(rSI_LAST_TEMPLATE);
                                if (TRUE == ret)
                                {
                                    rSI_USER_RECORD.pTemplateVector = rSI_LAST_TEMPLATE.pTemplateVector;
                                    isStored = (TRUE == reader.CmdPutUserRecord(rSI_USER_RECORD));
                                    // Forcing ret to FALSE ends the loop once the record has been
                                    // stored or refused.
                                    ret = FALSE;
                                }
                            }
                        }


                        // Without a stored record (no hand before the timeout, or a failed read or
                        // store) the enrollment failed.
                        if (isFaild == true || !isStored)
                        {
                            Console.WriteLine("Enrollment of user " + rSI_USER_RECORD.pID.GetID() + " failed.");
                            return FALSE;

                        }

                        // Reached when the reader finished the enrollment without failing.
                        Console.WriteLine("Successful enrollment of user " + rSI_USER_RECORD.pID.GetID() + ".");
                        return TRUE;
                    }

                    Console.WriteLine("Enrollment of user " + rSI_USER_RECORD.pID.GetID() + " failed.");
                    return FALSE;
        }
    }
}
