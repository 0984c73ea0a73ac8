using System;
using System.Collections.Generic;
using System.Globalization;
using EVREREN.SecurID.IxbeTra.exception;
using EVREREN.SecurID.IxbeTra.xml;
using EVREREN.SecurID.IxbeTra.xml.exception;

namespace EVREREN.SecurID.IxbeTra.sdtid
{
    /// <summary>
    /// Reads token attributes from one parsed SDTID document; each getter tries the per-token field
    /// first and falls back to the matching "Def" field when the first is null or empty.
    /// </summary>
    class SdtidTokenParser
    {
        private readonly SecurIDXmlParser _parser;
        private const string DEATHDATE_FORMAT = "yyyy/MM/ddTHH:mm:ssZ";
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="data">The token data.</param>
        public SdtidTokenParser(byte[] data, SecurIDXmlParser xmlParser)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            if (xmlParser == null)
            {
                throw new ArgumentNullException("xmlParser");
            }

            _parser = xmlParser;

            try
            {
                // Any failure while loading the XML is reported as XmlParseException and the
                // original exception is dropped, so callers see a single error type.
                _parser.Init(data, true);
            }
            catch (Exception)
            {
                throw new XmlParseException();
            }
        }

        /// <summary>
        /// Returns the xml encoding.
        /// </summary>
        /// <returns>The xml encoding.</returns>
        public string GetEncoding()
        {
            return _parser.GetEncoding();
        }

        /// <summary>
        /// Returns the PIN mode.
        /// </summary>
        /// <returns>The PIN mode.</returns>
        public int GetPinMode() {
            // 30 is returned when either field is missing entirely, or when the type field holds a
            // value other than 0 or 1.
            int pinMode = 30;
            string shearPinType = _parser.GetFirstField("PinType");
            if (shearPinType == null || shearPinType.Length == 0)
            {
                shearPinType = _parser.GetFirstField("DefPinType");
            }
            string addPin = _parser.GetFirstField("AddPIN");
            if (addPin == null || addPin.Length == 0)
            {
                addPin = _parser.GetFirstField("DefAddPIN");
            }
            
            // A present but empty field stays -1 here, which differs from a missing one: for
            // example, AddPIN "" with no type field gives 32, while a missing AddPIN gives 30.
            if (addPin != null && shearPinType != null) {
                int iAddPIN = -1;
                int iShearPinType = -1;
                if (addPin.Length > 0) {
                    // Convert.ToInt32 throws FormatException or OverflowException on non-numeric
                    // or out-of-range text; nothing here catches it.
                    iAddPIN = Convert.ToInt32(addPin);
                }
                if (shearPinType.Length > 0) {
                    iShearPinType = Convert.ToInt32(shearPinType);
                }
                // No variant type, decide based on iAddPIN alone
                if (iShearPinType == -1) {
                    switch(iAddPIN) {
                        case -1:
                            pinMode = 32;
                            break;
                        case 0:
                            pinMode = 31;
                            break;
                        case 1:
                            pinMode = 33;
                            break;
                        default:
                            break;
                    }
                }
                else if (iShearPinType == 0) {
                    switch(iAddPIN) {
                        case -1:
                        case 1:
                            pinMode = 33;
                            break;
                        case 0:
                            pinMode = 31;
                            break;
                        default:
                            break;
                    }
                }
                else if (iShearPinType == 1) {
                    // Type 1 yields 32 whatever AddPIN holds.
                    pinMode = 32;
                }
            }

            return pinMode;
        }

        /// <summary>
        /// Returns the algorithm value.
        /// </summary>
        /// <returns>The algorithm value.</returns>
        public int GetAlgorithm()
        {
            // 9 is returned when both fields are empty or the value is anything other than 0 or 1.
            int algorithm = 9;
            string field = _parser.GetFirstField("Alg");

            if (field == null || field.Length == 0)
            {
                field = _parser.GetFirstField("DefAlg");
            }

            if (field != null && field.Length > 0)
            {
                switch (Convert.ToInt32(field))
                {
                    case 0:
                        algorithm = 0;
                        break;
                    case 1:
                        algorithm = 1;
                        break;
                    default:
                        break;
                }
            }

            return algorithm;
        }

