/*
 * Checks that a token message is an Ok response to a get-seed-request request and keeps its value
 * bytes unchanged as the seed request attestation. Any other function ID, modifier or status
 * throws ArgumentException.
 */
using System;

namespace EVREREN.SecurID.Hardware.DS100
{
    internal class GetSeedRequestResponse
    {
        public byte[] SeedRequestAttestationBytes { get; }

        public GetSeedRequestResponse(TokenMessage tokenMessage)
        {
            if (tokenMessage == null)
            {
                throw new ArgumentNullException("tokenMessage");
            }

            if (tokenMessage.FunctionId != FunctionId.GetSeedRequest)
            {
                throw new ArgumentException("FunctionId is not GetSeedRequest", "tokenMessage");
            }

            if (tokenMessage.Mod != Modifier.Response)
            {
                throw new ArgumentException("Mod is not Response", "tokenMessage");
            }

            if (tokenMessage.Status != Status.Ok)
            {
                throw new ArgumentException("Status is not Ok", "tokenMessage");
            }

            // No copy is made, so this array is the same one the message holds.
            SeedRequestAttestationBytes = tokenMessage.Value;
        }
    }
}
