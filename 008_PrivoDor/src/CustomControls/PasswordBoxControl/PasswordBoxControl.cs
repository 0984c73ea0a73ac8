namespace PrivoDor.CustomControls.PasswordBoxControl
{
    /// <summary>
    /// Masked entry of a new or entered authenticator PIN (create and enter PIN dialogs).
    /// </summary>
    public class PasswordBoxControl : PasswordControlBase
    {
    }
}
