/*
 * Wraps an UpdateDS100DeviceProfileOperationStatus; the status name, such as "Fail", becomes the
 * exception message.
 */
namespace EVREREN.SecurID.CloudServices.Exceptions;
using System;

public class UpdateDS100DeviceProfileException : Exception
{
    public UpdateDS100DeviceProfileOperationStatus Status { get; }
    public UpdateDS100DeviceProfileException(UpdateDS100DeviceProfileOperationStatus status)
        : base(status.ToString())
    {
        Status = status;
    }
}
