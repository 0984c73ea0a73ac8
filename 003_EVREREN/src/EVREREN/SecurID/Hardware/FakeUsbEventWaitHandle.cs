using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace EVREREN.SecurID.Hardware
{
    /// <summary>
    /// Wrapper for an EventWaitHandle for the FakeUsbDevice
    /// </summary>
    internal class FakeUsbEventWaitHandle : IDisposable
    {
        /// <summary>
        /// Set to null on Dispose, so calling Set or WaitOne after Dispose throws
        /// NullReferenceException.
        /// </summary>
        private EventWaitHandle _eventWaitHandle;

        /// <summary>
        /// Constructor
        /// Create or open the system event if already existing
        /// </summary>
        public FakeUsbEventWaitHandle(string eventName)
        {
            if (String.IsNullOrEmpty(eventName))
            {
                throw new ArgumentException("Value cannot be null or empty", nameof(eventName));
            }

            // With AutoReset, each Set releases a single waiter and the event then resets itself.
            // Opening an existing named event does not change its state.
            _eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, eventName, out bool created);
            // The ACL is applied only by the creator, so an event that already exists keeps the
            // security it was given.
            if (created)
            {
                _eventWaitHandle.SetAccessControl(CreateEventWaitHandleSecurity());
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        private FakeUsbEventWaitHandle(EventWaitHandle eventWaitHandle)
        {
            _eventWaitHandle = eventWaitHandle;
        }

        /// <summary>
        /// Returns an event if one exists, or null if not
        /// </summary>
        /// <param name="eventName">name of event to open</param>
        /// <returns>FakeUsbEventWaitHandle or null</returns>
        /// <exception cref="ArgumentException">eventName cannot be null or empty.</exception>
        public static FakeUsbEventWaitHandle OpenExisting(string eventName)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                throw new ArgumentException("Value cannot be null or empty", nameof(eventName));
            }

            // Returns null instead of throwing when the event does not exist, so callers can check
            // whether the other side is present.
            if (EventWaitHandle.TryOpenExisting(eventName, out EventWaitHandle eventWaitHandle))
            {
                return new FakeUsbEventWaitHandle(eventWaitHandle);
            }

            return null;
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            _eventWaitHandle?.Dispose();
            _eventWaitHandle = null;
        }

        /// <summary>
        /// Set the event
        /// </summary>
        public void Set()
        {
            _eventWaitHandle.Set();
        }

        /// <summary>
        /// WaitOne thin wrapper around method
        /// </summary>
        /// <param name="millisecondsTimeout">timeout</param>
        public bool WaitOne(int millisecondsTimeout)
        {
            return _eventWaitHandle.WaitOne(millisecondsTimeout);
        }

        /// <summary>
        /// Create EventWaitHandleSecurity
        /// </summary>
        /// <returns>Event wait handle security</returns>
        private static EventWaitHandleSecurity CreateEventWaitHandleSecurity()
        {
            var eventWaitHandleSecurity = new EventWaitHandleSecurity();
            // Interactive users can wait on the event and set it, but cannot change its security
            // or delete it.
            eventWaitHandleSecurity.AddAccessRule(
                new EventWaitHandleAccessRule(
                    new SecurityIdentifier(WellKnownSidType.InteractiveSid, null),
                    EventWaitHandleRights.Synchronize | EventWaitHandleRights.Modify,
                    AccessControlType.Allow
                    )
                );
            return eventWaitHandleSecurity;
        }
    }
}
