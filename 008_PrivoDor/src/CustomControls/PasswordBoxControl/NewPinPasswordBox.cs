namespace PrivoDor.CustomControls.PasswordBoxControl
{
    /// <summary>
    /// Masked entry of the new PIN in the change PIN dialog.
    /// </summary>
    public class NewPinPasswordBox : PasswordControlBase
    {
    }
}
