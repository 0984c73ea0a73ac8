namespace PrivoDor.CustomControls.PasswordBoxControl
{
    /// <summary>
    /// Masked entry of the confirmation of a new PIN or password.
    /// </summary>
    public class ConfirmPasswordBox : PasswordControlBase
    {
    }
}
