using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;

namespace EVREREN.SecurID.Hardware
{
    /// <summary>
    /// Wrapper for a ServiceController for the FidoManagementService
    /// </summary>
    internal class FidoManagementServiceController : IDisposable
    {
        /// <summary>
        /// Matched exactly, with case sensitivity, against ServiceName.
        /// </summary>
        private const string FidoManagementServiceName = "EVREREN FIDO Management Service";

        private ServiceController _fidoManagementService;

        /// <summary>
        /// Whether the FidoManagementService is installed
        /// </summary>
        public bool IsInstalled => _fidoManagementService != null;


        /// <summary>
        /// Running state of service
        /// </summary>
        public bool IsRunning => IsInstalled && _fidoManagementService.Status == ServiceControllerStatus.Running;

        /// <summary>
        /// Constructor
        /// </summary>
        public FidoManagementServiceController()
        {
            // Every controller except the one kept is disposed, so the handles of the other
            // services are released.
            List<ServiceController> serviceControllers = ServiceController.GetServices().ToList();
            _fidoManagementService = serviceControllers.FirstOrDefault(s => s.ServiceName == FidoManagementServiceName);
            if (_fidoManagementService != null)
            {
                serviceControllers.Remove(_fidoManagementService);
            }
            // The kept service was removed from the list first so it survives this disposal.
            serviceControllers.ForEach(s => s.Dispose());
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            _fidoManagementService?.Dispose();
            _fidoManagementService = null;
        }

        /// <summary>
        /// Static method that instantiates a FidoManagementServiceController and returns whether the Service is running or not
        /// </summary>
        /// <returns>Bool whether service is running or not</returns>
        public static bool IsFidoManagementServiceRunning()
        {
            using var fmssController = new FidoManagementServiceController();
            return fmssController.IsRunning;
        }
    }
}
