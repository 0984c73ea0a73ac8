/*
 * Holds one code string and the whole seconds it stays valid; both are set only in the
 * constructor.
 */
using System;

namespace EVREREN.SecurID.IxbeTra.tcgen;

/// <summary>
/// Models an OTP Code and its time remaining
/// </summary>
public class Otp
{
    public string Value { get; }
    public int TimeRemaining { get; }

    public Otp(string otpValue, int timeRemainingInSec)
    {
        if (string.IsNullOrEmpty(otpValue))
        {
            throw new ArgumentException("Argument cannot be null or empty", "otpValue");
        }

        // Zero passes, so a code at the very end of its interval can still be built.
        if (timeRemainingInSec < 0)
        {
            throw new ArgumentException("Argument cannot be less than zero", nameof(timeRemainingInSec));
        }

        Value = otpValue;
        TimeRemaining = timeRemainingInSec;
    }
}
