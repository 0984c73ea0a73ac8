namespace EVREREN.SecurID.Hardware.DS100
{
    /// <summary>
    /// Processor of the DS100 a token message is for (one byte in the header).
    /// </summary>
    internal enum Target : byte
    {
        Executive = 0,
        Token = 1
    }

    /// <summary>
    /// Kind of a token message (2 bits in the header).
    /// </summary>
    internal enum Modifier : byte
    {
        Request = 0,
        Response = 1,
        Event = 2
    }

    /// <summary>
    /// Direction of a token message function (2 bits in the header).
    /// </summary>
    internal enum Operation : byte
    {
        Get = 0,
        Set = 1
    }

    /// <summary>
    /// Function of a token message (12 bits in the header).
    /// </summary>
    internal enum FunctionId : ushort
    {
        GetDeviceInfo = 1,
        GetDeviceStatus = 2,
        GetDeviceProfile = 3,
        GetSeedRequest = 4,
        SetSeed = 5,
        GetOtp = 6,
        GetOtpCred = 7,
        GetOtpCredCount = 8,
        DeleteOtpCred = 9,
        SetTime = 10
    }

    /// <summary>
    /// Status of a token message; on the pipe it is the ErrorCode of an IDS100AuthDevice response.
    /// </summary>
    public enum Status : ushort
    {
        Ok = 0,
        InvalidParameter = 1,
        InvalidFunction = 2,
        InvalidRequest = 3,
        InvalidTarget = 4,
        OutOfRange = 5,
        Unconfigured = 6,
        ProtocolError = 7,
        ErrorCredRequest = 8,
        ErrCredRequest_readSlot = 9,
        ErrDeleteOtpCred = 10,
        ErrGetOtp = 11,
        Unexpected = 12,
        OpAbort = 13,
        MsgCorrupt = 14,
        GeneralError = 15
    }
}
