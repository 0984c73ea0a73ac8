/*
 * Holds an encrypted seed object, a nonce and a public key, and converts them to and from a CBOR
 * map with three text-string keys. Built from values, it rejects nulls and copies both byte arrays
 * into lists. Built from bytes, it parses in lax mode with ReadMapEntry, reading exactly three
 * pairs when the map declares three and otherwise reading until the map ends. ToCbor writes the
 * two byte strings and embeds the public key's own CBOR encoding as a nested value.
 */
using EVREREN.SecurID.FidoUtils;
using System;
using System.Collections.Generic;
using System.Formats.Cbor;
using System.Linq;

namespace EVREREN.SecurID.Hardware;

/// <summary>
/// This class is used to create a CBOR Map representation of OTP seed
/// response to be used in the AddOtpCredentials custom command.
/// </summary>
internal class DS100OtpSeedResponse
{
    #region Constants

    /// <summary>
    /// This count is the definite length written by ToCbor and the declared count that selects the
    /// fixed-length parsing loop.
    /// </summary>
    public const int CborMapCount = 3;
    public const string EncSeedObjKey = "encSeedObj";
    public const string NonceKey = "nonce";
    public const string PublicKeyKey = "publicKey";

    #endregion

    #region Properties

    /// <summary>
    /// An encrypted DS100OtpSeedObject.
    /// </summary>
    public IReadOnlyList<byte> EncSeedObjBytes
    {
        get; private set;
    }

    /// <summary>
    /// Nonce.
    /// </summary>
    /// <value></value>
    public IReadOnlyList<byte> Nonce
    {
        get; private set;
    }

    /// <summary>
    /// This device's public key.
    /// </summary>
    /// <value></value>
    public PublicKey PublicKey
    {
        get; private set;
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Initalize a <see cref="DS100OtpSeedResponse"/> from cbor.
    /// </summary>
    /// <param name="ds100OtpSeedResponseBytes"></param>
    /// <exception cref="ArgumentNullException"></exception>
    public DS100OtpSeedResponse(byte[] ds100OtpSeedResponseBytes)
    {
        if (ds100OtpSeedResponseBytes is null)
        {
            throw new ArgumentNullException(nameof(ds100OtpSeedResponseBytes));
        }

        // Lax mode accepts keys in any order; a repeated key is read again and overwrites the
        // earlier value.
        var cborReader = new CborReader(ds100OtpSeedResponseBytes, CborConformanceMode.Lax);

        // An indefinite-length map yields null here and is parsed by the EndMap loop below.
        var mapCount = cborReader.ReadStartMap();

        if (mapCount == CborMapCount) 
        {
            for (var index = 0; index < mapCount; index++)
            {
                ReadMapEntry(cborReader);
            }
        }
        else
        {
            // Handles null or any count other than three; a missing key leaves its property null.
            while (cborReader.PeekState() != CborReaderState.EndMap)
            {
                ReadMapEntry(cborReader);
            }
        }

        cborReader.ReadEndMap();
    }

    /// <summary>
    /// Initalize a <see cref="DS100OtpSeedResponse"/>.
    /// </summary>
    /// <param name="encSeedObjBytes"></param>
    /// <param name="nonce"></param>
    /// <param name="publicKey"></param>
    /// <exception cref="ArgumentNullException"></exception>
    public DS100OtpSeedResponse(byte[] encSeedObjBytes, byte[] nonce, PublicKey publicKey)
    {
        if (encSeedObjBytes is null)
        {
            throw new ArgumentNullException(nameof(encSeedObjBytes));
        }
        if (nonce is null)
        {
            throw new ArgumentNullException(nameof(nonce));
        }

        // Both arrays are copied into new lists, so later changes to the caller's arrays don't
        // reach this object.
        EncSeedObjBytes = new List<byte>(encSeedObjBytes);
        Nonce = new List<byte>(nonce);
        PublicKey = publicKey ?? throw new ArgumentNullException(nameof(publicKey));
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Convert OTP seed response object to cbor.
    /// </summary>
    /// <returns></returns>
    public byte[] ToCbor()
    {
        var cborWriter = new CborWriter(CborConformanceMode.Strict);
        cborWriter.WriteStartMap(CborMapCount);
        {
            cborWriter.WriteTextString(EncSeedObjKey);
            cborWriter.WriteByteString(EncSeedObjBytes.ToArray());

            cborWriter.WriteTextString(NonceKey);
            cborWriter.WriteByteString(Nonce.ToArray());

            cborWriter.WriteTextString(PublicKeyKey);
            // WriteEncodedValue inserts the key's bytes as one CBOR item rather than a byte
            // string; the bytes must form exactly one well-formed CBOR value or the writer throws.
            cborWriter.WriteEncodedValue(PublicKey.ToCbor());
        }
        cborWriter.WriteEndMap();

        return cborWriter.Encode();
    }
    #endregion
    #region Private methods

    private void ReadMapEntry(CborReader cborReader)
    {
        string mapEntryKey = cborReader.ReadTextString();
        // A key outside the three matches no case and its value stays unread, so the next read
        // starts at that value.
        switch (mapEntryKey)
        {
            case EncSeedObjKey:
                EncSeedObjBytes = new List<byte>(cborReader.ReadByteString());
                break;
            case NonceKey:
                Nonce = new List<byte>(cborReader.ReadByteString());
                break;
            case PublicKeyKey:
                // ReadEncodedValue returns the raw bytes of the nested public key item; passing
                // false keeps the reader's conformance checks on for it.
                PublicKey = new PublicKey(cborReader.ReadEncodedValue(false));
                break;
        }
    }
    #endregion
}
