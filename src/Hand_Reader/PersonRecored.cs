/*
 * Holds one hand-reader user as flat values that serialize to JSON, filled from the reader's
 * RSI_USER_RECORD. Template bytes are kept as comma-separated hex text. ByteArrayToIntString
 * produces that text from a record, and StringToByreArray turns it back into bytes before
 * enrollment.
 */
using RecogSys.RdrAccess;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using System.Collections.Generic;


namespace Hand_Reader {
    public class PersonRecored {
        /// <summary>
        /// Fixed starting values. Newtonsoft calls this constructor in fromJSON and then overwrites
        /// each property found in the file.
        /// </summary>
        public PersonRecored() {
            ID = "123444";
            TemplateVector = "20,30,40,55,6A,2B,4C,15,6A";
            EnumAuth = 0;
            RejectThreshold = 100;
            TimeZone = 0;
        }
        public PersonRecored(RSI_USER_RECORD recored)
        {
            ID = recored.pID.GetID(true);
            TemplateVector = ByteArrayToIntString(recored.pTemplateVector.Get());
            EnumAuth = (int)recored.authorityLevel;
            RejectThreshold = recored.rejectThreshold;
            TimeZone = recored.timeZone;
        }
        public static PersonRecored FromRec(PersonRecored person, RSI_USER_RECORD recored)
        {
            if (person == null || (object)recored == null) return null;
            person.ID = recored.pID.GetID(true);
            person.TemplateVector = ByteArrayToIntString(recored.pTemplateVector.Get());
            person.EnumAuth = (int)recored.authorityLevel;
            person.RejectThreshold = recored.rejectThreshold;
            person.TimeZone = recored.timeZone;
            return person;
        }
        /// <summary>
        /// Writes each byte as uppercase hex without padding, joined by commas, e.g. {0x20, 0x0A}
        /// gives "20,A". The array needs at least one element, because template[0] is read before
        /// the loop.
        /// </summary>
        public static string ByteArrayToIntString(byte[] template)
        {
            string DataTemp = $"{template[0]:X}";
            for (int i = 1; i < template.Length; i++)
            {
                DataTemp = $"{DataTemp},{template[i]:X}";
            }
            return DataTemp;
        }
        /// <summary>
        /// Parses each comma-separated part as base 16 and stores it at the same index, e.g. "20,A"
        /// sets template[0]=0x20 and template[1]=0x0A. The array must have room for every part, and
        /// entries past the last part keep their old values.
        /// </summary>
        public static void StringToByreArray(ref byte[] template, string DataTemp)
        {
            string[] byteStr = DataTemp.Split(',');
            for (int i = 0; i < byteStr.Length; i++)
            {
                template[i] = (byte)System.Convert.ToInt16(byteStr[i],16);
            }
        }
        /// <summary>
        /// Returns null when no file exists at dir.
        /// </summary>
        public static  List<PersonRecored> fromJSON(string dir) 
        {
            List<PersonRecored> result = null;
            // deserialize JSON directly from a file
            if (File.Exists(dir))
            {
                result = JsonConvert.DeserializeObject<List<PersonRecored>>(File.ReadAllText(dir));
            }
            return result;
        }
        [JsonIgnore]
        public string xmlErrors;
        [JsonIgnore]
        public static StringBuilder stringXmlError = new StringBuilder();
        public string ID { get; set; }
        public string TemplateVector { get; set; }
        public int EnumAuth { get; set; }
        public ushort RejectThreshold { get; set; }
        public byte TimeZone { get; set; }
    }

}
