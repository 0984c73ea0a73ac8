using EVREREN.SecurID;
using MvvmCross.Plugin.Messenger;
using System.Collections.Generic;

namespace PrivoDor.Core.Events
{
    /// <summary>
    /// Credentials were removed on the server: the users and the authenticators deleted here.
    /// </summary>
    public class DeviceRemovedMessage : MvxMessage
    {
        public DeviceRemovedMessage(object sender, List<string> username, List<MfaAuthenticator> listOfMfaAuthsDeleted) : base(sender)
        {
            Username = username;
            ListOfMfaAuthsDeleted = listOfMfaAuthsDeleted;
        }

        public List<string> Username { get; private set; }
        public List<MfaAuthenticator> ListOfMfaAuthsDeleted { get; private set; }
    }
}
