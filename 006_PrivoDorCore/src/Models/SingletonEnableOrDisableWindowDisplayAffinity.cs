/*
 * Holds one process-wide flag for whether window display affinity should be enabled; the static
 * constructor creates the sole instance, and the private constructor stops other code from making
 * more.
 */
namespace PrivoDor.Core.Models
{
  sealed internal class SingletonEnableOrDisableWindowDisplayAffinity
    {
        public static SingletonEnableOrDisableWindowDisplayAffinity Instance { get; private set; }
        public bool IsDisplayAffinityNeedsToBeEnabled { get; set; }
        static SingletonEnableOrDisableWindowDisplayAffinity()
        {
            Instance = new SingletonEnableOrDisableWindowDisplayAffinity();
        }
        private SingletonEnableOrDisableWindowDisplayAffinity()
        {
            
        }
    }
}
