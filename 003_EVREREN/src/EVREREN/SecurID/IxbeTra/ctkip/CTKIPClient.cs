/*
 * Runs the client side of a two-round CT-KIP exchange that yields a 16-byte token key and its
 * metadata. StartNewTokenRequest builds the ClientHello and sets _state to wait for the first
 * server packet, and ProcessIncomingPacket is then called with each server reply. A ServerHello
 * reply supplies the RSA public key and the server nonce; a random 16-byte client nonce is
 * RSA-encrypted into a ClientNonce reply. A ServerFinished reply supplies the token fields and a
 * MAC; the key is derived with CTKIPUtils and the MAC is checked against it. Parsing uses plain
 * string searches rather than an XML parser, and every metadata Get and Set method except
 * GetTokenKey throws CtkipException unless _state is STATE_FINISHED_OK.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO.Pipes;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using EVREREN.SecurID.Cryptography;
using EVREREN.SecurID.IxbeTra.exception;
using EVREREN.SecurID.IxbeTra.xml;
using EVREREN.SecurID.IxbeTra.xml.exception;

namespace EVREREN.SecurID.IxbeTra.ctkip
{
	/// <summary>
	/// CTKIP Client object that is use to build a token <br />
	/// Use *ALWAYS* within a using(HomerWrapper client = new HomerWrapper()){} block. <br />
	/// This ensures the safe erasure of key material in memory and any file mappings  <br />
	/// including the file map (file) objects.
	/// </summary>
	internal class HomerWrapper : IDisposable
    {
		internal const int STATUS_WAITING = 1;
		internal const int STATUS_OK = 0;
		internal const int STATUS_UNIMPLEMENTED = -1;
		internal const int STATUS_UNINITIALIZED = -2;
		internal const int STATUS_CANT_AGREE_ON_PARAMETERS = -3;
		internal const int STATUS_ERR_UNRECOGNIZED_PACKET = -4;
		internal const int STATUS_ERR_MAC_FAILED = -5;

		/// <summary>
		/// _state goes to AWAITING_SERVER_PACKET_1 in StartNewTokenRequest, to
		/// AWAITING_SERVER_PACKET_2 after a ServerHello, and to FINISHED_OK or ERROR after a
		/// ServerFinished or an unrecognised packet.
		/// </summary>
		internal const int STATE_UNINITIALIZED = -1;
		internal const int STATE_AWAITING_SERVER_PACKET_1 = 1;
		internal const int STATE_AWAITING_SERVER_PACKET_2 = 2;
		internal const int STATE_FINISHED_OK = 0;
		internal const int STATE_ERROR = -2;

		private int _state;
		private byte[] _keyID;
		/// <summary>
		/// Set only while a ServerFinished is processed, reset to null when its MAC does not match,
		/// and disposed by Dispose.
		/// </summary>
		private PinnedByteArray _tokenKey;
		private byte[] _tokenID;
		/// <summary>
		/// Raw modulus bytes as decoded from base64; they are also the secret input that
		/// GenerateTokenKey places first in its PRF input.
		/// </summary>
		private byte[] _modulusbytes;
		private byte[] _exponentbytes;
		private BigInteger _modulus;
		private BigInteger _exponent;
		/// <summary>
		/// 16 random bytes made on ServerHello. They are sent RSA-encrypted, serve as the PRF key
		/// in GenerateTokenKey, and are the data in the ServerFinished MAC.
		/// </summary>
		private PinnedByteArray _clientNonce;
		/// <summary>
		/// Kept from the ServerHello for key derivation when the ServerFinished arrives.
		/// </summary>
		private byte[] _serverNonce;
		private string _userID;
		private string _serviceID;
		private byte[] _serverFinishedMac;

		private string _keyExpirationDate;
		private string _otpFormat;
		/// <summary>
		/// Stays 0 when OTPMode carries a TimeInterval attribute; set to 1 when it does not.
		/// </summary>
		private int _otpMode;
		private int _otpInterval;
		private int _otpLength;
		private string _nickName;

		private string _deviceID;

		private const string SERVER_HELLO_TAG = "ServerHello";
		private const string STATUS_ATTRIBUTE_NAME = "Status";
		private const string CONTINUE_ATTRIBUTE_VALUE = "Continue";
		private const string SUCCESS_ATTRIBUTE_VALUE = "Success";
		private const string VERSION_ATTRIBUTE_NAME = "Version";
		private const string SESSION_ID_ATTRIBUTE_NAME = "SessionID";
		private const string NONCE_TAG = "Nonce";
		private const string DS_MODULUS_TAG = "ds:Modulus";
		private const string DS_EXPONENT_TAG = "ds:Exponent";
		private const string EXTENSIONS_TAG = "Extensions";
		private const string SERVER_FINISHED_TAG = "ServerFinished";
		private const string MAC_TAG = "Mac";
		private const string ENCRYPTED_NONCE_TAG = "EncryptedNonce";
		private const string TOKENID_TAG = "TokenID";
		private const string KEYID_TAG = "KeyID";
		private const string KEYEXPIRYDATE_TAG = "KeyExpiryDate";
		private const string SERVICEID_TAG = "ServiceID";
		private const string USERID_TAG = "UserID";
		private const string OTPFORMAT_TAG = "OTPFormat";
		private const string OTPLENGTH_TAG = "OTPLength";
		private const string OTPMODE_TAG = "OTPMode";
		private const string TIMEINTERVAL_TAG = "TimeInterval";

		/// <summary>
		/// Default PIN handling value, returned by GetPinMode until GetPinHandling or SetPinMode replaces it.
		/// </summary>
		private int _pinHandling = 30;
		/// <summary>
		/// Both flags default to true and feed _pinHandling in GetPinHandling.
		/// </summary>
		private bool _hasPIN = true;
		private bool _addPIN = true;

		private const string HASPIN_TAG = "HasPIN";
		private const string ADDPIN_TAG = "AddPIN";

		/// <summary>
		/// Authorization data (the escaped activation code); the SOAP client also sends it as the
		/// Authorization header.
		/// </summary>
		public string AuthorizationData { set { _authorizationData = value; } }
		/// <summary>
		/// Provisioning data (version, manufacturer, form factor) for this request.
		/// </summary>
		public string ProvisioningData { set { _provisioningData = value; } }
		/// <summary>
		/// Extension XML placed in the Client Hello by StartNewTokenRequest(); null adds none.
		/// </summary>
		public string ExtensionData { set { _extensionData = value; } }

		private string _authorizationData;
		private string _provisioningData;
		private string _extensionData;

		/// <remarks>Constructor to Create the CTKIP Client Object.  <br />
		/// Default HasPIN state is true. </remarks>
		public HomerWrapper()
		{
			_state = STATE_UNINITIALIZED;
		}


		/// <summary>
		/// Disposes the two pinned buffers that hold secret material and nulls them, so a second
		/// call does nothing.
		/// </summary>
		public void Dispose()
		{
			if (_tokenKey != null)
			{
				_tokenKey.Dispose();
				_tokenKey = null;
			}

			if (_clientNonce != null)
			{
				_clientNonce.Dispose();
				_clientNonce = null;
			}
		}

		/// <summary>
		/// No state check: returns the same object Dispose later disposes. It is null before a
		/// ServerFinished, after a failed MAC, or after Dispose.
		/// </summary>
		public PinnedByteArray GetTokenKey()
		{
			return _tokenKey;
		}
	


		/// <summary>
		/// Base64-encodes data, then wraps it as one element through EncodeXMLField.
		/// </summary>
		public string EncodeXMLFieldtoB64(string tag, string metadata, byte[] data)
		{
			return EncodeXMLField(tag, metadata, Convert.ToBase64String(data));
		}

		/// <summary>
		/// Builds &lt;tag metadata&gt;data&lt;/tag&gt; without escaping data, and empty metadata
		/// adds no space. Example: tag "Mac", metadata "" and data "QUJD" give
		/// "&lt;Mac&gt;QUJD&lt;/Mac&gt;".
		/// </summary>
		public string EncodeXMLField(string tag, string metadata, string data)
		{
			StringBuilder encodedXML = new StringBuilder("<");
			encodedXML.Append(tag);
			if (metadata.Length > 0)
			{
				encodedXML.Append(' ').Append(metadata);
			}
			encodedXML.Append('>');
			encodedXML.Append(data);
			encodedXML.Append("</").Append(tag).Append('>');
			return encodedXML.ToString();
		}

		/// <summary>
		/// Returns the inner text of the first matching element. Any exception from GetField, such
		/// as a missing or unterminated tag, becomes null, so absent optional fields read as null.
		/// </summary>
		public string FetchStringByXMLTag(string tag, string packet)
		{
			try
			{
				return GetField(packet, tag, 1);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Null when the element is absent; text that is not valid base64 makes Convert throw
		/// FormatException.
		/// </summary>
		public byte[] FetchB64byXMLTag(string tag, string packet)
		{
			byte[] data_bin = null;
			var data_b64 = FetchStringByXMLTag(tag, packet);
			if (data_b64 != null) data_bin = Convert.FromBase64String(data_b64);
			return data_bin;
		}

		/// <summary>
		/// Finds the first occurrence of tag anywhere in data by plain substring and returns the
		/// text between the next two double quotes. For 'Status="Continue"' it returns "Continue";
		/// it returns null when tag does not occur.
		/// </summary>
		private string FetchMetatagValue(string tag, string data)
		{
			string value = null;

			var i = data.IndexOf(tag);
			if (i != -1)
			{
				var j = data.IndexOf("\"", i);
				var k = data.IndexOf("\"", j + 1);
				value = data.Substring(j + 1, (k - (j + 1)));
			}
			return value;
		}

		/// <summary>
		/// Returns the element name exactly as written in data, prefix included, so the caller can
		/// search for that element; null when tag does not occur.
		/// </summary>
		private string FindANameSpacedTag(string tag, string data)
		{
			var i = data.IndexOf(tag);
			if (i == -1) return null;

			// Walks back to the opening '<' so any namespace prefix is kept. For "<ns:OTPFormat>"
			// it returns "ns:OTPFormat", covering the prefix and the whole tag name.
			var j = data.LastIndexOf('<', i);
			return data.Substring(j + 1, i + tag.Length - (j + 1));
		}


		/// <summary>
		/// Returns the inner text of the count-th element named tag, counting from 1. A match
		/// counts only when the character after "&lt;tag" is a space or '&gt;', so a search for
		/// "Mac" skips "&lt;MacX&gt;". Throws XmlParseException when the element, the '&gt;' ending
		/// its start tag, or its closing tag is missing.
		/// </summary>
		public string GetField(string data, string tag, int count)
		{
			int startIndex = 0;
			int i = 0;
			string openTag = "<" + tag;
			string closeTag = "</" + tag + ">";
			while (count > 0)
			{
				i = data.IndexOf(openTag, startIndex);
				if (i < 0)
				{
					throw new XmlParseException();
				}

				// When the match ends the string, this Substring throws
				// ArgumentOutOfRangeException rather than XmlParseException.
				string tagEnd = data.Substring(i + openTag.Length, 1);
				if (String.CompareOrdinal(tagEnd, " ") == 0 ||
				    String.CompareOrdinal(tagEnd, ">") == 0)
				{
					count--;
				}
				// Searching resumes past this match, so longer names that share the prefix are
				// stepped over without being counted.
				startIndex = i + openTag.Length;
			}
			// i still points at the counted start tag; moving to its '>' keeps attributes out of
			// the returned text.
			i = data.IndexOf(">", i);
			if (i < 0)
			{
				throw new XmlParseException();
			}

			startIndex = data.IndexOf(closeTag, i);
			if (startIndex < 0)
			{
				throw new XmlParseException();
			}

			return data.Substring(i + 1, (startIndex - (i + 1)));

		}


		/// <summary>
		/// Generates the initial Client Hello packet with the ExtensionData set on this object.
		/// </summary>
		/// <returns>An XML formatted string containing a Client Hello packet.</returns>
		public string StartNewTokenRequest()
		{
			return StartNewTokenRequest(_extensionData);
		}

		/// <summary>
		/// Generates the initial Client Hello packet.
		/// </summary>
		/// <param name="extensionData">An arbitrary xml that will be passed to the server. This is required by some implementations of CT-KIP.</param>
		/// <returns>An XML formatted string containing a Client Hello packet.</returns>
		public string StartNewTokenRequest(string extensionData)
		{

			// Advertises one key type, one encryption algorithm and one MAC algorithm, matching
			// the RSA PKCS#1 v1.5 encryption and the AES-based PRF that ProcessIncomingPacket
			// uses.
			string packetXML =
				"<ClientHello xmlns=\"http://www.rsasecurity.com/rsalabs/otps/schemas/2005/11/ct-kip#\" " +
				"xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
				"Version=\"1.0\"> ";

			String requestExtensions = null;
			// extensionData is appended verbatim, so it must already be well-formed XML.
			if (extensionData is null)
			{
				requestExtensions = "";
			}
			else
			{
				requestExtensions = extensionData;
			}

			packetXML = packetXML + 
			            "<SupportedKeyTypes xmlns=\"\"> " +
			            "<Algorithm xsi:type=\"xsd:anyURI\">http://www.rsasecurity.com/rsalabs/otps/schemas/2005/09/otps-wst#SecurID-AES</Algorithm> " +
			            "</SupportedKeyTypes> " + 
			            "<SupportedEncryptionAlgorithms xmlns=\"\"> " +
			            "<Algorithm xsi:type=\"xsd:anyURI\">http://www.w3.org/2001/04/xmlenc#rsa-1_5</Algorithm> " +
			            "</SupportedEncryptionAlgorithms> " + 
			            "<SupportedMACAlgorithms xmlns=\"\"> " +
			            "<Algorithm xsi:type=\"xsd:anyURI\">http://www.rsasecurity.com/rsalabs/otps/schemas/2005/11/ct-kip#ct-kip-prf-aes</Algorithm> " +
			            "</SupportedMACAlgorithms> " + 
			            requestExtensions +
			            "</ClientHello> ";

			// Calling this again puts the state back to waiting for the first server packet.
			_state = STATE_AWAITING_SERVER_PACKET_1;
			return packetXML;
		}


		/// <summary>
		/// Processes incoming packets from the CT-KIP server.
		/// </summary>
		/// <param name="packet">A String containing the incoming XML packet.</param>
		/// <returns>An XML formatted string to be returned to the server.</returns>
		///
		public string ProcessIncomingPacket(string packet)
		{

			// GenerateServerFinishedPDU_MAC accepts only this exact string, while GenerateTokenKey
			// needs only the substring "ct-kip-prf-aes".
			string PRN_URI = "http://www.rsasecurity.com/rsalabs/otps/schemas/2005/12/ct-kip#ct-kip-prf-aes";

			string packetXML;

			// Dispatch is by substring and not by _state. A packet containing "ServerHello" is
			// handled as the first reply, one containing "ServerFinished" as the second, and
			// anything else sets STATE_ERROR and throws.
			if (packet.IndexOf(SERVER_HELLO_TAG) >= 0)
			{
				string statusToken = FetchMetatagValue(STATUS_ATTRIBUTE_NAME, packet);

				// Only a Status of "Continue" or "Success" is accepted; a different value or a
				// missing Status attribute throws.
				if (statusToken == null || ((statusToken.CompareTo(CONTINUE_ATTRIBUTE_VALUE) != 0) && (statusToken.CompareTo(SUCCESS_ATTRIBUTE_VALUE) != 0)))
				{
					throw new CtkipException();
				}
				
				// Version and SessionID are echoed back as attributes of the ClientNonce reply.
				string version = FetchMetatagValue(VERSION_ATTRIBUTE_NAME, packet);
				string sessionID = FetchMetatagValue(SESSION_ID_ATTRIBUTE_NAME, packet);

				_exponentbytes = FetchB64byXMLTag(DS_EXPONENT_TAG, packet);

				_modulusbytes = FetchB64byXMLTag(DS_MODULUS_TAG, packet);

				_modulus = new BigInteger(_modulusbytes);
				_exponent = new BigInteger(_exponentbytes);

				_serverNonce = FetchB64byXMLTag(NONCE_TAG, packet);
				
				string s;
				try
				{
					// The ServerHello must have an Extensions element; its inner XML is copied
					// unchanged into the ClientNonce reply.
					s = GetField(packet, EXTENSIONS_TAG, 1);
				}
				catch (Exception)
				{
					throw new CtkipException();
				}



				byte[] encryptedNonce;
				string B64encryptedNonce;

				try
				{
					_clientNonce = SecureRandom.GetSecureRandomBytes(16);
					var rsaKeyInfo = new RSAParameters()
					                 {
						                 Modulus = _modulus.ToByteArray(),
						                 Exponent = _exponent.ToByteArray()
					                 };

					var rsa = new RSACryptoServiceProvider();
					rsa.ImportParameters(rsaKeyInfo);

					// false selects PKCS#1 v1.5 padding for the RSA encryption.
					encryptedNonce = rsa.Encrypt(_clientNonce.Value, false);
				}
				catch (Exception)
				{
					// Any failure while creating the nonce, importing the key or encrypting
					// surfaces as CryptoException, which CtkipTokenBuilder turns into
					// TokenImportFailureException.
					throw new CryptoException();
				}

				// The reply body is EncryptedNonce followed by Extensions, each with an empty
				// default namespace.
				B64encryptedNonce = EncodeXMLFieldtoB64(ENCRYPTED_NONCE_TAG, "xmlns=\"\"", encryptedNonce);
				B64encryptedNonce += EncodeXMLField(EXTENSIONS_TAG, "xmlns=\"\" xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" ", s);

				packetXML = "<ClientNonce xmlns=\"http://www.rsasecurity.com/rsalabs/otps/schemas/2005/11/ct-kip#\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" ";
				packetXML += "Version=\"" + version + "\" SessionID=\"" + sessionID + "\">" + B64encryptedNonce + "</ClientNonce>";

				_state = STATE_AWAITING_SERVER_PACKET_2;

			}
			else if (packet.IndexOf(SERVER_FINISHED_TAG) >= 0)
			{

				string statusToken = FetchMetatagValue(STATUS_ATTRIBUTE_NAME, packet);

				if (statusToken == null || ((statusToken.CompareTo(CONTINUE_ATTRIBUTE_VALUE) != 0) && (statusToken.CompareTo(SUCCESS_ATTRIBUTE_VALUE) != 0)))
				{
					throw new CtkipException();
				}
				
				// Byte fields arrive as base64. String fields are read raw and are null when
				// absent.
				_serverFinishedMac = FetchB64byXMLTag(MAC_TAG, packet);
				_tokenID = FetchB64byXMLTag(TOKENID_TAG, packet);						
				_keyID = FetchB64byXMLTag(KEYID_TAG, packet);									
				_keyExpirationDate = FetchStringByXMLTag(KEYEXPIRYDATE_TAG, packet);		
				_serviceID = FetchStringByXMLTag(SERVICEID_TAG, packet);					
				_userID = FetchStringByXMLTag(USERID_TAG, packet);

				//check / fetch the OtpFormat

				string ot = FindANameSpacedTag(OTPFORMAT_TAG, packet);
				_otpFormat = FetchStringByXMLTag(ot, packet);

				//check / fetch the OtpLength
				ot = FindANameSpacedTag(OTPLENGTH_TAG, packet);
				string ss = FetchStringByXMLTag(ot, packet);
				// _otpLength stays 0 when OTPLength is absent; non-numeric text throws
				// FormatException.
				if(ss != null) _otpLength = Convert.ToInt32(ss);

				//Check / fetch OtpMode / Interval if present.

				ot = FindANameSpacedTag(OTPMODE_TAG, packet);
				string d = FetchStringByXMLTag(ot, packet);
				// OTPMode is required, and its absence fails the exchange.
				if (d == null)
				{
					_state = STATE_ERROR;
					throw new CtkipException();
				}

				// Example: d = '<Time TimeInterval="60"/>'. t moves past the name plus 2
				// characters for '="', u finds the closing quote, and "60" is parsed.
				int t = d.IndexOf(TIMEINTERVAL_TAG);
				if (t != -1)
				{
					t += TIMEINTERVAL_TAG.Length + 2;
					int u = t <= d.Length ? d.IndexOf("\"", t) : -1;
					if (u < 0)
					{
						_state = STATE_ERROR;
						throw new CtkipException();
					}
					ss = d.Substring(t, (u - t));
					_otpInterval = Convert.ToInt32(ss);
				}
				else
				{
					// Without a TimeInterval attribute, _otpInterval stays 0.
					_otpMode = 1;
				}


				_serverFinishedMac = FetchB64byXMLTag(MAC_TAG, packet);
				
				// The key comes from the client nonce used as PRF key and from the modulus bytes
				// and server nonce as PRF input; see CTKIPUtils.
				_tokenKey = CTKIPUtils.GenerateTokenKey(_clientNonce, _serverNonce, _modulusbytes, 16, PRN_URI);

				
				// Only the first 16 bytes of the server MAC are compared, and a MAC that is
				// missing or shorter than 16 bytes fails at once.
				bool macEqual = _serverFinishedMac != null && _serverFinishedMac.Length >= 16;
				using (PinnedByteArray calculatedMac = CTKIPUtils.GenerateServerFinishedPDU_MAC(_clientNonce, _tokenKey, 16, PRN_URI))
				{
					for (int i = 0; macEqual && i < 16; i++)
					{
						if (calculatedMac.Value[i] != _serverFinishedMac[i])
						{
							macEqual = false;
							break;
						}
					}
				}

				// After a mismatch the state is STATE_ERROR, so every state-checked getter then
				// throws.
				if (!macEqual)
				{
					_state = STATE_ERROR;
					_tokenKey = null;
					throw new CtkipException();
				}
				_state = STATE_FINISHED_OK;

				// Null tells the caller there is no further packet to send.
				packetXML = null;
			}
			else
			{
				_state = STATE_ERROR;
				throw new CtkipException();
			}
			return packetXML;
		}

		public string GetKeyExpirationDate()
		{
			if (_state != STATE_FINISHED_OK)
			{
				throw new CtkipException();
			}
			return _keyExpirationDate;
		}

		public string GetKeyID()
		{
			if (_state != STATE_FINISHED_OK)
			{
				throw new CtkipException();
			}
			// KeyID arrives base64-encoded; the decoded bytes are turned back into text as UTF-8.
			return Encoding.UTF8.GetString(_keyID, 0, _keyID.Length);
		}

		[ExcludeFromCodeCoverage]
		public string GetOtpFormat()
		{
			if (_state != STATE_FINISHED_OK)
			{
				throw new CtkipException();
			}
			return _otpFormat;
		}

		public int GetOtpLength()
		{
			if (_state != STATE_FINISHED_OK)
			{
				throw new CtkipException();
			}
			return _otpLength;
		}

		public int GetOtpMode()
		{
			if (_state != STATE_FINISHED_OK)
			{
				throw new CtkipException();
			}
			return _otpMode;
		}

		[ExcludeFromCodeCoverage]
		public string GetServiceID()
		{
			if (_state != STATE_FINISHED_OK)
			{
				throw new CtkipException();
			}
			return _serviceID;
		}

		[ExcludeFromCodeCoverage]
		public string GetTokenID()
		{
			if (_state != STATE_FINISHED_OK)
			{
				throw new CtkipException();
			}
			return Encoding.UTF8.GetString(_tokenID, 0, _tokenID.Length);
		}

		[ExcludeFromCodeCoverage]
		public string GetUserID()
		{
			if (_state != STATE_FINISHED_OK)
			{
				throw new CtkipException();
			}
			return _userID;
		}

		[ExcludeFromCodeCoverage]
		public bool GetHasPIN()
		{
			if (_state != STATE_FINISHED_OK)
			{
				throw new CtkipException();
			}
			return _hasPIN;
		}

		/// <summary>
		/// Changing _hasPIN or _addPIN here does not recompute _pinHandling; only GetPinHandling
		/// and SetPinMode change it.
		/// </summary>
		public void SetHasPIN(bool hasPIN)
		{
			if (_state != STATE_FINISHED_OK)
			{
				throw new CtkipException();
			}
			_hasPIN = hasPIN;
		}

		[ExcludeFromCodeCoverage]
		public bool GetAddPIN()
		{
			if (_state != STATE_FINISHED_OK)
			{
				throw new CtkipException();
			}
			return _addPIN;
		}

		public void SetAddPIN(bool addPIN)
		{
			if (_state != STATE_FINISHED_OK)
			{
				throw new CtkipException();
			}
			_addPIN = addPIN;
		}

		/// <summary>
		/// Reads the PIN handling the server sent with ServerFinished from the parsed response:
		/// HasPIN and AddPIN ("1"/"true" or "0"/"false"); a field that is absent, or a response the
		/// parser could not load, keeps the default (true). No PIN gives PIN mode 32, an added
		/// numeric PIN 33 and a prefixed PIN 31, the modes OtpProcessor computes with.
		/// </summary>
		public void GetPinHandling(SecurIDXmlParser parser)
		{
			if (_state != STATE_FINISHED_OK)
			{
				throw new CtkipException();
			}

			string hasPin = null;
			string addPin = null;
			try
			{
				hasPin = parser.GetFirstField(HASPIN_TAG);
				addPin = parser.GetFirstField(ADDPIN_TAG);
			}
			catch (Exception)
			{
			}

			if (!string.IsNullOrEmpty(hasPin))
			{
				// Trimmed, only "1" or "true" in any case means true; any other non-empty value,
				// such as "yes", means false.
				_hasPIN = hasPin.Trim() == "1" || hasPin.Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
			}
			if (!string.IsNullOrEmpty(addPin))
			{
				_addPIN = addPin.Trim() == "1" || addPin.Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
			}

			// Also runs when both fields were absent, so the defaults true and true give 33.
			_pinHandling = !_hasPIN ? 32 : (_addPIN ? 33 : 31);
		}

		public int GetPinMode()
		{
			if (_state != STATE_FINISHED_OK)
			{
				throw new CtkipException();
			}
			return _pinHandling;
		}

		/// <summary>
		/// Replaces the mode with no range check and leaves _hasPIN and _addPIN as they are.
		/// </summary>
		public void SetPinMode(int p)
		{
			if (_state != STATE_FINISHED_OK)
			{
				throw new CtkipException();
			}
			_pinHandling = p;
		}

		public void SetNickName(string nick)
		{
			if (_state != STATE_FINISHED_OK)
			{
				throw new CtkipException();
			}
			_nickName = nick;
		}

		public string GetNickName()
		{
			if (_state != STATE_FINISHED_OK)
			{
				throw new CtkipException();
			}
			return _nickName;
		}

		/// <summary>
		/// Nothing in this class sets _deviceID other than this setter, so it stays null until
		/// SetDeviceID is called.
		/// </summary>
		public void SetDeviceID(string deviceSN)
		{
			if (_state != STATE_FINISHED_OK)
			{
				throw new CtkipException();
			}
			_deviceID = deviceSN;
		}

		public string GetDeviceID()
		{
			if (_state != STATE_FINISHED_OK)
			{
				throw new CtkipException();
			}
			return _deviceID;
		}

		public int GetOtpInterval()
		{
			if (_state != STATE_FINISHED_OK)
			{
				throw new CtkipException();
			}
			return _otpInterval;
		}

	}
}
