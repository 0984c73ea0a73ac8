/*
 * Bindable storage model for one user's account entry with a tenant, a factor policy and
 * pending-update flags. Each setter goes through Prism's SetProperty, which stores the value and
 * raises PropertyChanged only when it differs from the current one, so bound views refresh only on
 * real changes.
 */
using Prism.Mvvm;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Thor.Storage.Models
{
    public class UserCompanyModel : BindableBase
    {
        /// <summary>
        /// Starts at 0; the explicit initializer matches the int default.
        /// </summary>
        private int _userCompanyModelId = 0;
        public int UserCompanyModelId { get { return _userCompanyModelId; } set { SetProperty(ref _userCompanyModelId, value); } }

        private string _userId;
        public string UserId { get { return _userId; } set { SetProperty(ref _userId, value); } }

        private string _userUuid;
        public string UserUuid { get { return _userUuid; } set { SetProperty(ref _userUuid, value); } }

        private string _aliasName;
        public string AliasName { get { return _aliasName; } set { SetProperty(ref _aliasName, value); } }

        private TenantModel _tenant;
        /// <summary>
        /// SetProperty compares references for this type with default equality, so editing a field
        /// inside the same TenantModel instance raises no change for Tenant; assign a different
        /// instance to notify.
        /// </summary>
        public TenantModel Tenant { get { return _tenant; } set { SetProperty(ref _tenant, value); } }

        private string _tokenSn;
        public string TokenSn { get { return _tokenSn; } set { SetProperty(ref _tokenSn, value); } }

        private FactorPolicyModel _factoryPolicy;
        public FactorPolicyModel FactorPolicy { get { return _factoryPolicy; } set { SetProperty(ref _factoryPolicy, value); } }

        private bool _deviceUpdatePending;
        public bool DeviceUpdatePending { get { return _deviceUpdatePending; } set { SetProperty(ref _deviceUpdatePending, value); } }

        private bool _approveFactorEnrolled;
        public bool ApproveFactorEnrolled { get { return _approveFactorEnrolled; } set { SetProperty(ref _approveFactorEnrolled, value); } }
    }
}
