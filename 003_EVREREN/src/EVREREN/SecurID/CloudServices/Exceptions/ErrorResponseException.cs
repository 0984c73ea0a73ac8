/*
 * Carries a server error reply: the numeric error code and message the server returned, plus the
 * endpoint that returned them, under a fixed base message.
 */
using System;

namespace EVREREN.SecurID.CloudServices.Exceptions;

internal class ErrorResponseException : Exception
{
    private const string ErrMessage = "Server responded with an error."; 

    public string ErrorMessage { get; }
    
    public int ErrorCode { get; }

    public Uri Endpoint { get; }

    public ErrorResponseException(int errorCode, string errorMessage, Uri endPoint)
        : base(ErrMessage)
    {
        ErrorCode = errorCode;
        ErrorMessage = errorMessage; 
        Endpoint = endPoint;   
    }
}
