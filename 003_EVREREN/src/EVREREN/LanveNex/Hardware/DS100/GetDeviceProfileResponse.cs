/*
 * Wraps a token message that answers a device-profile request. It accepts the message only when
 * its function ID, response modifier and Ok status all match, and exposes the value bytes unparsed
 * as the profile attestation.
 */
using System;

namespace EVREREN.SecurID.Hardware.DS100
{
    internal class GetDeviceProfileResponse
    {
        public byte[] DeviceProfileAttestationBytes { get; }

        public GetDeviceProfileResponse(TokenMessage tokenMessage)
        {
            if (tokenMessage == null)
            {
                throw new ArgumentNullException("tokenMessage");
            }

            if (tokenMessage.FunctionId != FunctionId.GetDeviceProfile)
            {
                throw new ArgumentException("FunctionId is not GetDeviceProfile", "tokenMessage");
            }

            if (tokenMessage.Mod != Modifier.Response)
            {
                throw new ArgumentException("Mod is not Response", "tokenMessage");
            }

            if (tokenMessage.Status != Status.Ok)
            {
                throw new ArgumentException("Status is not Ok", "tokenMessage");
            }

            // Keeps a reference to the message's array rather than a copy.
            DeviceProfileAttestationBytes = tokenMessage.Value;
        }
    }
}
