using EVREREN.SecurID.DataAccess.Models;
using EVREREN.SecurID.IxbeTra.device;
using EVREREN.SecurID.IxbeTra.exception;
using System;
using System.Security.Principal;

namespace EVREREN.SecurID.IxbeTra.util;

internal static class TokenValidator
{
    private const int PRNLEN_6DIGITS = 6;
    private const int PRNLEN_8DIGITS = 8;
    private const int INTERVAL_30SECS = 30;
    private const int INTERVAL_60SECS = 60;

    /// <summary>
    /// Validates the provided token metadata
    /// </summary>
    /// <param name="tokenMetadataModel">the token metadata being validated</param>
    /// <param name="deviceBindingData">the device binding associated with the token</param>
    /// <param name="ignoreDeviceBinding">whether to ignore device binding when validating the token</param>
    internal static void ValidateToken(TokenMetadataModel tokenMetadataModel, string? deviceBindingData, bool ignoreDeviceBinding)
    {
        if (tokenMetadataModel == null)
        {
            throw new ArgumentNullException(nameof(tokenMetadataModel));
        }


        // Only 6- or 8-digit codes with 30- or 60-second intervals are accepted. PRNType 30 and a
        // zero expiration are refused, and a null TokenSerial throws NullReferenceException.
        if ((tokenMetadataModel.TokenSerial.Length > 12)
            || ((tokenMetadataModel.PRNLength != PRNLEN_6DIGITS) && (tokenMetadataModel.PRNLength != PRNLEN_8DIGITS))
            || ((tokenMetadataModel.PRNDuration != INTERVAL_30SECS) && (tokenMetadataModel.PRNDuration != INTERVAL_60SECS))
            || ((tokenMetadataModel.PRNType == 30))
            || (tokenMetadataModel.ExpirationDate == 0))
        {
            throw new UnsupportedTokenFormatException();
        }

        //Check for expiry date
        DateTime neverExpireDate = new DateTime(2035, 12, 31);
        // The 31 December 2035 sentinel is handled the same way as in SecurIDLib.GetOtp; the two
        // checks must stay in step.
        DateTime expirationDate = DateTimeOffset.FromUnixTimeMilliseconds((long)tokenMetadataModel.ExpirationDate).DateTime;
        if (!(expirationDate.Year == neverExpireDate.Year
            && expirationDate.Month == neverExpireDate.Month
            && expirationDate.Day == neverExpireDate.Day)
            && (DateTime.UtcNow.GetMillisecondsSinceEpoch() > (long)tokenMetadataModel.ExpirationDate))
            throw new ExpiredTokenException();

        if (!ignoreDeviceBinding)
        {
            ValidateDeviceBinding(deviceBindingData);
        }
    }

    private static void ValidateDeviceBinding(string? deviceBindingData)
    {
        //If device is not bound with Signature Data, skip processing this
        if (string.IsNullOrEmpty(deviceBindingData))
            return;
        //Device binding can be any of the following:
        // 1. a matching GUID
        // 2. a UUID (id-based crypto device)
        // 3. a SID (needed for Desktop AND check for multiuser environment)
        string deviceClassGuidString = DeviceInfo.DeviceClassGuid;

        bool validBinding = false;
        // The class GUID is tried both bare and in braces. The current Windows user SID is
        // included, so a token can be bound to a user rather than to a machine.
        string[] compareValue = new string[]
        {
            DeviceInfo.BindingId,
            deviceClassGuidString,
            "{" + deviceClassGuidString + "}",
            WindowsIdentity.GetCurrent().User.ToString() //GetCurrentUser
        };

        string[] strippedCharacters = new string[] { " ", "-" };

        for (int i = 0; i < compareValue.Length; i++)
        {
            if (compareValue[i] == null)
                continue;

            foreach (string strippedChar in strippedCharacters)
            {
                // Spaces and dashes are removed only from the local values and not from
                // deviceBindingData, so the stored binding must already be written without them.
                compareValue[i] = compareValue[i].Replace(strippedChar, "");
            }

            if (string.Compare(deviceBindingData, compareValue[i], StringComparison.OrdinalIgnoreCase) == 0)//Compare with compareValue
            {
                validBinding = true;
                break;
            }
        }

        if (!validBinding)
        {
            throw new InvalidDeviceBindingException();
        }
    }
}
