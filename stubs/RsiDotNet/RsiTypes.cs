// Replaces the data types of the reader maker's .NET SDK (RecogSys.RdrAccess), which can't be had
// here. Only the members that Hand_Reader and the reader stand-in use; they travel as JSON.
using System;
using Newtonsoft.Json;

namespace RecogSys.RdrAccess
{
    public enum RSI_AUTHORITY_LEVEL
    {
        AUTH_ANY = 0,
        AUTH_HIGHEST = 5
    }

    public enum RSI_OUTPUT_STATE
    {
        RSI_OUT_UNLOCK = 0,
        RSI_OUT_LOCK = 1
    }

    public enum RSI_ERROR
    {
        RSI_ERR_NONE = 0,
        RSI_ERR_NO_RESPONSE = 1,
        RSI_ERR_CMD_FAILED = 2
    }

    public enum RSI_DATA_ERROR
    {
        RSI_DATA_ERR_NONE = 0,
        RSI_DATA_ERR_UNKNOWN_ID = 1
    }

    public enum RSI_PROMPT
    {
        PROMPT_WAIT_FOR_ID = 0
    }

    /// <summary>
    /// The reader's datalog codes, the same numbers as Hand_Reader's ReaderLog.LogType.
    /// </summary>
    public enum RSI_DATALOG_FORMAT
    {
        DATALOG_FORMAT_EMPTY = 0,
        DATALOG_FORMAT_ENROLL = 1,
        DATALOG_FORMAT_ID_UNKNOWN = 3,
        DATALOG_FORMAT_DENIED = 6,
        DATALOG_FORMAT_VERIFIED = 7,
        DATALOG_FORMAT_MAN_REMOVE = 8
    }

    public class RSI_STATUS
    {
        public byte any_key, auxo_st, aux_in1, aux_in2, aux_out1, aux_out2, aux_st, cmd_bsy, dlog_rdy;
        public byte door_st, failed_cmd, h_read, id_nim, kp_id, led1, led2, led3, led4, lock_st;
        public byte monStat, res_sys, rex_st, rslts_rdy, sysStat0, sysStat1, tmpr_st, verify_rdy;
    }

    public class RSI_ID
    {
        [JsonProperty]
        private string id;

        public void SetID(string ID)
        {
            id = ID;
        }

        public string GetID()
        {
            return id;
        }

        public string GetID(bool trimLeadingZeros)
        {
            return trimLeadingZeros && id != null ? id.TrimStart('0').PadLeft(1, '0') : id;
        }
    }

    public class RSI_TEMPLATE
    {
        [JsonProperty]
        private byte[] bytes = new byte[9];

        public byte[] Get()
        {
            return bytes;
        }

        public void Set(byte[] template)
        {
            bytes = template;
        }
    }

    public class RSI_TEXT
    {
        [JsonProperty]
        private string text = "";

        public string Get()
        {
            return text;
        }

        public void Set(string value)
        {
            text = value;
        }
    }

    public class RSI_USER_RECORD
    {
        public RSI_ID pID = new RSI_ID();
        public RSI_TEMPLATE pTemplateVector = new RSI_TEMPLATE();
        public RSI_AUTHORITY_LEVEL authorityLevel;
        public ushort rejectThreshold;
        public byte timeZone;
    }

    public class RSI_RESULTS
    {
        public RSI_ID pID = new RSI_ID();
        public ushort score;
    }

    public class RSI_LAST_TEMPLATE : IDisposable
    {
        public RSI_TEMPLATE pTemplateVector = new RSI_TEMPLATE();

        public void Dispose()
        {
        }
    }

    public class RSI_DISPLAY_MESSAGE
    {
        public RSI_TEXT pMsg = new RSI_TEXT();
    }

    public class RSI_READER_INFO
    {
    }

    /// <summary>
    /// The reader keeps a two-digit year.
    /// </summary>
    public class RSI_TIMESTAMP
    {
        public int year, month, day, hour, minute, second;
    }

    public class RSI_DATALOG
    {
        public RSI_DATALOG_FORMAT format;
        public RSI_TIMESTAMP pTimestamp = new RSI_TIMESTAMP();
        public RSI_ID pRawData1 = new RSI_ID(), pRawData2 = new RSI_ID(), pOperand = new RSI_ID(), pOperator = new RSI_ID();
        public RSI_TEXT pDepartment = new RSI_TEXT(), pMenuData = new RSI_TEXT(), pResetCause = new RSI_TEXT();
        public ushort newThreshold, taCode, bootStatus;
        public byte bitNumber, languageChanged, dateFormatChanged, linePowerLost, linePowerRestored;
        public byte switchedToDaylightSavings, switchedFromDaylightSavings, unitWasReset, forcedColdBoot, forcedWarmBoot;
        public byte forcedReboot, warmBoot, coldBoot, auxIn1Asserted, auxIn2Asserted;
        public byte globalRestrictionsTurnedOn, globalRestrictionsTurnedOff;
    }
}
