/*
 * Keeps the raw serialized response text alongside a fixed message, so a payload that could not be
 * deserialized can still be inspected.
 */
using System;

namespace EVREREN.SecurID.CloudServices.Exceptions;

internal class DeserializeHttpResponseMessageException : Exception
{
    private const string ErrMessage = "Unable to deserialize HTTP response message.";

    public string SerializedResponseMessage { get; }

    public DeserializeHttpResponseMessageException(string serializedResponseMessage)
        : base(ErrMessage)
    {
        SerializedResponseMessage = serializedResponseMessage;
    }
}
