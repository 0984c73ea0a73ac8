/*
 * Holds the URL exactly as the user copied it, the same URL without its activation code, two flags
 * and an import configuration.
 */
using PrivoDor.Core.Models;

namespace PrivoDor.Core.Navigation_Parameters
{
	public class AmTokenNavigateParameter
	{
		public string UnprocessedUrlAsCopiedByUser { get; set; }
		public string UrlWithoutActivationCode { get; set; }
		public bool IsAcceptUntrustCert { get; set; }
		public bool IsOverWriteEnabled { get; set; }
		public ImportCredentialsOnLaunchConfigurationsModel ImportCredentialsOnLaunchConfigurationsModel { get; set; }
	}
}
