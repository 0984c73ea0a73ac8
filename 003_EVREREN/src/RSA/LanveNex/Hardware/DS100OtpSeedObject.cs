/*
 * Holds the fields of an OTP seed object and converts them to and from a CBOR map with six
 * text-string keys. One constructor takes the values and rejects a null seed or null strings. The
 * other parses CBOR bytes and fills properties one key/value pair at a time through ReadMapEntry,
 * leaving any key that is absent at its default (null or zero). ToCbor writes all six entries in a
 * fixed key order.
 */
using System;
using System.Collections.Generic;
using System.Formats.Cbor;
using System.Linq;

namespace EVREREN.SecurID.Hardware;

/// <summary>
/// This class is used to create a CBOR Map representation of OTP seed
/// object to be used in AddOtpCredentials customCommand.
/// </summary>
internal class DS100OtpSeedObject
{
    #region Constants

    /// <summary>
    /// This count sets the definite map length that ToCbor writes, and it also picks the fast
    /// parsing path when an input map declares exactly this many entries.
    /// </summary>
    public const int CborMapCount = 6;
    public const string CredentialIdKey = "credId";
    public const string CredentialNameKey = "credName";
    public const string OtpIntervalKey = "otpInterval";
    public const string SeedKey = "seed";
    public const string StartTimeKey = "startTime";
    public const string TenantKey = "tenant";

    #endregion


    #region Properties

    /// <summary>
    /// Credential Id.
    /// </summary>
    /// <value></value>
    public string CredentialId
    {
        get; private set;
    }

    /// <summary>
    /// Credential Name.
    /// </summary>
    /// <value></value>
    public string CredentialName
    {
        get; private set;
    }

    /// <summary>
    /// OTP interval.
    /// </summary>
    /// <value></value>
    public int OtpInterval
    {
        get; private set;
    }

    /// <summary>
    /// Cloud OTP seed.
    /// </summary>
    /// <value></value>
    public IReadOnlyList<byte> Seed
    {
        get; private set;
    }

    /// <summary>
    /// Start time.
    /// </summary>
    /// <value></value>
    public long StartTime
    {
        get; private set;
    }

    /// <summary>
    /// Cloud Tenant.
    /// </summary>
    /// <value></value>
    public string Tenant
    {
        get; private set;
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Initalize a <see cref="DS100OtpSeedObject"/> from cbor.
    /// </summary>
    /// <param name="seedObjBytes"></param>
    /// <exception cref="ArgumentNullException"></exception>
    public DS100OtpSeedObject(byte[] seedObjBytes)
    {
        if (seedObjBytes is null)
        {
            throw new ArgumentNullException(nameof(seedObjBytes));
        }

        // Lax mode accepts keys in any order and encodings that Strict would refuse; if a key
        // repeats, ReadMapEntry assigns again, so the last value wins.
        var cborReader = new CborReader(seedObjBytes, CborConformanceMode.Lax);

        // ReadStartMap returns null for an indefinite-length map, and null never equals 6, so such
        // maps go to the else branch.
        var mapCount = cborReader.ReadStartMap();

        if (mapCount == CborMapCount)
        {
            for (var index = 0; index < mapCount; index++)
            {
                // With exactly six declared entries, six key/value pairs are read without peeking.
                ReadMapEntry(cborReader);
            }
        }
        else
        {
            // Covers indefinite maps and any other declared count; for example, a map declaring 4
            // entries reads 4 pairs before the reader reports EndMap.
            while (cborReader.PeekState() != CborReaderState.EndMap)
            {
                ReadMapEntry(cborReader);
            }
        }

        // ReadEndMap throws if the map still holds unread data.
        cborReader.ReadEndMap();
    }

    /// <summary>
    /// Initalize a <see cref="DS100OtpSeedObject"/>.
    /// </summary>
    /// <param name="seed"></param>
    /// <param name="startTime"></param>
    /// <param name="credentialName"></param>
    /// <param name="credentialId"></param>
    /// <param name="tenant"></param>
    /// <exception cref="ArgumentNullException"></exception>
    public DS100OtpSeedObject(byte[] seed, long startTime, string credentialName, string credentialId, string tenant, int otpInterval)
    {
        // The seed array is kept by reference, not copied, unlike the parsing path, which builds a
        // new list.
        Seed = seed ?? throw new ArgumentNullException(nameof(seed));
        // StartTime and OtpInterval are stored without range checks, so zero or negative values
        // are accepted.
        StartTime = startTime;
        CredentialName = credentialName ?? throw new ArgumentNullException(nameof(credentialName));
        CredentialId = credentialId ?? throw new ArgumentNullException(nameof(credentialId));
        Tenant = tenant ?? throw new ArgumentNullException(nameof(tenant));
        OtpInterval = otpInterval;
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Convert OTP seed object to cbor.
    /// </summary>
    /// <returns></returns>
    public byte[] ToCbor()
    {
        // Strict mode makes the writer reject a repeated key; since the six keys always come in
        // the same order, equal objects encode to equal bytes.
        var cborWriter = new CborWriter(CborConformanceMode.Strict);
        cborWriter.WriteStartMap(CborMapCount);
        {
            cborWriter.WriteTextString(CredentialIdKey);
            cborWriter.WriteTextString(CredentialId);

            cborWriter.WriteTextString(CredentialNameKey);
            cborWriter.WriteTextString(CredentialName);

            cborWriter.WriteTextString(OtpIntervalKey);
            cborWriter.WriteInt32(OtpInterval);

            cborWriter.WriteTextString(SeedKey);
            // ToArray copies the read-only seed list into a fresh array for the byte string.
            cborWriter.WriteByteString(Seed.ToArray());

            cborWriter.WriteTextString(StartTimeKey);
            cborWriter.WriteInt64(StartTime);

            cborWriter.WriteTextString(TenantKey);
            cborWriter.WriteTextString(Tenant);
        }
        cborWriter.WriteEndMap();

        return cborWriter.Encode();
    }
    #endregion
    #region Private methods
    private void ReadMapEntry(CborReader cborReader)
    {
        // Every key must be a text string; if it is any other CBOR type, ReadTextString throws and
        // parsing stops.
        string mapEntryKey = cborReader.ReadTextString();

        // A key outside the six matches no case and its value stays unread, so the next read
        // starts at that value.
        switch (mapEntryKey)
        {
            case CredentialIdKey:
                CredentialId = cborReader.ReadTextString();
                break;
            case CredentialNameKey:
                CredentialName = cborReader.ReadTextString();
                break;
            case OtpIntervalKey:
                OtpInterval = cborReader.ReadInt32();
                break;
            case SeedKey:
                // The byte string is copied into a new list that backs the read-only Seed
                // property.
                Seed = new List<byte>(cborReader.ReadByteString());
                break;
            case StartTimeKey:
                StartTime = cborReader.ReadInt64();
                break;
            case TenantKey:
                Tenant = cborReader.ReadTextString();
                break;
        }
    }
    #endregion
}
