/*
 * Wraps an EnrollDS100OtpOperationStatus; the status name, for example "DeviceOffline", becomes
 * the exception message.
 */
namespace EVREREN.SecurID.CloudServices.Exceptions;
using System;

public class EnrollDS100OtpException : Exception
{
    public EnrollDS100OtpOperationStatus Status { get; }
    public EnrollDS100OtpException(EnrollDS100OtpOperationStatus status)
        : base(status.ToString())
    {
        Status = status; 
    }
}
