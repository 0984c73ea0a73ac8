/*
 * Carries a settings status, separate success flags for adding and removing, and a message string
 * to show.
 */
namespace PrivoDor.Core.Navigation_Parameters
{
	public class DevicePasswordNavigateParameter
	{
		public DevicePasswordSettingsStatus DevicePasswordSettingsStatus { set; get; }

		public bool IsAddDevicePwdSuccess { get; set; }
		public bool IsRemoveDevicePwdSuccess { get; set; }
		public string MessageToBeDisplayed { get; set; }
    }
}
