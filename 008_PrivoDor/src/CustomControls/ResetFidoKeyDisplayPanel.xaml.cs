/*
 * Code-behind for a panel whose constructor only loads its markup through InitializeComponent.
 */
namespace PrivoDor.CustomControls;

public partial class ResetFidoKeyDisplayPanel
{
    public ResetFidoKeyDisplayPanel()
    {
        InitializeComponent();
    }
}
