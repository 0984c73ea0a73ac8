using EVREREN.SecurID.DataAccess.Models;
using System;

namespace EVREREN.SecurID
{
    /// <summary>
    /// Read-only view over a stored PIN policy; each property reads the wrapped model on every
    /// access, and a null model is rejected.
    /// </summary>
    public class AuthenticatorPinPolicy : AuthenticatorPolicy
    {
        private readonly AuthenticatorPinPolicyModel _authenticatorPinPolicyModel;

        public bool PinRequired => _authenticatorPinPolicyModel.PinRequired;
        public int PinMinLength => _authenticatorPinPolicyModel.PinMinLength;

        internal AuthenticatorPinPolicy(AuthenticatorPinPolicyModel authenticatorPinPolicyModel)
        {
            _authenticatorPinPolicyModel = authenticatorPinPolicyModel ?? throw new ArgumentNullException(nameof(authenticatorPinPolicyModel));
        }
    }
}
