namespace PrivoDor.CustomControls.PasswordBoxControl
{
    /// <summary>
    /// Masked entry of the current PIN of a FIDO key.
    /// </summary>
    public class FidoCurrentPinPasswordControl : PasswordControlBase
    {
    }
}
