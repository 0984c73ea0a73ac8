namespace PrivoDor.CustomControls.PasswordBoxControl
{
    /// <summary>
    /// Masked entry of the confirmation of a FIDO key's new PIN.
    /// </summary>
    public class FidoConfirmNewPinPasswordControl : PasswordControlBase
    {
    }
}
