using EVREREN.SecurID.Cryptography;
using EVREREN.SecurID.DataAccess;
using EVREREN.SecurID.DataAccess.Models;
using EVREREN.SecurID.IxbeTra.ctf;
using EVREREN.SecurID.IxbeTra.ctkip;
using EVREREN.SecurID.IxbeTra.device;
using EVREREN.SecurID.IxbeTra.exception;
using EVREREN.SecurID.IxbeTra.sdtid;
using EVREREN.SecurID.IxbeTra.tcgen;
using EVREREN.SecurID.IxbeTra.util;
using System;
using System.IO;
using System.Net.Http;

namespace EVREREN.SecurID.IxbeTra;

/// <summary>
/// Provides method for the SecurID client library
/// </summary>
internal static class SecurIDLib
{
    /// <summary>
    /// Retrieve the device ID for this device
    /// </summary>
    /// <returns>A string of the device IF</returns>
    public static string DeviceId
    {
        // Library failures pass through unchanged; any other exception is wrapped in
        // SecurIDLibException so callers only need to catch the library's own type.
        get
        {
            try
            {
                return DeviceInfo.BindingId;
            }
            catch (SecurIDLibException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new SecurIDLibException(e);
            }
        }
    }

    /// <summary>
    /// Import a token from a CTKIP envelope
    /// </summary>
    /// <param name="url">the URL to contact the EVREREN Authentication Manager</param>
    /// <param name="activationCode">the activation code for the token</param>
    /// <param name="httpClient">the HTTP client to use for fetching the URL</param>
    /// <param name="ignoreDeviceBinding">whether to ignore device binding in this operation, default <c>false</c></param>
    /// <returns>the token metadata model populated with values for the token just imported</returns>
    /// <exception cref="InvalidParameterException">when one or more parameters passed in are invalid</exception>
    /// <exception cref="NetworkException">when there is a problem on the network preventing a successful connection of AM</exception>
    /// <exception cref="TokenImportFailureException">when the token could not be imported for a malformed request to a server</exception>
    /// <exception cref="SecurIDLibException">when a more general error occurs importing the token</exception>
    public static OtpAuthMethodModel ImportTokenFromCtkip(string url, string activationCode, HttpClient httpClient, bool ignoreDeviceBinding = false)
    {
        // Null is checked before the length tests below, which would otherwise fail on a null
        // reference.
        if (url == null || activationCode == null)
        {
            throw new InvalidParameterException();
        }

        // An empty URL or one longer than 1024 characters is rejected before any network work
        // starts.
        if (url.Length == 0 || url.Length > 1024)
        {
            throw new CtkipInvalidUrlLengthException();
        }

        // The activation code must be 1 to 256 characters long.
        if (activationCode.Length == 0 || activationCode.Length > 256)
        {
            throw new CtkipInvalidActivationCodeLengthException();
        }

        // Only the scheme is checked here, case-insensitively; the host and path are not
        // inspected.
        if (!IsValidUrl(url))
        {
            throw new CtkipInvalidUrlException();
        }

        // Library exceptions keep their specific type so callers can tell network, format and
        // import failures apart; anything else is wrapped.
        try
        {
            return CtkipTokenBuilder.BuildToken(url, activationCode, httpClient, ignoreDeviceBinding);
        }
        catch (SecurIDLibException)
        {
            throw;
        }
        catch (Exception e)
        {
            throw new SecurIDLibException(e);
        }
    }

