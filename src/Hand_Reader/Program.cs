/*
 * Command-line front end for one hand reader. Main takes a command name, its parameters and the
 * reader address as the last argument, builds a ReaderManger, runs the command through
 * ParseCommand and records the outcome. Unless the first argument is SERVER, the separate service
 * reached over a named pipe at the reader's address is paused before the command and resumed after
 * it. Outcome text gathers in the shared static programLog, which is saved as a JSON response file
 * per reader. The final Command value becomes the process exit code, negative for failures.
 */
using System;
using RecogSys.RdrAccess;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Xml.Schema;
using System.Runtime.Remoting;
using System.IO.Pipes;

namespace Hand_Reader
{
    /// <summary>
    /// Every member is static; each run handles one command and then exits.
    /// </summary>
    class Program
    {
        #region consts
        /// <summary>
        /// Integer truth values that reader calls are compared against, so results can be combined
        /// with &amp; and tested with == TRUE.
        /// </summary>
        const int TRUE = 1;
        const int FALSE = 0;
        #endregion
        #region Fields
        /// <summary>
        /// Shared by ParseCommand and its helpers, which write ExtraInfo, and by Main, which fills
        /// the other fields and saves it.
        /// </summary>
        static ProgramLog programLog = new ProgramLog();
        #endregion
        #region enums
        /// <summary>
        /// The numeric value of the final member is the process exit code, so reordering members
        /// changes exit codes. Failures run from -5 to -1, ENROLL_USER is 0 and each later member
        /// counts up by one, e.g. GET_USER exits with 1 and APPROVE with 14.
        /// </summary>
        enum Command
        {
            UNKNOWN_COMMAND = -5,
            UNKNOWN_PARAMETERS = -4,
            UNKNOWN_ERROR = -3,
            UNKNOWN_USER = -2,
            NO_ANSWER = -1,
            //the above are all failure states
            ENROLL_USER,
            GET_USER, 
            GET_LOG,
            //we can start doing status tasks bellow this line
            PING,
            HELP, 
            DELETE_USER,
            ENROLL_USER_FILE,
            KILL_SERVER,
            START_SERVER,
            ALREADY_STARTED,
            ADD_USER,
            RESUME_SERVER,
            PAUSE_SERVER,
            OPEN_DOOR,
            APPROVE,


        };
        #endregion
        #region private
        /// <summary>
        /// Kinds of argument TestParm can check; each selects one case there.
        /// </summary>
        enum Params
        {
            ID,
            DIR,
            template,
            threshold,
            auth,
            DIR_IN,
            INTEGER
        }
        #endregion

