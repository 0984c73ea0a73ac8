namespace Thor.Storage.Models
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Security.Cryptography.X509Certificates;
    using Microsoft.EntityFrameworkCore;
    using Prism.Mvvm;

    /// <summary>
    /// Unique CompanyId allows only one tenant row per company. A second user company for the same
    /// CompanyId fails at SaveChanges with a constraint error.
    /// </summary>
    [Index(nameof(CompanyId), IsUnique = true)]
    public class TenantModel : BindableBase
    {
        /// <summary>
        /// Primary key used by ThorDb.UpdateTenant, while add, update and remove of user companies
        /// match on CompanyId.
        /// </summary>
        private int _tenantModelId;
        private string _companyId;
        private string _commandServerUrl;
        private byte[] _cmsServerCertificate;
        private byte[] _cmsClientCertificate;
        /// <summary>
        /// Deleted together with the company in ThorDb.RemoveUserCompany, since the tenant row is
        /// removed there.
        /// </summary>
        private byte[] _protectedCmsClientPrivateKey;
        private string _cmsClientId;
        /// <summary>
        /// Stored as a TimeSpan; UpdateTenant overwrites it together with every other column.
        /// </summary>
        private TimeSpan _serverTimeOffset;

        /// <summary>
        /// Gets or sets the tenant model identifier.
        /// </summary>
        public int TenantModelId
        {
            get => _tenantModelId;
            set { SetProperty(ref _tenantModelId, value); }
        }

        /// <summary>
        /// Gets or sets the company identifier.
        /// </summary>
        public string CompanyId
        {
            get => _companyId;
            set { SetProperty(ref _companyId, value); }
        }

        /// <summary>
        /// Gets or sets the command server URL.
        /// </summary>
        public string CommandServerUrl
        {
            get => _commandServerUrl;
            set { SetProperty(ref _commandServerUrl, value); }
        }

        /// <summary>
        /// Gets or sets the certificate of the command server, used when communicating with the command server.
        /// </summary>
        public byte[] CmsServerCertificate
        {
            get => _cmsServerCertificate;
            set { SetProperty(ref _cmsServerCertificate, value); }
        }

        /// <summary>
        /// Gets or sets the certificate of the application, used when communicating with the command server.
        /// </summary>
        public byte[] CmsClientCertificate
        {
            get => _cmsClientCertificate;
            set { SetProperty(ref _cmsClientCertificate, value); }
        }

        /// <summary>
        /// Gets or sets the non-exportable private key of CMS client.
        /// It is used when communicating with the command server.
        /// </summary>
        public byte[] ProtectedCmsClientPrivateKey
        {
            get => _protectedCmsClientPrivateKey;
            set { SetProperty(ref _protectedCmsClientPrivateKey, value); }
        }

        /// <summary>
        /// Gets or sets the CMS client id.
        /// </summary>
        public string CmsClientId
        {
            get => _cmsClientId;
            set { SetProperty(ref _cmsClientId, value); }
        }

        /// <summary>
        /// Gets or sets calculated local to server time offset.
        /// </summary>
        public TimeSpan ServerTimeOffset
        {
            get => _serverTimeOffset;
            set { SetProperty(ref _serverTimeOffset, value); }
        }
    }
}
