namespace PrivoDor.Core.Services
{
    /// <summary>
    /// The button or step a toast notification reports back with (NotificationActionArgs.Action).
    /// The first four have the same values as the helper process's copy, so a serialized value
    /// means the same on both sides.
    /// </summary>
    public enum ToastAction
    {
        Approve = 0,
        Deny = 1,
        PromptApprove = 2,
        PromptBiometric = 3,
        Continue = 4,
        Success = 5,
        Exit = 6,
        Done = 7,
    }
}
