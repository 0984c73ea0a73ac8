/*
 * Wraps an EnrollDeviceOperationStatus so callers can branch on Status; the message is the status
 * name, for example "UserNotFound".
 */
using System;
using EVREREN.SecurID.CloudServices;

namespace EVREREN.SecurID.CloudServices.Exceptions;

public class EnrollDeviceOperationException : Exception
{
    public EnrollDeviceOperationStatus Status { get; }

    public EnrollDeviceOperationException(EnrollDeviceOperationStatus status)
        : base(status.ToString())
    {
        Status = status; 
    }
}
