/*
 * Turns one RSI_DATALOG entry from the reader into a flat record for JSON output. Numeric codes
 * become enum names, each 0/1 flag becomes a bool, and identifier and text buffers become strings.
 * The raw record and its LogType value stay out of the JSON. The two constructors fill the same
 * fields and differ only in the timestamp source: a time passed by the caller, or the entry's own
 * date fields.
 */
using RecogSys.RdrAccess;
using System;
using Newtonsoft.Json;

namespace Hand_Reader {

    public class ReaderLog {

        /// <summary>
        /// Private and used only to turn log.bitNumber into a name. A value with no member here,
        /// such as 13, leaves bitNumber null, because Enum.GetName returns null for undefined
        /// values.
        /// </summary>
        private enum BitNumberEnum
        {
            READER_WAS_TEMPERD                         = 0,
            OUT_OF_TIME_ZONE_TRY                       = 1,
            SAME_ID_REPETED_ERROR                      = 2,
            DURESS_CAL_WAS_MADE                        = 3,
            INPUT_WAS_RECIVED_AUX1                     = 4,
            INPUT_WAS_RECIVED_AUX2                     = 5,
            TOO_LONG_DOOR_OPEN                         = 6,
            VALID_ID_INVALID_HAND                      = 7,
            F1_PRESSED                                 = 8,
            F2_PRESSED                                 = 9,
            LOST_EXTERNL_POWER                         = 10,
            THE_DOOR_IS_UNLOCKED                       = 11,
            DATA_ENTERD_ON_AUX_KEYPAD                  = 12
        }
        /// <summary>
        /// Member values equal the reader's log.format codes, so the cast and the name lookup both
        /// land on the matching entry. A code above 51 gives a null Type.
        /// </summary>
        public enum LogType
        {
            BUFFER_EMPTY = 0,
            USER_ENROLLED = 1,
            NO_HAND_READ = 2,
            IDENTITY_UNKNOWN = 3,
            EXIT_GRANTED = 4,
            SCORE_IS = 5,
            ACCESS_DENIED = 6,
            IDENTITY_VERIFIED = 7,
            USER_REMOVED = 8,
            ENTER_COMMAND_MODE = 9,
            LEAVE_COMMAND_MODE = 10,
            RECALIBRATED = 11,
            TWO_MAN_TIMEOUT = 12,
            DOOR_FORCED_OPEN = 13,
            TAMPER_ACTIVATED = 14,
            SUPERVISOR_OVERRIDE = 15,
            NOT_IN_USE_ADDED_FROM_CARD = 16,
            AUX_INPUT_ON = 17,
            REQ_EXIT_ACTIVATED = 18,
            AUX_OUTPUT_ON = 19,
            BAUD_RATE_CHANGED = 20,
            MESSAGES_READ = 21,
            ADDRESS_CHANGED = 22,
            SITE_CODE_CHANGED = 23,
            TIME_AND_DATE_SET = 24,
            LOCK_SETUP_CHANGED  = 25,
            PASSWORDS_CHANGED = 26,
            REJECT_THRESHOLD_SET = 27,
            AUX_OUT_SETUP_CHANGED = 28,
            PRINTER_SETUP_CHANGED = 29,
            EXT_DATALOGS = 30,
            DOOR_OPEN_TOO_LONG = 31,
            USERS_LISTED = 32,
            DATA_BASE_SAVED = 33,
            DATA_BASE_RESTORED = 34,
            AMNESTY_PUNCH_GRANTED = 35,
            REJ_OVERRIDE_CHANGED = 36,
            AUTH_LEVEL_CHANGED = 37,
            OPER_MODE_CHANGED = 38,
            OUTPUT_MODE_CHANGED = 39,
            MAX_ID_LEN_CHANGED = 40,
            MEMORY_CLEARED = 41,
            ACCESS_REFUSED_TZ = 42,
            TIME_ZONES_CHANGED = 43,
            USER_TIME_ZONE_CHANGED = 44,
            DURESS_ALARM = 45,
            LOCK_OUTPUT_ON = 46,
            LOCK_OUTPUT_OFF = 47,
            AUX_OUTPUT_OFF = 48,
            SPECIAL_ENROLLMENT = 49,
            AUX_UNLOCK_WIEGAND = 50,
            TIME_RESTRICTIONS = 51
        }
        #region fields
        /// <summary>
        /// Name of the LogType member as text, so the JSON shows e.g. "USER_ENROLLED" instead of 1.
        /// </summary>
        public string Type;
        public DateTime Timestemp;
        public string Operand;
        public string Operator;
        public string Depratment;
        public string MenuData;
        public string bitNumber;
        public string pResetCause;
        public string deviceIP;
        public ushort Thereshold;
        public ushort taCode;
        public ushort bootStatus;
        /// <summary>
        /// Each bool from here on is true only when the matching log field equals exactly 1; any
        /// other value, such as 2, reads as false.
        /// </summary>
        public bool languageChanged;
        public bool dateFormatChanged;
        //pwoer
        public bool linePowerLost;
        public bool linePowerRestored;
        public bool switchedToDaylightSavings;
        public bool switchedFromDaylightSavings;
        public bool unitWasReset;
        public bool forcedColdBoot;
        public bool forcedWarmBoot;
        public bool forcedReboot;
        public bool warmBoot;
        public bool coldBoot;
        public bool auxIn1Asserted;
        public bool auxIn2Asserted;
        public bool globalRestrictionsTurnedOn;
        public bool globalRestrictionsTurnedOff;
        //////////////////////////////
        public string raw1;
        /// <summary>
        /// Together with raw1, holds the entry's two raw data buffers as text read through GetID.
        /// </summary>
        public string raw2;
        /// <summary>
        /// Keeps the original record on the object but out of the JSON. format below is excluded
        /// too, since Type already carries it as text.
        /// </summary>
        [JsonIgnore]
        public RSI_DATALOG log;
        [JsonIgnore]
        public LogType format;
        #endregion
        #region CTOR
        /// <summary>
        /// Leaves every field at its default, so JSON deserialization can create instances.
        /// </summary>
        public ReaderLog() {
        }
        /// <summary>
        /// Uses the caller's time instead of the entry's stored date; every other field is filled
        /// exactly as in the constructor below.
        /// </summary>
        public ReaderLog(RSI_DATALOG log ,DateTime time, string ip)
        {
            this.log = log;
            this.format = (LogType)log.format;
            // Enum.GetName yields null for a format code with no LogType member, while format
            // above still keeps the number.
            this.Type = Enum.GetName(typeof(LogType),(int)(log.format));
            Timestemp = time;
            raw1 = log.pRawData1.GetID();
            raw2 = log.pRawData2.GetID();
            Operand = log.pOperand.GetID();
            Operator = log.pOperator.GetID();
            Thereshold = log.newThreshold;
            taCode = log.taCode;
            Depratment = log.pDepartment.Get();
            MenuData = log.pMenuData.Get();
            bitNumber = Enum.GetName(typeof(BitNumberEnum), (int)log.bitNumber);
            languageChanged = log.languageChanged == 1;
            dateFormatChanged = log.dateFormatChanged == 1;
            linePowerLost = log.linePowerLost == 1;
            switchedFromDaylightSavings = log.switchedFromDaylightSavings == 1;
            switchedToDaylightSavings = log.switchedToDaylightSavings == 1;
            unitWasReset = log.unitWasReset == 1;
            forcedColdBoot = log.forcedColdBoot == 1;
            forcedWarmBoot = log.forcedWarmBoot == 1;
            warmBoot = log.warmBoot == 1;
            forcedReboot = log.forcedReboot == 1;
            coldBoot = log.coldBoot == 1;
            auxIn1Asserted = log.auxIn1Asserted == 1;
            auxIn2Asserted = log.auxIn2Asserted == 1;
            linePowerRestored = log.linePowerRestored == 1;
            globalRestrictionsTurnedOff = log.globalRestrictionsTurnedOff == 1;
            globalRestrictionsTurnedOn = log.globalRestrictionsTurnedOn == 1;
            // Kept as the raw number; the boot and reset bools above carry the decoded flags.
            bootStatus = log.bootStatus;
            pResetCause = log.pResetCause.Get();
            deviceIP = ip;
        }
        /// <summary>
        /// Same mapping as the constructor above, with the timestamp taken from the entry itself.
        /// </summary>
        public ReaderLog(RSI_DATALOG log ,string ip)
        {
            this.log = log;
            this.format = (LogType)log.format;
            this.Type = Enum.GetName(typeof(LogType), (int)(log.format));
            // The stored year counts from 2000, so a year field of 24 gives 2024. DateTime throws
            // ArgumentOutOfRangeException for an out-of-range field such as month 0, which fails
            // the whole construction.
            Timestemp = new DateTime(log.pTimestamp.year + 2000, log.pTimestamp.month, log.pTimestamp.day, log.pTimestamp.hour, log.pTimestamp.minute, log.pTimestamp.second);
            raw1 = log.pRawData1.GetID();
            raw2 = log.pRawData2.GetID();
            Operand = log.pOperand.GetID();
            Operator = log.pOperator.GetID();
            Thereshold = log.newThreshold;
            taCode = log.taCode;
            Depratment = log.pDepartment.Get();
            MenuData = log.pMenuData.Get();
            bitNumber = Enum.GetName(typeof(BitNumberEnum), (int)log.bitNumber);
            languageChanged = log.languageChanged == 1;
            dateFormatChanged = log.dateFormatChanged == 1;
            linePowerLost = log.linePowerLost == 1;
            switchedFromDaylightSavings = log.switchedFromDaylightSavings == 1;
            switchedToDaylightSavings = log.switchedToDaylightSavings == 1;
            unitWasReset = log.unitWasReset == 1;
            forcedColdBoot = log.forcedColdBoot == 1;
            forcedWarmBoot = log.forcedWarmBoot == 1;
            warmBoot = log.warmBoot == 1;
            forcedReboot = log.forcedReboot == 1;
            coldBoot = log.coldBoot == 1;
            auxIn1Asserted = log.auxIn1Asserted == 1;
            auxIn2Asserted = log.auxIn2Asserted == 1;
            linePowerRestored = log.linePowerRestored == 1;
            globalRestrictionsTurnedOff = log.globalRestrictionsTurnedOff == 1;
            globalRestrictionsTurnedOn = log.globalRestrictionsTurnedOn == 1;
            bootStatus = log.bootStatus;
            pResetCause = log.pResetCause.Get();
            deviceIP = ip;

        }
        #endregion
    }

}