    /// <summary>
    /// Import a token from a CTF envelope
    /// </summary>
    /// <param name="ctf">the CTF content to import</param>
    /// <param name="ctfPassword">the CTF password</param>
    /// <param name="ignoreDeviceBinding">whether to ignore device binding in this operation, default <c>false</c></param>
    /// <returns>the metadata model populated with values for the token just imported</returns>
    /// <exception cref="ArgumentNullException">when an argument is null</exception>
    /// <exception cref="SecurIDLibException">when a general error occurs importing the token</exception>
    public static OtpAuthMethodModel ImportTokenFromCtf(string ctf, PinnedByteArray ctfPassword, bool ignoreDeviceBinding = false)
    {
        // Unlike the other import methods, null arguments here raise ArgumentNullException rather
        // than InvalidParameterException.
        if (ctf == null)
        {
            throw new ArgumentNullException(nameof(ctf));
        }

        if (ctfPassword == null)
        {
            throw new ArgumentNullException(nameof(ctfPassword));
        }

        try
        {
            // The password is wrapped in a SecureContainer before it is passed on, so the builder
            // never receives the raw pinned bytes.
            var secureContainer = new SecureContainer(ctfPassword);

            return CtfTokenBuilder.BuildToken(ctf, secureContainer, ignoreDeviceBinding);
        }
        catch (SecurIDLibException)
        {
            throw;
        }
        catch (Exception e)
        {
            throw new SecurIDLibException(e);
        }
    }

    /// <summary>
    /// Import a token from a SDTID file
    /// </summary>
    /// <param name="filePath">the path to the SDTID file</param>
    /// <param name="filePassword">the file password</param>
    /// <param name="ignoreDeviceBinding">whether to ignore device binding in this operation, default <c>false</c></param>
    /// <returns>the metadata model populated with values for the token just imported</returns>
    /// <exception cref="InvalidParameterException">when one or more of the parameters passed in are invalid</exception>
    /// <exception cref="TokenImportFailureException">when the import fails because of a bad access code</exception>
    /// <exception cref="SecurIDLibException">when a more general error occurs importing the token</exception>
    public static OtpAuthMethodModel ImportTokenFromFile(string filePath, PinnedByteArray filePassword, bool ignoreDeviceBinding = false)
    {
        // The length of the path is checked before trimming, so a 256-character path padded with
        // spaces is rejected even though its trimmed form would fit.
        if (filePath == null || filePassword == null || filePassword.Value.Length > 24 || filePath.Length <= 0 || filePath.Length > 256)
            throw new InvalidParameterException();

        // Trimming can leave an empty string when the path is only whitespace, so emptiness is
        // checked again on the next line.
        filePath = filePath.Trim();

        if (filePath.Length == 0)
            throw new InvalidParameterException();

        // Make sure we got a sdtid extension
        if (!filePath.ToLower().EndsWith(".sdtid"))
            throw new TokenImportFailureException();

        // File read errors, such as a missing file or denied access, end up wrapped in
        // SecurIDLibException.
        try
        {
            var secureContainer = new SecureContainer(filePassword);
            var fileBytes = File.ReadAllBytes(filePath);
            return SdtidTokenBuilder.BuildToken(fileBytes, secureContainer, ignoreDeviceBinding);
        }
        catch (SecurIDLibException)
        {
            throw;
        }
        catch (Exception e)
        {
            throw new SecurIDLibException(e);
        }
    }

    /// <summary>
    /// Get an OTP Code from Token metadata and secret (which includes seed, alias and optionally birthday)
    /// </summary>
    /// <param name="otpAuthMethodModel">an OtpAuthMethodModel instance contains the token metadata and seed</param>
    /// <param name="pin">the pin associated with the token</param>
    /// <param name="useSecureStorage">a boolean value indicating whether to use secure storage or not</param>
    /// <returns>an Otp instance</returns>
    /// <exception cref="ArgumentNullException">when one of the arguments is null</exception>
    /// <exception cref="ArgumentException">when Serial Number or Alias are not within the provided lengths</exception>
    /// <exception cref="ExpiredTokenException">when the token secret is expired</exception>
    /// <exception cref="InvalidPinException">when a pin with an incorrect format is encountered</exception>
    /// <exception cref="SecurIDLibException">when a general error occurs retrieving the otp code</exception>
    public static tcgen.Otp GetOtp(OtpAuthMethodModel otpAuthMethodModel, PinnedByteArray pin, bool useSecureStorage = true)
    {
        // This gives the code for the current time window.
        return GetOtp(otpAuthMethodModel, pin, false, useSecureStorage);
    }

