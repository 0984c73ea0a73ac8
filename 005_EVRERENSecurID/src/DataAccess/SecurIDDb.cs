/*
 * Stores and loads the app's persisted state in an Entity Framework Core database at the path
 * given at construction. It keeps single-row records for DB security, OTP security and client
 * info, plus the authenticators with their auth methods, policies and related entities. Each
 * public method opens its own SecurIDDbContext on that path and disposes it before returning, so
 * returned models are no longer tracked. Later edits to them reach the database only through the
 * Set, Add, Update or Delete methods. Initialize applies migrations, so it should run before the
 * other calls use a new or outdated database file.
 */
using Microsoft.EntityFrameworkCore;
using EVREREN.SecurID.DataAccess.Data;
using EVREREN.SecurID.DataAccess.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVREREN.SecurID.DataAccess
{
    // Data Access Object for Database
    internal class SecurIDDb : ISecurIDDb
    {
        /// <summary>
        /// Passed to every SecurIDDbContext created here; no connection or context is held between
        /// calls.
        /// </summary>
        private readonly string _dbPath;

        internal SecurIDDb(string dbPath)
        {
            _dbPath = dbPath;
        }

        /// <summary>
        /// Migrate creates the database if it does not exist and applies any pending migrations, so
        /// the tables used below are present afterwards.
        /// </summary>
        internal void Initialize()
        {
            using (SecurIDDbContext context = new SecurIDDbContext(_dbPath))
            {
                context.Database.Migrate();
            }
        }

        // DB Security
        public DbSecurityModel GetDbSecurity()
        {
            using (SecurIDDbContext context = new SecurIDDbContext(_dbPath))
            {
                // Returns null when nothing has been saved yet; only the first row is ever read,
                // matching the single-row upsert in SetDbSecurity.
                return context.DbSecuritySet.FirstOrDefault();
            }
        }

        // Save this DB's key protection key
        public void SetDbSecurity(DbSecurityModel dbSecurityModel)
        {
            if (dbSecurityModel == null)
            {
                throw new ArgumentNullException("dbSecurityModel");
            }

            using (SecurIDDbContext context = new SecurIDDbContext(_dbPath))
            {
                // Single-row upsert: the first save inserts the given object, and later saves copy
                // its two fields onto the stored row, so the table keeps one row with its original
                // Id.
                if (context.DbSecuritySet.Count() == 0)
                {
                    context.DbSecuritySet.Add(dbSecurityModel);
                }
                else
                {
                    DbSecurityModel existing = context.DbSecuritySet.First();
                    existing.Ekd = dbSecurityModel.Ekd;
                    existing.Eks = dbSecurityModel.Eks;
                }

                context.SaveChanges();
            }
        }

        // OTP Security
        public OtpSecurityModel GetOtpSecurity()
        {
            using (SecurIDDbContext context = new SecurIDDbContext(_dbPath))
            {
                return context.OtpSecuritySet.FirstOrDefault();
            }
        }

        public void SetOtpSecurity(OtpSecurityModel otpSecurityModel)
        {
            if (otpSecurityModel == null)
            {
                throw new ArgumentNullException("otpSecurityModel");
            }

            using (SecurIDDbContext context = new SecurIDDbContext(_dbPath))
            {
                // Same single-row pattern as SetDbSecurity: once a row exists, the listed fields
                // are copied onto it and the passed object itself is not attached.
                if (context.OtpSecuritySet.Count() == 0)
                {
                    context.OtpSecuritySet.Add(otpSecurityModel);
                }
                else
                {
                    OtpSecurityModel existing = context.OtpSecuritySet.First();
                    existing.Hkspip = otpSecurityModel.Hkspip;
                    existing.Hdpip = otpSecurityModel.Hdpip;
                    existing.Hpip = otpSecurityModel.Hpip;
                    existing.Hkspap = otpSecurityModel.Hkspap;
                    existing.Hdpap = otpSecurityModel.Hdpap;
                    existing.Hpap = otpSecurityModel.Hpap;
                    existing.Checksum = otpSecurityModel.Checksum;
                }

                context.SaveChanges();
            }
        }

        public ClientInfoModel GetClientInfo()
        {
            using (SecurIDDbContext context = new SecurIDDbContext(_dbPath))
            {
                return context.ClientInfoSet.FirstOrDefault();
            }
        }

        public void SetClientInfo(ClientInfoModel clientInfoModel)
        {
            if (clientInfoModel == null)
            {
                throw new ArgumentNullException("clientInfoModel");
            }

            using (SecurIDDbContext context = new SecurIDDbContext(_dbPath))
            {
                // Same single-row upsert as the security records; the passed object is inserted
                // only when the table is empty.
                if (context.ClientInfoSet.Count() == 0)
                {
                    context.ClientInfoSet.Add(clientInfoModel);
                }
                else
                {
                    ClientInfoModel existing = context.ClientInfoSet.First();
                    existing.DeviceName = clientInfoModel.DeviceName;
                    existing.DeviceOsType = clientInfoModel.DeviceOsType;
                    existing.DeviceLocale = clientInfoModel.DeviceLocale;
                    existing.SerializedAppVersion = clientInfoModel.SerializedAppVersion;
                    existing.SerializedSdkVersion = clientInfoModel.SerializedSdkVersion;
                    existing.SerializedDataMigratedFromVersion = clientInfoModel.SerializedDataMigratedFromVersion;
                }

                context.SaveChanges();
            }
        }

        #region Authenticators

        public List<AuthenticatorModel> GetAuthenticators()
        {
            using (SecurIDDbContext context = new SecurIDDbContext(_dbPath))
            {
                // The context is disposed when this returns, so every navigation the caller needs
                // must already be loaded inside GetAllAuthenticatorModels.
                return GetAllAuthenticatorModels(context);
            }
        }

        public List<MfaAuthenticatorModel> GetMfaAuthenticators()
        {
            // Loads every authenticator with its related data, then filters in memory to the MFA
            // subtype; returns an empty list when there are none.
            return GetAuthenticators().Where(x => x is MfaAuthenticatorModel)
                                      .Cast<MfaAuthenticatorModel>()
                                      .ToList();
        }

        /// <summary>
        /// Builds the full graph inside the caller's context. AuthMethods come with the main query,
        /// then UserAccount, Tenant and AuthenticatorPolicies are loaded explicitly for each MFA
        /// authenticator, and Metadata for each OTP auth method. The entities stay tracked by
        /// dbContext, which UpdateAuthenticator relies on to detect its edits.
        /// </summary>
        private List<AuthenticatorModel> GetAllAuthenticatorModels(SecurIDDbContext dbContext)
        {
            List<AuthenticatorModel> authenticators = dbContext.Authenticators.Include(x => x.AuthMethods).ToList();

            foreach (AuthenticatorModel authenticator in authenticators)
            {
                if (authenticator is MfaAuthenticatorModel mfaAuth)
                {
                    dbContext.Entry(mfaAuth).Reference(x => x.UserAccount).Load();
                    dbContext.Entry(mfaAuth).Reference(x => x.Tenant).Load();
                    dbContext.Entry(mfaAuth).Collection(x => x.AuthenticatorPolicies).Load();
                }
                foreach (AuthMethodModel authMethod in authenticator.AuthMethods)
                {
                    if (authMethod is OtpAuthMethodModel otpAuthMethod)
                    {
                        dbContext.Entry(otpAuthMethod).Reference(x => x.Metadata).Load();
                    }
                }
            }

            return authenticators;
        }

        // Saving during authenticator addition step
        public void AddAuthenticator(AuthenticatorModel authenticatorModel)
        {
            if (authenticatorModel == null)
            {
                throw new ArgumentNullException("authenticatorModel");
            }

            using (SecurIDDbContext context = new SecurIDDbContext(_dbPath))
            {
                // Add marks the model and every reachable untracked entity, such as its auth
                // methods and policies, as new, so the whole graph is inserted; SaveChanges writes
                // generated Ids back onto the objects.
                context.Authenticators.Add(authenticatorModel);
                context.SaveChanges();
            }
        }

        // Saving after authenticator unlock and update (not full upsert)
        public void UpdateAuthenticator(AuthenticatorModel authenticatorModel)
        {
            if (authenticatorModel == null)
            {
                throw new ArgumentNullException("authenticatorModel");
            }

            using (SecurIDDbContext context = new SecurIDDbContext(_dbPath))
            {
                // Loads the stored graph in this same context so the change tracker sees the edits
                // below; the match is by Id only, and an unknown Id throws
                // AuthenticatorNotFoundException.
                AuthenticatorModel authenticator = GetAllAuthenticatorModels(context)
                                                                        .FirstOrDefault(x => x.Id == authenticatorModel.Id);
                if (authenticator == null)
                {
                    throw new Exceptions.AuthenticatorNotFoundException();
                }

                authenticator.UniqueId = authenticatorModel.UniqueId;
                authenticator.FriendlyName = authenticatorModel.FriendlyName;
                // Replaces the stored auth method list with the passed one, so after saving the
                // collection holds exactly the given methods.
                authenticator.AuthMethods.Clear();
                authenticator.AuthMethods.AddRange(authenticatorModel.AuthMethods);
                // MFA fields are copied only when both the stored and the passed authenticator are
                // MFA; otherwise only UniqueId, FriendlyName and AuthMethods change. UserAccount
                // is never copied.
                if (authenticator is MfaAuthenticatorModel mfaAuth && authenticatorModel is MfaAuthenticatorModel updatedMfaAuth)
                {
                    mfaAuth.Tenant = updatedMfaAuth.Tenant;
                    mfaAuth.PushToken = updatedMfaAuth.PushToken;
                    mfaAuth.DeviceUpdatePending = updatedMfaAuth.DeviceUpdatePending;
                    mfaAuth.AuthenticatorPolicies.Clear();
                    mfaAuth.AuthenticatorPolicies.AddRange(updatedMfaAuth.AuthenticatorPolicies);
                }

                context.SaveChanges();
            }
        }

        public void DeleteAuthenticator(AuthenticatorModel authenticatorModel)
        {
            if (authenticatorModel == null)
            {
                throw new ArgumentNullException("authenticatorModel");
            }

            using (SecurIDDbContext context = new SecurIDDbContext(_dbPath))
            {
                // Remove on a model from an earlier, disposed context attaches it in the Deleted
                // state, so the row is matched by the model's key.
                context.Authenticators.Remove(authenticatorModel);
                context.SaveChanges();
            }
        }

        #endregion
    }
}
