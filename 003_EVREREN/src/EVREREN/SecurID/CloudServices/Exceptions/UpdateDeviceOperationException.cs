/*
 * Wraps an UpdateDeviceOperationStatus for callers to inspect; the message is the status name, for
 * example "UserOrDeviceRemoved".
 */
using System;
using EVREREN.SecurID.CloudServices;

namespace EVREREN.SecurID.CloudServices.Exceptions;

public class UpdateDeviceOperationException : Exception
{
    public UpdateDeviceOperationStatus Status { get; }

    public UpdateDeviceOperationException(UpdateDeviceOperationStatus status)
        : base(status.ToString())
    {
        Status = status;
    }
}
