/*
 * Declares no members; four of the shown parameter types derive from it.
 */
namespace PrivoDor.Core.Navigation_Parameters
{
    public class BaseMfaAuthViewModelParam
    {
    }
}