    /// <summary>
    /// Get an OTP Code from Token metadata and secret (which includes seed, alias and optionally birthday)
    /// </summary>
    /// <param name="otpAuthMethodModel">an OtpAuthMethodModel instance contains the token metadata and seed</param>
    /// <param name="pin">the pin associated with the token</param>
    /// <param name="useSecureStorage">a boolean value indicating whether to use secure storage or not</param>
    /// <returns>the next OTP Code</returns>
    /// <exception cref="ArgumentNullException">when one of the arguments is null</exception>
    /// <exception cref="ArgumentException">when Serial Number or Alias are not within the provided lengths</exception>
    /// <exception cref="InvalidPinException">when a pin with an incorrect format is encountered</exception>
    /// <exception cref="ExpiredTokenException">when the token secret is expired</exception>
    /// <exception cref="SecurIDLibException">when a general error occurs retrieving the otp code</exception>
    public static tcgen.Otp GetNextOtp(OtpAuthMethodModel otpAuthMethodModel, PinnedByteArray pin, bool useSecureStorage = true)
    {
        // This gives the code for the following window by moving the clock forward one
        // PRNDuration.
        return GetOtp(otpAuthMethodModel, pin, true, useSecureStorage);
    }

    /// <summary>
    /// The serial is read through Metadata, which is not null-checked, so a model with no metadata
    /// fails with NullReferenceException rather than an argument exception.
    /// </summary>
    private static tcgen.Otp GetOtp(OtpAuthMethodModel otpAuthMethodModel, PinnedByteArray pin, bool isNextCode, bool useSecureStorage)
    {
        if (otpAuthMethodModel == null)
            throw new ArgumentNullException(nameof(otpAuthMethodModel));

        if (!IsValidTokenSerialNumber(otpAuthMethodModel.Metadata.TokenSerial))
            throw new ArgumentException($"Argument length must be between 1 and {12}", "TokenSerial");

        if (pin == null)
            throw new ArgumentNullException(nameof(pin));

        try
        {
            //pin - to be used to decrypt seed
            long timeMillis = DateTime.UtcNow.GetMillisecondsSinceEpoch();
            // For example, with a 60-second duration the clock moves forward 60000 ms, which lands
            // inside the next window.
            if (isNextCode)
            {
                timeMillis += otpAuthMethodModel.Metadata.PRNDuration * 1000;
            }

            // An expiration that falls on 31 December 2035 is treated as never expiring. Only the
            // year, month and day are compared, so the time of day is ignored.
            DateTime neverExpireDate = new DateTime(2035, 12, 31);
            DateTime expirationDate = DateTimeOffset.FromUnixTimeMilliseconds((long)otpAuthMethodModel.Metadata.ExpirationDate).DateTime;
            // The expiry test uses the shifted time, so the next code can raise
            // ExpiredTokenException even while the current code is still valid.
            if (!(expirationDate.Year == neverExpireDate.Year
                && expirationDate.Month == neverExpireDate.Month
                && expirationDate.Day == neverExpireDate.Day)
                && timeMillis > (long)otpAuthMethodModel.Metadata.ExpirationDate)
                throw new ExpiredTokenException();

            // The PIN goes into a SecureContainer and is not passed to the processor directly; the
            // processor uses it with the seed.
            var secureContainer = new SecureContainer(pin);
            var otp = OtpProcessor.GetOtp(otpAuthMethodModel, secureContainer, timeMillis, useSecureStorage);

            return otp;
        }
        catch (SecurIDLibException)
        {
            throw;
        }
        catch (Exception e)
        {
            throw new SecurIDLibException(e);
        }
    }