        /**
        * tell the calling object (generally cmd.exe) if the command did work
        */
        private static bool DidSuccess(Command commandResponse)
        {
            // Same as testing for a non-negative value: the five members checked are exactly the
            // negative ones.
            if (commandResponse != Command.NO_ANSWER && commandResponse != Command.UNKNOWN_COMMAND && commandResponse != Command.UNKNOWN_ERROR && commandResponse != Command.UNKNOWN_PARAMETERS && commandResponse != Command.UNKNOWN_USER)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Returns the inner text of the first element named after the command in the embedded
        /// HELP.xml, e.g. "GET_USER" returns the GET_USER element's text. When no element matches,
        /// Item(0) is null and reading InnerText throws, so the catch falls back to the ERROR
        /// element.
        /// </summary>
        private static string Get_HELP_FILE(string command)
        {
            string result = "";
            //testing if the passed value is a valid command
            //append info
            Assembly _assembly = Assembly.GetExecutingAssembly();
            Stream resourceStream = null;
            try
            {
                resourceStream = _assembly.GetManifestResourceStream("Hand_Reader.HELP.xml");
                using (StreamReader reader = new StreamReader(resourceStream))
                {
                    // The StreamReader now owns the stream and disposes it, so clearing the local
                    // keeps the finally block from disposing it a second time.
                    resourceStream = null;
                    //load the xml resource in to the doc
                    XmlDocument resource = new XmlDocument();
                    resource.Load(reader);
                    try
                    {
                        result = resource.GetElementsByTagName(command).Item(0).InnerText;
                    }
                    catch (Exception)
                    {
                        result = resource.GetElementsByTagName("ERROR").Item(0).InnerText;
                    }
                }//stream is disposed automaticaly
            }
            finally
            {
                //incase of a crash bethor disposing
                if(resourceStream != null) resourceStream.Dispose();
            }
            return result;
        }
        /// <summary>
        /// Returns true only when parm fits the given kind. It only checks; callers parse the text
        /// again afterwards.
        /// </summary>
        private static bool TestParm(string parm, Params parmName)
        {
            bool result = false;
            string[] template;
            long temp;
            switch (parmName)
            {
                case Params.DIR:
                    // Accepts any path with a file-name part, e.g. "out/user.json", and rejects
                    // one ending in a separator such as "out/". The folder need not exist.
                    if (Path.GetFileName(parm) != "") result = true;
                    break;
                case Params.DIR_IN:
                    if (File.Exists(parm)) result = true;
                    break;
                case Params.ID:
                    if (long.TryParse(parm, out temp) && temp >= ReaderManger.MIN_ID && temp <= ReaderManger.MAX_ID) result = true;
                    break;
                case Params.auth:
                    if (long.TryParse(parm, out temp) && temp >= 0 && temp <= ReaderManger.HIGHEST_AUTH) result = true;
                    break;
                case Params.threshold:
                    // Zero passes on its own even though it is below MIN_THRESHOLD.
                    if (long.TryParse(parm, out temp) && (temp == 0 || temp >= ReaderManger.MIN_THRESHOLD) && temp <= ReaderManger.MAX_THRESHOLD) result = true;
                    break;
                case Params.template:
                    template = parm.Split(',');
                    // Needs two to nine hex parts, which fits the nine-byte buffer EnrollUser
                    // fills; "20,3A" passes, while "20" alone or ten parts fail. A part that is
                    // not hex prints the exception and fails the test, and the loop still checks
                    // the remaining parts.
                    if (template.Length > 1 && template.Length <= 9) 
                    {
                        result = true;
                        foreach (string num in template)
                        {
                            try
                            {
                                temp = Convert.ToInt64(num, 16);
                            }
                            catch(Exception e)
                            {
                                System.Console.WriteLine(e.ToString());
                                result = false;
                            }
                        }
                    }
                    break;
                case Params.INTEGER:
                    int number;
                    
                    result = int.TryParse(parm, out number);
                    break;
                default:
                    result = false;
                    break;
            }
            return result;
        }
        /// <summary>
        /// Runs the command named in arguments[0] with the parameters after it and returns the
        /// Command state used as the exit code. The int result holds the reader-level outcome as
        /// TRUE or FALSE, and after the switch it decides whether the reader's error text replaces
        /// programLog.ExtraInfo. reader is null only when called for HELP, whose branch never reads
        /// it.
        /// </summary>
        private static Command ParseCommand(string[] arguments , ReaderManger reader)
        {
            // Starts at FALSE, so branches that never assign it (OPEN_DOOR, KILL_SERVER,
            // RESUME_SERVER, APPROVE) still hold FALSE at the end.
            int result = FALSE;
            // Stays UNKNOWN_COMMAND when no branch sets another state. Examples are ENROLL_USER
            // with one or three parameters, ADD_USER with other than three, and ENROLL_USER_FILE
            // with an empty list.
            Command generalRes = Command.UNKNOWN_COMMAND;
            NamedPipeClientStream clientStream;
            //data holders
            RSI_RESULTS resContainer = new RSI_RESULTS();

            switch (arguments[0])
            {
                case "OPEN_DOOR":
                    // Needs exactly one parameter that parses as int; it is handed to OpenDoor
                    // unchanged.
                    if (arguments.Length == 2 && TestParm(arguments[1], Params.INTEGER))
                    {
                        if(reader.Connect() == TRUE)
                        {
                            reader.OpenDoor(int.Parse(arguments[1]));
                            generalRes = Command.OPEN_DOOR;
                        }
                        else
                        {
                            generalRes = Command.NO_ANSWER;
                        }
                    }
                    else
                    {
                        generalRes = Command.UNKNOWN_PARAMETERS;
                    }
                    break;
                case "ENROLL_USER":
                    if (reader.Connect() == TRUE)
                    {
                        // Two parameters use the shorter overload's default threshold and
                        // authority, and four set them explicitly. More than four are treated like
                        // two, with the extras ignored.
                        if (arguments.Length == 3 || arguments.Length > 5)
                        {
                            generalRes = EnrollUser(reader, arguments[1], arguments[2], out result); 
                        }
                        if (arguments.Length == 5)
                        {
                            generalRes = EnrollUser(reader, arguments[1], arguments[2], arguments[3], arguments[4], out result);
                        }
                    }
                    else
                    {
                        generalRes = Command.NO_ANSWER;
                    }
                    break;
                case "GET_USER":
                    if (reader.Connect() == TRUE)
                    {
                        if (arguments.Length == 3)
                        {
                            generalRes = GetUser(reader, arguments[1], arguments[2], out result);
                        }
                        else
                        {
                            generalRes = Command.UNKNOWN_PARAMETERS;
                        }
                    }
                    else
                    {
                        generalRes = Command.NO_ANSWER;
                    }
                    break;
                case "GET_LOG":
                    if (reader.Connect() == TRUE)
                    {
                        // The records come from GetReaderLogs after FillLog. The file is written
                        // only when at least one record exists, and its name is built from the
                        // whole address argument, including any &-suffix.
                        result = reader.FillLog();
                        string dir = ("Logs/Logs" + programLog.deviceIP + ".log");
                        if (reader.GetReaderLogs().Length != 0) Utils.Jsonify(dir , reader.GetReaderLogs(),true);
                        generalRes = Command.GET_LOG;
                    }
                    else
                    {
                        generalRes = Command.NO_ANSWER;
                    }
                    break;
                case "DELETE_USER":
                    if(reader.Connect() == TRUE)
                    {
                        if (arguments.Length == 2)
                        {
                            generalRes = DeleteUser(reader, arguments[1], out result);
                        }
                        else
                        {
                            generalRes = Command.UNKNOWN_PARAMETERS;
                        }
                        // A delete that reached the reader but returned FALSE becomes
                        // UNKNOWN_ERROR; a parameter error keeps UNKNOWN_PARAMETERS.
                        generalRes = generalRes != Command.UNKNOWN_PARAMETERS && result == FALSE ? Command.UNKNOWN_ERROR : generalRes;

                    }
                    else
                    {
                        generalRes = Command.NO_ANSWER;
                    }
                    break;
                /////command communicating with a diffrent program
                case "KILL_SERVER":
                    if(arguments.Length == 1)
                    {
                        // Sends KILL to the service at the reader's address and releases the pipe
                        // right after writing.
                        if(Utils.ConnectToAuthSystem(reader.GetIP(), out clientStream))
                        {
                            Utils.WriteToNamedPipe("KILL", clientStream);
                            clientStream.Dispose();
                            clientStream.Close(); clientStream = null;
                            generalRes = Command.KILL_SERVER;
                        }
                        else
                        {
                            generalRes = Command.NO_ANSWER;
                        }
                    }
                    else
                    {
                        generalRes = Command.UNKNOWN_PARAMETERS;
                    }
                    break;
                case "RESUME_SERVER":
                    if (arguments.Length == 1)
                    {
                        generalRes = ResumeServer(reader.GetIP(), out clientStream);
                    }else
                    {
                        generalRes = Command.UNKNOWN_PARAMETERS;
                    }
                    break;
                case "PING":
                    if (reader.Connect() == TRUE)
                    {
                        // GetStatus queries the reader before IsConnected is read; both the
                        // returned state and result follow IsConnected.
                        reader.GetStatus();
                        generalRes = reader.IsConnected() ? (Command.PING) : (Command.NO_ANSWER);
                        result = reader.IsConnected()? TRUE : FALSE ;
                    }
                    else
                    {
                        generalRes = Command.NO_ANSWER;
                    }
                    break;
                case "ENROLL_USER_FILE":
                    if (reader.Connect() == TRUE)
                    {
                        // The path is read only after the length check, so a missing one gives
                        // UNKNOWN_PARAMETERS.
                        if (arguments.Length == 2 && TestParm(arguments[1], Params.DIR_IN))
                        {
                            string filepath = arguments[1];
                            var list = PersonRecored.fromJSON(filepath);
                            // result stays FALSE once any person fails to enroll.
                            result = TRUE;
                            // A null or empty list skips the loop, leaving generalRes at
                            // UNKNOWN_COMMAND while result is TRUE.
                            if(list != null)
                                foreach (var person in list)
                                {
                                    result = result & reader.Enroll_User(person);
                                    // Because result stays FALSE after the first failure, people
                                    // enrolled later get no line here even when their own
                                    // enrollment succeeded.
                                    programLog.ExtraInfo += result == TRUE ? ( "the user " + person.ID + " was enrolled\n from file " + Path.GetFullPath(filepath) + "\n") : (string.Empty);
                                    generalRes = Command.ENROLL_USER_FILE;
                                }
                        }
                        else
                        {
                            generalRes = Command.UNKNOWN_PARAMETERS;
                        }
                    }
                    else
                    {
                        generalRes = Command.NO_ANSWER;
                    }
                    break;
                case "ADD_USER":
                    if (reader.Connect(true) == TRUE)
                    {
                        Console.WriteLine(arguments.Length);
                        // Three parameters are needed in this order: ID, threshold, authority
                        // level. The argument count is printed first.
                        if (arguments.Length == 4)
                        {
                            generalRes = AddUser(reader, arguments[1], arguments[2], arguments[3],out result);
                        }
                    }
                    else
                    {
                        generalRes = Command.NO_ANSWER;
                    }
                    break;
                case "HELP":
                    if (arguments.Length >= 2)
                    {
                        Console.WriteLine(Get_HELP_FILE(arguments[1]));
                        generalRes = Command.HELP;
                    }else
                    {
                        Console.WriteLine(Get_HELP_FILE("HELP"));
                        generalRes = Command.HELP;
                    }
                    // Waits for a key press before returning, also when help is shown for an
                    // unknown command through the default branch.
                    Console.WriteLine("Press any key to Continue...");
                    Console.ReadKey();
                    break;
                case "APPROVE":
                    // arguments[1] is only forwarded to WriteToApproveFile.
                    if (arguments.Length < 2)
                    {
                        generalRes = Command.UNKNOWN_PARAMETERS;
                    }
                    else if(reader.Connect() == TRUE)
                    {
                        Console.WriteLine("APPROVE: reader has connected");
                        reader.UpdateReaderStatus();
                        // A result is fetched only when verify_rdy in the refreshed status is
                        // non-zero. Otherwise APPROVE is returned with nothing read or written.
                        if (reader.GetStatus().verify_rdy != 0)
                        {
                            reader.reader.CmdGetResults(resContainer);
                            Console.WriteLine(DateTime.Now.ToString() + ": Some one tried to enter " + resContainer.pID.GetID());
                            // Only attempts scoring below 500 are written to the approve file.
                            if (resContainer.score < 500)
                            {
                                Utils.WriteToApproveFile(resContainer.pID.GetID(), reader.GetIP(), arguments[1], 0);
                            }
                        }
                        generalRes = Command.APPROVE;
                    }
                    else
                    {
                        generalRes = Command.NO_ANSWER;
                    }
                    break;
                default:
                    //incase of unknown arg
                    ParseCommand(new string[] { "HELP" }, null);
                    // The help call above passes a null reader, which its branch never reads. Its
                    // returned state is discarded in favour of UNKNOWN_COMMAND.
                    generalRes = Command.UNKNOWN_COMMAND;
                    break;
            }
            // Only successful states with result below TRUE take the reader's error text, which
            // replaces whatever ExtraInfo held. Failed states keep the message their helper wrote.
            if(DidSuccess(generalRes) && result < TRUE && reader != null)
            {
                programLog.ExtraInfo = reader.GetError();
            }
            return generalRes;
        }
        /// <summary>
        /// Sends "Pause" over a named pipe to the service at IP, then disposes the pipe and nulls
        /// the out variable. Returns NO_ANSWER when the pipe cannot be opened.
        /// </summary>
        private static Command PauseServer(string IP , out NamedPipeClientStream clientStream)
        {
            if (Utils.ConnectToAuthSystem(IP, out clientStream))
            {
                Utils.WriteToNamedPipe("Pause", clientStream);
                clientStream.Dispose();
                clientStream.Close(); clientStream = null;
                return Command.PAUSE_SERVER;
            }
            else
            {
                return Command.NO_ANSWER;
            }
        }
        /// <summary>
        /// Counterpart of PauseServer that sends "UnPause". Main calls it after each non-SERVER
        /// command, and the RESUME_SERVER command calls it directly.
        /// </summary>
        private static Command ResumeServer(string IP, out NamedPipeClientStream clientStream)
        { 
            if (Utils.ConnectToAuthSystem(IP, out clientStream) )
            {
                Utils.WriteToNamedPipe("UnPause", clientStream);
                clientStream.Dispose();
                clientStream.Close(); clientStream = null;
                return Command.RESUME_SERVER;
            }
            else
            {
                return Command.NO_ANSWER;
            }
        }
        private static Command DeleteUser(ReaderManger reader, string _ID, out int result)
        {
            // An ID that fails validation is passed on as null, leaving the outcome to the reader
            // call; anything other than TRUE becomes UNKNOWN_ERROR.
            string ID = TestParm(_ID, Params.ID) ? _ID : null; //test the parm
            result = reader.DeleteUser(ID); //attempt to delete the user
            if (result != TRUE)
            {
                return Command.UNKNOWN_ERROR;
            } else
            {
                return Command.DELETE_USER;
            }
        }
        /// <summary>
        /// Reads the user _ID from the reader into a fresh PersonRecored and, when found, saves it
        /// as JSON at dir. An invalid ID gives UNKNOWN_PARAMETERS and an unknown user gives
        /// UNKNOWN_USER. An invalid dir still gives GET_USER, but no file is written and ExtraInfo
        /// is left empty.
        /// </summary>
        private static Command GetUser(ReaderManger reader, string _ID, string dir, out int result)
        {
            result = FALSE;
            Command generalRes = Command.UNKNOWN_PARAMETERS;
            string ID = TestParm(_ID, Params.ID) ? _ID : null; //test the pram
            PersonRecored person = new PersonRecored();

            if (ID != null)
            {
                result = reader.GetUser(ID, person);
                generalRes = result == TRUE ? Command.GET_USER : Command.UNKNOWN_USER;
                programLog.ExtraInfo = result != TRUE ? ("data wasn't stored unknown user\n") : string.Empty;
            }
            else
            {
                result = FALSE;
            }

            if (result == TRUE && TestParm(dir, Params.DIR))
            {
                Utils.Jsonify(dir, person, false);
                programLog.ExtraInfo = result == TRUE ? ("data was stored in " + Path.GetFullPath(dir)) : (string.Empty);
            }
            return generalRes;
        }
        /// <summary>
        /// Every parameter is checked before the reader is called, and any failed check forces
        /// UNKNOWN_PARAMETERS and skips enrollment. Empty threshold and authority strings skip
        /// those checks and keep 0 for both. A reader call returning other than TRUE gives
        /// UNKNOWN_ERROR.
        /// </summary>
        private static Command EnrollUser(ReaderManger _reader, string _ID, string _template, string _threshold, string _auth, out int result)
        {
            Command generalRes = Command.UNKNOWN_PARAMETERS;
            string ID = string.Empty;
            RSI_AUTHORITY_LEVEL auth = 0;
            // Template parts fill from index 0 and the rest stay zero, e.g. "20,3A" gives 0x20,
            // 0x3A and seven zero bytes.
            byte[] template = new byte[9]; //at most 9 4 bits
            ushort threshold = 0;
            result = FALSE;
            //test the params 
            if (_ID != null && _template != null && _ID != string.Empty && _template != string.Empty)
            {
                //test the parms
                generalRes = Command.ENROLL_USER;
                // A null or empty _ID never reaches this line, so ID stays string.Empty;
                // generalRes then stays UNKNOWN_PARAMETERS, which skips the enrollment.
                ID = TestParm(_ID, Params.ID) ? _ID : null ;
                if(TestParm(_template, Params.template))
                {
                    PersonRecored.StringToByreArray(ref template, _template);
                }
                else
                {
                    generalRes = Command.UNKNOWN_PARAMETERS;
                }
            }
            if (_threshold != string.Empty && _auth != string.Empty)
            {
                //test the params
                if (TestParm(_threshold, Params.threshold))
                { 
                    threshold = ushort.Parse(_threshold);
                }
                else
                {
                    generalRes = Command.UNKNOWN_PARAMETERS;
                }

                if (TestParm(_auth, Params.auth)) {
                    auth = (RSI_AUTHORITY_LEVEL)int.Parse(_auth);
                } else {
                    generalRes = Command.UNKNOWN_PARAMETERS;
                }
            }
            //if both were successfuly and have valid paramams we shall proceede to the enrollment
            if (ID != null && template != null && generalRes != Command.UNKNOWN_PARAMETERS)
            {
                // template is never null here, so only a validated ID and the parameter state gate
                // this call.
                result = _reader.Enroll_User(ID, template, threshold, auth);
                programLog.ExtraInfo = result == TRUE ? ("the user " + ID + " was enrolled") : (string.Empty);
                generalRes = result == TRUE ? Command.ENROLL_USER : Command.UNKNOWN_ERROR;
            }
            //the params were unvaild need to make an error'
            else
            {
                generalRes = Command.UNKNOWN_PARAMETERS;
            }
            return generalRes;
        }
        private static Command EnrollUser(ReaderManger reader , string _ID , string _template , out int result)
        {
            // The default threshold 100 and authority 0 are passed as text, so they still go
            // through the threshold and authority checks.
            return EnrollUser(reader, _ID, _template, "100", "0", out result);
        }
        /// <summary>
        /// Same checks as EnrollUser but without a template, followed by AddNewUser. The message
        /// and the final state are also printed to the console.
        /// </summary>
        private static Command AddUser(ReaderManger _reader,string _ID, string _threshold, string _auth, out int result)
        {
            Command generalRes = Command.UNKNOWN_PARAMETERS;
            string ID = string.Empty;
            RSI_AUTHORITY_LEVEL auth = 0;
            ushort threshold = 0;
            result = FALSE;
            //test the params 
            if (_ID != null  && _ID != string.Empty )
            {
                //test the parms
                generalRes = Command.ENROLL_USER;
                ID = TestParm(_ID, Params.ID) ? _ID : null;
            }
            // As in EnrollUser, empty threshold and authority strings skip the checks and leave
            // both at 0.
            if (_threshold != string.Empty && _auth != string.Empty)
            {
                //test the params
                if (TestParm(_threshold, Params.threshold))
                {
                    threshold = ushort.Parse(_threshold);
                }
                else
                {
                    generalRes = Command.UNKNOWN_PARAMETERS;
                }

                if (TestParm(_auth, Params.auth))
                {
                    auth = (RSI_AUTHORITY_LEVEL)int.Parse(_auth);
                }
                else
                {
                    generalRes = Command.UNKNOWN_PARAMETERS;
                }
            }
            //if both were successfuly and have valid paramams we shall proceede to the enrollment
            if (ID != null && generalRes != Command.UNKNOWN_PARAMETERS)
            {
                result = _reader.AddNewUser( ID, auth, threshold);
                programLog.ExtraInfo = result == TRUE ? ("the user " + ID + " was enrolled") : ("the user " + ID + " not enrolled");
                Console.WriteLine(programLog.ExtraInfo);
                generalRes = result == TRUE ? Command.ADD_USER : Command.UNKNOWN_ERROR;
            }
            //the params were unvaild need to make an error'
            else
            {
                generalRes = Command.UNKNOWN_PARAMETERS;
            }
            Console.WriteLine(generalRes);
            return generalRes;
        }


        /// <summary>
        /// Expects the command, its parameters and the reader address last, optionally preceded by
        /// SERVER. For example, SERVER GET_USER 5 out.json host&amp;2 gives argsShift 1, address
        /// host&amp;2 and serialParams GET_USER 5 out.json. Runs starting with HELP, or with fewer
        /// than two arguments, only show help.
        /// </summary>
        static void Main(string[] args)
        {
            ReaderManger reader = null;
            // Exit code; stays NO_ANSWER (-1) unless a branch below sets it.
            Command result = Command.NO_ANSWER;
            //standart input validation, should be overwritten in cases of help being the first command
            if (args.Length > 1 && args[0] != "HELP")
            {
               NamedPipeClientStream clientStream;
               // With SERVER first, the pause and resume messages to the pipe service are skipped
               // and the command starts at args[1].
               bool server =  args[0] == "SERVER" ; //we have to remmember that this is the server account, but still not emmit throug file
                int argsShift = (server) ? 1 : 0;
                Console.WriteLine("Enterd with " + args[argsShift]); //for testing pulse
                /////////////////////////connect to the reader/////////////
                //get the IP and put in a different state
                string IP = args[args.Length - 1];
                programLog.deviceIP = IP;
                // Holds everything between the optional SERVER and the address, so ParseCommand
                // never sees the address.
                string[] serialParams = new string[args.Length - 1 - argsShift];
                for (int i = 0; i < serialParams.Length; i++)
                {
                    serialParams[i] = args[i + argsShift];
                }
                //reader is now set to the available reader logic
                string[] row = IP.Split('&');
                // An address of the form host&N splits into the host and a byte N for
                // ReaderManger, e.g. host&2 gives host and 2; without & the byte is 0. byte.Parse
                // throws for a suffix outside 0 to 255, and this happens before the try below.
                if (row.Length > 1)
                {
                    reader = new ReaderManger(row[0], byte.Parse(row[1]));
                }
                else
                {
                    reader = new ReaderManger(IP, 0);
                }
                if (!server) PauseServer(reader.GetIP(), out clientStream);
                //do the desired commands 
                try
                {
                    result = ParseCommand(serialParams, reader);
                }
                catch (Exception e)
                {
                    // A failed command still closes the reader, answers and resumes the service.
                    Console.WriteLine(e.ToString());
                    result = Command.UNKNOWN_ERROR;
                }
                //close the connection with the reader
                reader.Dispose();
                // The logged command is the first argument after the optional SERVER, and
                // ReturnState is the name of the final Command member.
                programLog.FillFeilds(DidSuccess(result), args[argsShift], Enum.GetName(typeof(Command), result));
                ////setting the response of the program for later use in a file
                Utils.JsonifyOverwrite( ("Responses/Response" + reader.GetIP() +".json"), programLog);
                // Resumes only after the response file is written, and only when the service was
                // paused above.
                if (!server) ResumeServer(reader.GetIP(), out clientStream);
            }else //incase of help been called or a bad amomunt of params
            {
                if (args.Length > 0 && args[0] == "HELP")
                {
                    // HELP receives the whole argument list, so a second argument picks the topic.
                    result = ParseCommand(args, null);
                }
                else
                {
                    // Without its address a command has no reader: the help is shown instead.
                    ParseCommand(new string[] { "HELP" }, null);
                    // Exit code -4.
                    result = Command.UNKNOWN_PARAMETERS;
                }
            }
            //close the program altogether
            Environment.Exit((int)result);
        }
    }

}