        /// <summary>
        /// Returns the PRN Length.
        /// </summary>
        /// <returns>The PRN Length.</returns>
        internal int GetPRNLength()
        {
            // Only 6 or 8 digits are accepted; any other number, or no field at all, gives 0.
            int prnLength = 0;
            string field = _parser.GetFirstField("Digits");

            if (field == null || field.Length == 0)
            {
                field = _parser.GetFirstField("DefDigits");
            }

            if (field != null && field.Length > 0)
            {
                prnLength = Convert.ToInt32(field);
                switch (prnLength)
                {
                    case 6:
                    case 8:
                        break;
                    default:
                        prnLength = 0;
                        break;
                }
            }

            return prnLength;
        }

        /// <summary>
        /// Returns the form factor.
        /// </summary>
        /// <returns>The form factor.</returns>
        public int GetFormFactor()
        {
            // Only the first character is tested, so "2" and "20" both give 1; every other value,
            // or no field, gives 2.
            int formFactor = 2;
            string field = _parser.GetFirstField("FormFactor");

            if (field == null || field.Length == 0)
            {
                field = _parser.GetFirstField("DefFormFactor");
            }

            if (field != null && field.Length > 0 && field.StartsWith("2"))
            {
                formFactor = 1;
            }

            return formFactor;
        }

        /// <summary>
        /// Returns the interval.
        /// </summary>
        /// <returns>The interval.</returns>
        public int GetInterval()
        {
            // Valid range is 1 to 86400 seconds (one day); out-of-range or missing values give 0.
            int interval = 0;
            string field = _parser.GetFirstField("Interval");

            if (field == null || field.Length == 0)
            {
                field = _parser.GetFirstField("DefInterval");
            }

            if (field != null && field.Length > 0)
            {
                interval = Convert.ToInt32(field);
                if (interval <= 0 || interval > 86400)
                {
                    interval = 0;
                }
            }

            return interval;
        }

        /// <summary>
        /// Returns the expiry date. The value returned is the number of milliseconds that have 
        /// passed since the Unix epoch. 
        /// (i.e., January 1st, 1970 12:00:00 am UTC Coordinated Universal Time)
        /// </summary>
        /// <returns>The expiry date.</returns>
        public long GetDeathDate() {
            // Returns milliseconds since 1970-01-01 UTC; for example, "1970/01/02T00:00:00Z"
            // yields 86400000.
            string field = _parser.GetFirstField("Death");
            // If this did not exist check for a defn'ed death date field
            if (field == null || field.Length < DEATHDATE_FORMAT.Length) {
                field = _parser.GetFirstField("DefDeath");
                field += "T00:00:00Z";
            }

            DateTime utc1970 = util.DateTimeExtensions.DateTimeEpoch;
            // ParseExact throws FormatException when the text does not match the format exactly.
            return (long) Math.Floor((DateTime.ParseExact(field, DEATHDATE_FORMAT, CultureInfo.InvariantCulture).ToUniversalTime() - utc1970).TotalMilliseconds);
        }


        /// <summary>
        /// Returns the serial number.
        /// </summary>
        /// <returns>The serial number.</returns>
        public string GetSerialNumber()
        {
            return _parser.GetFirstField("SN");
        }

        /// <summary>
        /// Returns the user first name.
        /// </summary>
        /// <returns>The user first name.</returns>
        public string GetUserFirstName()
        {
            return _parser.GetFirstField("UserFirstName");
        }

        /// <summary>
        /// Returns the user last name.
        /// </summary>
        /// <returns>The user last name.</returns>
        public string GetUserLastName()
        {
            return _parser.GetFirstField("UserLastName");
        }

        /// <summary>
        /// Returns the user login.
        /// </summary>
        /// <returns>The user login.</returns>
        public string GetUserLogin()
        {
            return _parser.GetFirstField("UserLogin");
        }

        /// <summary>
        /// Returns the nickname.
        /// </summary>
        /// <returns>The nickname.</returns>
        public string GetNickName()
        {
            return _parser.GetFirstField("Nickname");
        }

