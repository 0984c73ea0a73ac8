namespace PrivoDor.CustomControls.PasswordBoxControl
{
    /// <summary>
    /// Masked entry of the new PIN of a FIDO key.
    /// </summary>
    public class FidoNewPinPasswordControl : PasswordControlBase
    {
    }
}
