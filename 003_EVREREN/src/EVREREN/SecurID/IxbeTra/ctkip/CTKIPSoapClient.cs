/*
 * Carries the two CT-KIP round trips over HTTP POST for a HomerWrapper that it creates and owns.
 * StartNewTokenRequest wraps each client packet in a SOAP envelope, posts it with SOAPAction,
 * Accept and Authorization headers, and hands the response text to
 * HomerWrapper.ProcessIncomingPacket. Each response is also loaded into a SecurIDXmlParser, so the
 * PIN handling can be read from the final ServerFinished response. The getters forward to the
 * HomerWrapper, and Dispose disposes it along with its key material.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using EVREREN.SecurID.Cryptography;
using EVREREN.SecurID.IxbeTra.exception;
using EVREREN.SecurID.IxbeTra.xml;

namespace EVREREN.SecurID.IxbeTra.ctkip
{
	/// <summary>
	/// CTKIPSoapClient is a class encapsulating the required functionality <br />
	/// for connecting to a CT-KIP soap server.
	/// </summary>
	internal class CTKIPSoapClient : IDisposable
	{
		private const string SOAP_HEADER = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" " +
			"xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" Version=\"1.0\"> <soapenv:Body> ";
		private const string SOAP_TRAILER = "</soapenv:Body></soapenv:Envelope>";
		private const string SOAP_REQUEST_PROPERTY_ACTION_TAG = "SOAPAction";
		private const string SOAP_REQUEST_PROPERTY_ACCEPT_TAG = "Accept";
		private const string SOAP_REQUEST_PROPERTY_AUTHORIZATION_TAG = "Authorization";		
		private const string SOAP_REQUEST_PROPERTY_CONTENT_TYPE_VALUE = "application/vnd.otps.ct-kip";
		private const string SOAP_REQUEST_PROPERTY_ACCEPT_TYPE_VALUE = "application/soap+xml, application/dime, multipart/related, text/xml";		
		/// <summary>
		/// Created in the constructor and disposed in Dispose; its key buffer is what GetTokenKey
		/// returns.
		/// </summary>
		private HomerWrapper _client;
		private MemoryStream _byteStream;
		/// <summary>
		/// Loaded again with each non-empty response; GetPinHandling reads what the last successful
		/// Init loaded.
		/// </summary>
		private readonly SecurIDXmlParser _parser;

		private readonly System.Net.Http.HttpClient _httpClient;

		/// <summary>
		/// Creates a CTKIP client.
		/// </summary>
		public CTKIPSoapClient(System.Net.Http.HttpClient httpClient)
		{
			// The HttpClient comes from the caller and is not disposed here.
			_httpClient = httpClient;
			_client = new HomerWrapper();
			_parser = new SecurIDXmlParser();
		}

		public void Dispose()
		{
			_client?.Dispose();
			_client = null;
			_byteStream?.Dispose();
			_byteStream = null;

		}

		/// <summary>
		/// No escaping is applied; data must already be a complete XML packet.
		/// </summary>
		private string WrapSOAP(string data)
		{
            return SOAP_HEADER + data + SOAP_TRAILER;
		}

		private void UpdateByteArray()
		{
			// Load errors are swallowed so the exchange can go on; GetPinHandling then keeps its
			// defaults for fields it cannot read.
			if (_parser != null && _byteStream != null && _byteStream.Length > 0)
			{
				try
				{
					_parser.Init(_byteStream.ToArray());
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Drops the reference so the next response is buffered in a new stream.
		/// </summary>
		private void ResetByteArray()
		{
			if (_byteStream != null)
			{
				_byteStream = null;
			}
		}

		private string SendPduAndGetResponse(string urlString, string authorizationData, string soapAction, string pdu)
		{
			try
			{
				string input = WrapSOAP(pdu);
				var msg = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, urlString);
				msg.Headers.Add(SOAP_REQUEST_PROPERTY_ACTION_TAG, soapAction);
				msg.Headers.Add(SOAP_REQUEST_PROPERTY_ACCEPT_TAG, SOAP_REQUEST_PROPERTY_ACCEPT_TYPE_VALUE);
				msg.Headers.Add(SOAP_REQUEST_PROPERTY_AUTHORIZATION_TAG, authorizationData);
				msg.Content = new System.Net.Http.StringContent(input, Encoding.UTF8,	SOAP_REQUEST_PROPERTY_CONTENT_TYPE_VALUE);


				// The body is read whatever the HTTP status; ProcessIncomingPacket then rejects a
				// body that has neither ServerHello nor ServerFinished.
				var response = _httpClient.Send(msg);
				var outputString = response.Content.ReadAsStringAsync().Result;

				// Buffers the response so the parser holds it for GetPinHandling.
				_byteStream = new MemoryStream(Encoding.UTF8.GetBytes(outputString));
				UpdateByteArray();
				return outputString;
			}
			catch (CtkipException)
			{
			    throw;
			}
			catch (Exception e)
			{
				// An AuthenticationException wrapped as the inner exception becomes
				// CtkipUntrustedCertException; any other failure except CtkipException becomes
				// CtkipCommunicationException.
				if (e.InnerException?.GetType() == typeof(System.Security.Authentication.AuthenticationException))
				{
		            throw new CtkipUntrustedCertException();
				}
				throw new CtkipCommunicationException(e);
			}

		}
		
		/// <summary>
		/// Runs the CT-KIP exchange with the server to obtain a new token.
		/// </summary>
		/// <exception cref="ArgumentNullException">When one of the arguments is null.</exception>
		public void StartNewTokenRequest(string ctkipSoapServerURLString, string authorizationData, string provisioningData, string extensionData)
		{
			if (ctkipSoapServerURLString == null)
			{
				throw new ArgumentNullException("ctkipSoapServerURLString");
			}

			if (authorizationData == null)
			{
				throw new ArgumentNullException("authorizationData");
			}

			if (provisioningData == null)
			{
				throw new ArgumentNullException("provisioningData");
			}

			if (extensionData == null)
			{
				throw new ArgumentNullException("extensionData");
			}

			// authorizationData is also sent as the Authorization header of each POST.
			_client.AuthorizationData = authorizationData;
			_client.ProvisioningData = provisioningData;
			_client.ExtensionData = null;
			
			string result;
			string pdu = _client.StartNewTokenRequest();

			result = SendPduAndGetResponse(ctkipSoapServerURLString, authorizationData, "processClientMessage", pdu);

			
			try
			{
				// The first reply must be a ServerHello; the ClientNonce built from it is posted
				// as the second message.
				pdu = _client.ProcessIncomingPacket(result);
				ResetByteArray();
				
				result = SendPduAndGetResponse(ctkipSoapServerURLString, authorizationData, "processClientMessage", pdu);
				pdu = _client.ProcessIncomingPacket(result);
				// Must follow the second ProcessIncomingPacket, because it needs STATE_FINISHED_OK
				// and the parser loaded with the ServerFinished response.
				_client.GetPinHandling(_parser);
				ResetByteArray();
			}
			catch (CtkipException)
			{
			    throw;
			}
		}

		/// <summary>
		/// Returns the successfully computed Token Key.
		/// </summary>
		/// <returns>Returns a PinnedByteArray containing the Token Key.</returns>
		public PinnedByteArray GetTokenKey()
		{
			return _client.GetTokenKey();
		}

		/// <summary>
		/// Like the other forwarding getters, this throws CtkipException unless the exchange
		/// finished successfully.
		/// </summary>
		public string GetKeyExpirationDate()
		{
			return _client.GetKeyExpirationDate();
		}

		public string GetKeyID()
		{
			return _client.GetKeyID();
		}

		public int GetOtpLength()
		{
			return _client.GetOtpLength();
		}

		public int GetOtpMode()
		{
			return _client.GetOtpMode();
		}

		public int GetPinMode()
		{
			return _client.GetPinMode();
		}

		public string GetDeviceID()
		{
			return _client.GetDeviceID();
		}

		public string GetNickName()
		{
			return _client.GetNickName();
		}

		public int GetOtpInterval()
		{
			return _client.GetOtpInterval();
		}
		
	}
}
