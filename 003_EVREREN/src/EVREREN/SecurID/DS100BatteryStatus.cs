/*
 * Battery levels numbered 0 to 2 from Bad to Good.
 */
namespace EVREREN.SecurID;
public enum DS100BatteryStatus
{
    Bad,
    Weak,
    Good
}
