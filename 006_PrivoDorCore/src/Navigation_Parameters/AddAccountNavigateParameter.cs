/*
 * Carries an import-on-launch configuration model and inherits the memberless base parameter type.
 */
using PrivoDor.Core.Models;

namespace PrivoDor.Core.Navigation_Parameters
{
    public class AddAccountNavigateParameter : BaseMfaAuthViewModelParam
    {
        public ImportCredentialsOnLaunchConfigurationsModel ImportCredentialsOnLaunchConfigurationsModel { get; set; }
    }
}
