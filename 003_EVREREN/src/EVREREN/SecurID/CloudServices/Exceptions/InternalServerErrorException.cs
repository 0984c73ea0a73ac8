/*
 * Signals an internal server error and keeps only the endpoint that failed; the base message is
 * fixed.
 */
using System;

namespace EVREREN.SecurID.CloudServices.Exceptions;

internal class InternalServerErrorException : Exception
{
    private const string ErrMessage = "Internal server error.";

    public Uri Endpoint { get; }
    
    public InternalServerErrorException(Uri endPoint)
        : base(ErrMessage)
    {
        Endpoint = endPoint; 
    }
}