        /// <summary>
        /// Returns the token extended attribute string, if the tag TokenAttributes exists.
        /// If not, null is returned.
        /// </summary>
        /// <returns>The token extended attribute string.</returns>
        public string GetExtendedAttributes()
        {
            // Unlike the other getters, this returns the tag's contents rather than a single
            // field.
            return _parser.GetTagContents("TokenAttributes");
        }

        /// <summary>
        /// Returns the PRN mode.
        /// </summary>
        /// <returns>The PRN mode.</returns>
        public int GetPrnMode()
        {
            int prnMode = 0;
            string field = _parser.GetFirstField("Mode");

            if (field == null || field.Length == 0)
            {
                field = _parser.GetFirstField("DefMode");
            }

            if (field != null && field.Length > 0)
            {
                // Every value outside 0 to 3 is mapped to 9, while a missing field gives 0.
                switch (Convert.ToInt32(field))
                {
                    case 0:
                        prnMode = 0;
                        break;
                    case 1:
                        prnMode = 1;
                        break;
                    case 2:
                        prnMode = 2;
                        break;
                    case 3:
                        prnMode = 3;
                        break;
                    default:
                        prnMode = 9;
                        break;
                }
            }

            return prnMode;
        }

        /// <summary>
        /// Returns the seed value.
        /// </summary>
        /// <returns>The seed value.</returns>
        public string GetSeed()
        {
            return _parser.GetFirstField("Seed");
        }

        /// <summary>
        /// Returns the device serial number.
        /// </summary>
        /// <returns>The serial number.</returns>
        public string GetDeviceSerialNumber()
        {
            return _parser.GetFirstField("DeviceSerialNumber");
        }
        
        /// <summary>
        /// Returns the record name.
        /// </summary>
        /// <returns>The record name.</returns>
        public string GetBatchName()
        {
            return _parser.GetFirstField("Name");
        }

        /// <summary>
        /// Returns the origin.
        /// </summary>
        /// <returns>The origin.</returns>
        public string GetBatchOrigin()
        {
            return _parser.GetFirstField("Origin");
        }

        /// <summary>
        /// Returns the destination.
        /// </summary>
        /// <returns>The destination.</returns>
        public string GetBatchDest()
        {
            return _parser.GetFirstField("Dest");
        }

        /// <summary>
        /// Returns the secret.
        /// </summary>
        /// <returns>The secret.</returns>
        public string GetBatchSecret()
        {
            return _parser.GetFirstField("Secret");
        }

        /// <summary>
        /// Returns the header MAC.
        /// </summary>
        /// <returns></returns>
        public string GetHeaderMac()
        {
            return _parser.GetFirstField("HeaderMAC");
        }

        /// <summary>
        /// Returns the token MAC.
        /// </summary>
        /// <returns></returns>
        public string GetTokenMac()
        {
            return _parser.GetFirstField("TokenMAC");
        }

        /// <summary>
        /// Returns list of SDTID xml mac nodes for ChannelKey use.
        /// </summary>
        /// <param name="toptag"></param>
        /// <param name="headerElementTags"></param>
        /// <param name="bAddMacFields"></param>
        /// <returns></returns>
        public List<SdtidMacNode> GetSdtidMacNodes(string toptag, string[] headerElementTags, bool bAddMacFields)
        {
            // bAddMacFields is passed through unchanged; only the two reference arguments are
            // checked.
            if(toptag == null || headerElementTags == null)
            {
                throw new InvalidParameterException();
            }

            return _parser.GetSdtidMacNodes(toptag, headerElementTags, bAddMacFields);
        }

        /// <summary>
        /// Returns the SDBF signature.
        /// </summary>
        /// <returns></returns>
        public string GetBatchSignature()
        {
            return _parser.GetFirstField("BatchSignature");
        }

        /// <summary>
        /// Returns the SDBF certificate.
        /// </summary>
        /// <returns></returns>
        public string GetBatchCertificate()
        {
            return _parser.GetFirstField("BatchCertificate");
        }
    }
}
