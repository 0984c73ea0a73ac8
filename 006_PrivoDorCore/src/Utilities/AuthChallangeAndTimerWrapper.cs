/*
 * Internal data holder pairing an AuthChallenge with a remaining-seconds count and an optional
 * timestamp; it has no logic.
 */
using EVREREN.SecurID;
using System;

namespace PrivoDor.Core.Utilities
{
    class AuthChallangeAndTimerWrapper
    {
        public int SecondsRemaining { get; set; }

        public AuthChallenge AuthChallenge { get; set; }

        public DateTime? Timestamp { get; set; }
    }
}
