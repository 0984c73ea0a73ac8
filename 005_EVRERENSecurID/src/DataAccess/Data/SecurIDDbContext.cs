/*
 * An Entity Framework Core context over a SQLite database file whose path is given at
 * construction, so each instance is bound to one file. OnConfiguring turns the stored connection
 * string into the SQLite provider, and OnModelCreating shapes the schema. Authenticators, auth
 * methods and authenticator policies each share one table per hierarchy, with an integer
 * discriminator column telling the subtypes apart. Relations are set to cascade on delete, so
 * deleting an authenticator also deletes its auth methods.
 */
using Microsoft.EntityFrameworkCore;
using EVREREN.SecurID.DataAccess.Models;

namespace EVREREN.SecurID.DataAccess.Data
{
    internal class SecurIDDbContext : DbContext
    {
        /// <summary>
        /// Built once in the constructor and read only by OnConfiguring.
        /// </summary>
        private readonly string _connectionString;

        /// <summary>
        /// The path is appended unescaped, so "app.db" becomes "Data Source=app.db".
        /// </summary>
        public SecurIDDbContext(string dbPath)
        {
            _connectionString = "Data Source=" + dbPath;
        }

        public DbSet<DbSecurityModel> DbSecuritySet { get; set; }
        public DbSet<OtpSecurityModel> OtpSecuritySet { get; set; }
        public DbSet<ClientInfoModel> ClientInfoSet { get; set; }

        /// <summary>
        /// Holds both software-token and MFA authenticators, told apart by the AuthenticatorType
        /// discriminator.
        /// </summary>
        public DbSet<AuthenticatorModel> Authenticators { get; set; }

        /// <summary>
        /// EF calls this when the context is first used, so the provider is always the SQLite file
        /// from the constructor.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite(_connectionString);
        }

        /// <summary>
        /// Discriminator values are the integer casts of enum members, so renumbering those enums
        /// would stop existing rows from mapping to their subtype.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            //Configure 1:M relation between authenticators and auth methods
            modelBuilder.Entity<AuthenticatorModel>()
                .HasMany(x => x.AuthMethods)
                .WithOne(x => x.AuthenticatorModel)
                .OnDelete(DeleteBehavior.Cascade);

            //Define AuthenticatorType as a Discriminator column
            modelBuilder.Entity<AuthenticatorModel>()
                .HasDiscriminator<int>("AuthenticatorType")
                .HasValue<SoftwareTokenAuthenticatorModel>((int)AuthenticatorTypes.software)
                .HasValue<MfaAuthenticatorModel>((int)AuthenticatorTypes.mfa);

            //Configure 1:1 relation between mfa authenticators and user accounts
            modelBuilder.Entity<MfaAuthenticatorModel>()
                .HasOne(x => x.UserAccount)
                .WithOne(x => x.MfaAuthenticatorModel)
                .OnDelete(DeleteBehavior.Cascade);

            //Configure 1:1 relation between mfa authenticators and tenants
            modelBuilder.Entity<MfaAuthenticatorModel>()
                .HasOne(x => x.Tenant)
                .WithOne(x => x.MfaAuthenticatorModel)
                .OnDelete(DeleteBehavior.Cascade);

            //Configure 1:M relation between mfa authenticators and auth policies
            modelBuilder.Entity<MfaAuthenticatorModel>()
                .HasMany(x => x.AuthenticatorPolicies)
                .WithOne(x => x.MfaAuthenticatorModel)
                .OnDelete(DeleteBehavior.Cascade);
            
            //Create "AuthMethods" 
            modelBuilder.Entity<AuthMethodModel>()
                .ToTable("AuthMethods")
                .HasDiscriminator<int>("AuthMethodType")
                .HasValue<ChallengeAuthMethodModel>((int)AuthMethodTypes.CHALLENGE)
                .HasValue<QRCodeAuthMethodModel>((int)AuthMethodTypes.QR_CODE)
                .HasValue<OtpAuthMethodModel>((int)AuthMethodTypes.OTP);

            // One-to-one link from an OTP auth method to its token metadata, with cascade delete.
            modelBuilder.Entity<OtpAuthMethodModel>()
                .HasOne(x => x.Metadata)
                .WithOne(x => x.OtpAuthMethodModel)
                .OnDelete(DeleteBehavior.Cascade);

            //Create "AuthenticatorPolicies" 
            modelBuilder.Entity<AuthenticatorPolicyModel>()
                .ToTable("AuthenticatorPolicies")
                .HasDiscriminator<int>("AuthenticatorPolicyType")
                .HasValue<AuthenticatorPinPolicyModel>((int)AuthenticatorPolicyTypes.PinPolicy);

            //Create "UserAccounts" 
            modelBuilder.Entity<UserAccountModel>()
                .ToTable("UserAccounts");

            //Create "Tenants" 
            modelBuilder.Entity<TenantModel>()
                .ToTable("Tenants");

            // Keeps the security record in a table named DbSecurity instead of a name taken from
            // the DbSet.
            modelBuilder.Entity<DbSecurityModel>()
                .ToTable("DbSecurity");

            modelBuilder.Entity<OtpSecurityModel>()
                .ToTable("OtpSecurity");

            // Nickname is excluded from the model, so it has no column and is never saved or
            // loaded.
            modelBuilder.Entity<TokenMetadataModel>()
                .ToTable("TokenMetadataSet")
                .Ignore("Nickname");
        }
    }
}
