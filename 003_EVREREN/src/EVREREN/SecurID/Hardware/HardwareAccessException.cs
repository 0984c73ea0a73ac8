using System;

namespace EVREREN.SecurID.Hardware
{
    /// <summary>
    /// General exception thrown when we cannot access the hardware.
    /// </summary>
    internal class HardwareAccessException : Exception
    {
        private const string HardwareAccessErrorMessage = "Cannot access hardware.";

        /// <summary>
        /// Constructor. Calls base constructor with message "Cannot access hardware".
        /// <see cref="HardwareAccessErrorMessage"/>
        /// </summary>
        public HardwareAccessException() : base(HardwareAccessErrorMessage)
        {
        }
    }
}
