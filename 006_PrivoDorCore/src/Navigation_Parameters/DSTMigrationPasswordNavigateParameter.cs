/*
 * Carries two independent boolean flags and inherits the memberless base parameter type.
 */
namespace PrivoDor.Core.Navigation_Parameters
{
	public class DSTMigrationPasswordNavigateParameter: BaseMfaAuthViewModelParam
	{
		public bool IsDSTMigrationRequiredPassword { get; set; }

		public bool IsSIDAuthDevicePasswordRequired { get; set; }
    }
}
