using MvvmCross.Plugin.Messenger;
using PrivoDor.Core.Models;

namespace PrivoDor.Core.Events
{
    /// <summary>
    /// A credential tile asks for its information, delete or expiry dialog.
    /// </summary>
    public class AuthenticatorInfoMessage : MvxMessage
    {
        public AuthenticatorInfoMessage(object sender, AuthenticatorPopUpType authenticatorPopUpType) : base(sender)
        {
            AuthenticatorPopUpType = authenticatorPopUpType;
        }

        public AuthenticatorPopUpType AuthenticatorPopUpType { get; private set; }
    }
}