    /// <summary>
    /// Import a token from a NGX token hex seed
    /// </summary>
    /// <param name="tokenSerialNumber">the token serial number associated with the 128-bit seed</param>
    /// <param name="tokenHexSeed">hex seed of the token to be imported</param>
    /// <param name="otpLength">the length of the token's one time password code</param>
    /// <param name="otpInterval">the time interval of the token's one time password code</param>
    /// <param name="useSecureStorage">a boolean value indicating whether to use secure storage or not</param>
    /// <returns>the token metadata model populated with values for the token just imported</returns>
    /// <exception cref="ArgumentNullException">when one of the arguments is null</exception>
    /// <exception cref="ArgumentException">when a token hex seed is empty or missing</exception>
    /// <exception cref="SecurIDLibException">when a general error occurs importing the token</exception>
    public static OtpAuthMethodModel ImportTokenFromNGX(string tokenSerialNumber, string tokenHexSeed, int otpLength, int otpInterval, bool useSecureStorage = true)
    {
        // Validate input
        if (!IsValidTokenSerialNumber(tokenSerialNumber))
            throw new ArgumentException($"Argument length must be between 1 and {12}", "tokenSerialNumber");

        // The seed length and its hex characters are checked only inside FromString. A non-hex
        // character or an odd length fails there and is wrapped in SecurIDLibException.
        if (string.IsNullOrEmpty(tokenHexSeed))
            throw new ArgumentException("Argument cannot be null or empty", "tokenHexSeed");

        try
        {
            // Allocate space to hold the seed
            using (var mySeed = new PinnedByteArray(StringHex.FromString(tokenHexSeed, 16, StringHex.Justification.Right)))
            {
                // A fixed expiration in 2114 is used because NGX imports carry no expiry of their
                // own.
                DateTime expirationDateTime = new DateTime(2114, 12, 31);

                long expiration = expirationDateTime.GetMillisecondsSinceEpoch();
                // A silent logger is used because these static methods have no logger of their own
                // to pass in.
                var loggerFactory = new LoggerFactory(() => new EmptyLogger());
                if (useSecureStorage)
                {
                    // Encrypt seed
                    var secureStorage = new SecureStorage(loggerFactory);
                    // The seed is encrypted before it is protected, so with secure storage it is
                    // stored under two layers.
                    var pinnedByteArray = secureStorage.EncryptData(mySeed);

                    // Initialize a token structure
                    var tokenMetadataModel = new TokenMetadataModel
                    {
                        TokenSerial = tokenSerialNumber,
                        PRNDuration = otpInterval,
                        PRNLength = otpLength,
                        PRNType = 33,
                        ExpirationDate = (ulong)expiration
                    };

                    // The checksum is computed only after every metadata field is set, so any
                    // field changed later will no longer match it.
                    tokenMetadataModel.Checksum = secureStorage.ComputeTokenHash(tokenMetadataModel);

                    var otpAuthMethodModel = new OtpAuthMethodModel()
                    {
                        Metadata = tokenMetadataModel,
                        Seed = DataProtector.ProtectData(pinnedByteArray.Value)

                    };

                    return otpAuthMethodModel;
                }
                else
                {
                    // Without secure storage the model carries no checksum, and the seed is
                    // protected only once.
                    var tokenMetadataModel = new TokenMetadataModel
                    {
                        TokenSerial = tokenSerialNumber,
                        PRNDuration = otpInterval,
                        PRNLength = otpLength,
                        PRNType = 33,
                        ExpirationDate = (ulong)expiration,
                    };

                    var otpAuthMethodModel = new OtpAuthMethodModel()
                    {
                        Metadata = tokenMetadataModel,
                        Seed = DataProtector.ProtectData(mySeed.Value)
                    };

                    return otpAuthMethodModel;
                }

            }
        }
        catch (SecurIDLibException)
        {
            throw;
        }
        catch (Exception e)
        {
            throw new SecurIDLibException(e);
        }
    }

    private static bool IsValidUrl(string url)
    {
        string? formattedUrl = url.ToLower();
        return formattedUrl.StartsWith("http://") || formattedUrl.StartsWith("https://");
    }

    /// <summary>
    /// A valid serial number has 1 to 12 characters.
    /// </summary>
    private static bool IsValidTokenSerialNumber(string serialNumber)
    {
        return !string.IsNullOrEmpty(serialNumber) && !(serialNumber.Length > 12);
    }
}
