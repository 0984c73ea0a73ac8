/*
 * Records a bad-request reply from the server: the endpoint that was called, the server's code
 * string mapped onto ServerErrorResponseCode, and the server's own message text.
 */
using System;

namespace EVREREN.SecurID.CloudServices.Exceptions;

internal class BadRequestException : Exception
{
    private const string ErrMessage = "Bad request error.";

    public Uri Endpoint { get; }

    public ServerErrorResponseCode Code { get; }

    public string? ServerMessage { get; }

    public BadRequestException(Uri endPoint, string code, string serverMessage)
        : base(ErrMessage)
    {
        Endpoint = endPoint;
        // Enum.TryParse is case-sensitive and returns false for null, so "usernotfound" or a
        // missing code becomes Unknown instead of throwing.
        Code = Enum.TryParse(code, out ServerErrorResponseCode serverErrorResponseCode)
            ? serverErrorResponseCode
            : ServerErrorResponseCode.Unknown; 
        ServerMessage = serverMessage;
    }
}
