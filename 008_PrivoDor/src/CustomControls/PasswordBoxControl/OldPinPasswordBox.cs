namespace PrivoDor.CustomControls.PasswordBoxControl
{
    /// <summary>
    /// Masked entry of the current PIN in the change PIN dialog.
    /// </summary>
    public class OldPinPasswordBox : PasswordControlBase
    {
    }
}
