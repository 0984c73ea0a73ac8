/*
 * Lists toast actions with fixed numeric values, starting at zero for Approve.
 */
namespace PrivoDorHelper
{
    public enum ToastAction
    {
        Approve = 0,
        Deny = 1,
        PromptApprove = 2,
        PromptBiometric = 3,
    }
}
