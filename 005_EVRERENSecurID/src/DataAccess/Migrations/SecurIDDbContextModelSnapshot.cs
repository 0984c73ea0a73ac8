/*
 * Describes to Entity Framework Core the SQLite schema behind SecurIDDbContext: nine tables, their
 * column types, keys, indexes, inheritance discriminators and foreign keys. The migrations tooling
 * compares the current model against this one to decide what the next migration must change, so it
 * has to match the schema the latest migration leaves behind. BuildModel declares every entity's
 * columns first, then the subtypes that share a base table, then the relationships, and last the
 * principal-side navigations. Those relationships link authenticators to their auth methods,
 * policies, tenant, user account and OTP token metadata.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using EVREREN.SecurID.DataAccess.Data;

#pragma warning disable 219, 612, 618
namespace EVREREN.SecurID.DataAccess.Migrations
{
    /// <summary>
    /// The attribute ties this snapshot to SecurIDDbContext, so migration commands run for that
    /// context pick it up.
    /// </summary>
    [DbContext(typeof(SecurIDDbContext))]
    class SecurIDDbContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Entities are named by string rather than by CLR type, so the snapshot keeps describing
        /// the stored schema even if the model classes are later renamed or reshaped.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "5.0.7");

            // AuthMethods holds every kind of auth method in one table; the AuthMethodType value
            // on each row selects the subtype: 1 for challenge, 2 for QR code, 3 for OTP.
            modelBuilder.Entity("EVREREN.SecurID.DataAccess.Models.AuthMethodModel", b =>
                {
                    // Integer key filled in by SQLite on insert; an entity still holding 0 is
                    // treated as new and receives its real Id once saved.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("AuthMethodType")
                        .HasColumnType("INTEGER");

                    b.Property<int>("AuthenticatorModelId")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    // Non-unique index, since one authenticator can own many auth methods; it
                    // serves lookups by authenticator and the cascade delete from Authenticators.
                    b.HasIndex("AuthenticatorModelId");

                    b.ToTable("AuthMethods");

                    b.HasDiscriminator<int>("AuthMethodType");
                });

            // Software-token rows (AuthenticatorType 1) and MFA rows (2) share this table, so the
            // MFA-only columns DeviceUpdatePending and PushToken are simply empty on
            // software-token rows.
            modelBuilder.Entity("EVREREN.SecurID.DataAccess.Models.AuthenticatorModel", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("AuthenticatorType")
                        .HasColumnType("INTEGER");

                    b.Property<string>("FriendlyName")
                        .HasColumnType("TEXT");

                    b.Property<string>("UniqueId")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("Authenticators");

                    b.HasDiscriminator<int>("AuthenticatorType");
                });

            // Policies also use one table with a discriminator; value 1 marks a PIN policy, whose
            // PinMinLength and PinRequired columns live here too.
            modelBuilder.Entity("EVREREN.SecurID.DataAccess.Models.AuthenticatorPolicyModel", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("AuthenticatorPolicyType")
                        .HasColumnType("INTEGER");

                    b.Property<int>("MfaAuthenticatorModelId")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    // Non-unique, so one MFA authenticator may have several policy rows.
                    b.HasIndex("MfaAuthenticatorModelId");

                    b.ToTable("AuthenticatorPolicies");

                    b.HasDiscriminator<int>("AuthenticatorPolicyType");
                });

            // ClientInfoSet has no foreign keys to or from any other table; it stands alone and
            // holds only text columns.
            modelBuilder.Entity("EVREREN.SecurID.DataAccess.Models.ClientInfoModel", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("DeviceLocale")
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceName")
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceOsType")
                        .HasColumnType("TEXT");

                    b.Property<string>("SerializedAppVersion")
                        .HasColumnType("TEXT");

                    b.Property<string>("SerializedDataMigratedFromVersion")
                        .HasColumnType("TEXT");

                    b.Property<string>("SerializedSdkVersion")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("ClientInfoSet");
                });

            // DbSecurity and OtpSecurity are likewise standalone; every column besides the key is
            // a byte array stored as a BLOB, and none is marked required, so each may be null.
            modelBuilder.Entity("EVREREN.SecurID.DataAccess.Models.DbSecurityModel", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<byte[]>("Ekd")
                        .HasColumnType("BLOB");

                    b.Property<byte[]>("Eks")
                        .HasColumnType("BLOB");

                    b.HasKey("Id");

                    b.ToTable("DbSecurity");
                });

            modelBuilder.Entity("EVREREN.SecurID.DataAccess.Models.OtpSecurityModel", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<byte[]>("Checksum")
                        .HasColumnType("BLOB");

                    b.Property<byte[]>("Hdpap")
                        .HasColumnType("BLOB");

                    b.Property<byte[]>("Hdpip")
                        .HasColumnType("BLOB");

                    b.Property<byte[]>("Hkspap")
                        .HasColumnType("BLOB");

                    b.Property<byte[]>("Hkspip")
                        .HasColumnType("BLOB");

                    b.Property<byte[]>("Hpap")
                        .HasColumnType("BLOB");

                    b.Property<byte[]>("Hpip")
                        .HasColumnType("BLOB");

                    b.HasKey("Id");

                    b.ToTable("OtpSecurity");
                });

            // Tenants belong to exactly one MFA authenticator through MfaAuthenticatorModelId;
            // certificates and key material are kept as BLOBs.
            modelBuilder.Entity("EVREREN.SecurID.DataAccess.Models.TenantModel", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("CommandServerUrl")
                        .HasColumnType("TEXT");

                    b.Property<string>("CompanyId")
                        .HasColumnType("TEXT");

                    b.Property<byte[]>("MasClientCertificate")
                        .HasColumnType("BLOB");

                    b.Property<string>("MasClientId")
                        .HasColumnType("TEXT");

                    b.Property<int>("MfaAuthenticatorModelId")
                        .HasColumnType("INTEGER");

                    b.Property<byte[]>("ProtectedMasClientPrivateKey")
                        .HasColumnType("BLOB");

                    b.Property<byte[]>("ServerCertificate")
                        .HasColumnType("BLOB");

                    b.Property<byte[]>("ServerPublicKey")
                        .HasColumnType("BLOB");

                    // SQLite has no time-span type, so the provider converts ServerTimeOffset to a
                    // text value on write and back to a TimeSpan on read.
                    b.Property<TimeSpan>("ServerTimeOffset")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    // The unique index makes the tenant link one-to-one: inserting a second tenant
                    // row for an authenticator Id that already has one fails.
                    b.HasIndex("MfaAuthenticatorModelId")
                        .IsUnique();

                    b.ToTable("Tenants");
                });

            // TokenMetadataSet holds one row per OTP auth method, holding the token's serial, user
            // names, expiry and PRN settings.
            modelBuilder.Entity("EVREREN.SecurID.DataAccess.Models.TokenMetadataModel", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<byte[]>("Checksum")
                        .HasColumnType("BLOB");

                    b.Property<ulong>("ExpirationDate")
                        .HasColumnType("INTEGER");

                    b.Property<string>("ExtendedAttributes")
                        .HasColumnType("TEXT");

                    b.Property<string>("FirstName")
                        .HasColumnType("TEXT");

                    b.Property<string>("LastName")
                        .HasColumnType("TEXT");

                    b.Property<int>("OtpAuthMethodModelId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("PRNDuration")
                        .HasColumnType("INTEGER");

                    b.Property<int>("PRNLength")
                        .HasColumnType("INTEGER");

                    b.Property<int>("PRNType")
                        .HasColumnType("INTEGER");

                    b.Property<string>("TokenSerial")
                        .HasColumnType("TEXT");

                    b.Property<string>("UserId")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    // Unique, so each OTP auth method has at most one metadata row.
                    b.HasIndex("OtpAuthMethodModelId")
                        .IsUnique();

                    b.ToTable("TokenMetadataSet");
                });

            // UserAccounts, like Tenants, hang off a single MFA authenticator.
            modelBuilder.Entity("EVREREN.SecurID.DataAccess.Models.UserAccountModel", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Email")
                        .HasColumnType("TEXT");

                    b.Property<int>("MfaAuthenticatorModelId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("TenantAlias")
                        .HasColumnType("TEXT");

                    b.Property<string>("UserUuid")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    // Unique index, so an MFA authenticator has at most one user account.
                    b.HasIndex("MfaAuthenticatorModelId")
                        .IsUnique();

                    b.ToTable("UserAccounts");
                });

            // Challenge methods add no columns; they differ from other AuthMethods rows only by
            // discriminator 1.
            modelBuilder.Entity("EVREREN.SecurID.DataAccess.Models.ChallengeAuthMethodModel", b =>
                {
                    b.HasBaseType("EVREREN.SecurID.DataAccess.Models.AuthMethodModel");

                    b.HasDiscriminator().HasValue(1);
                });

            // OTP methods add Seed, stored in the AuthMethods table and left empty on rows of the
            // other two subtypes; discriminator 3.
            modelBuilder.Entity("EVREREN.SecurID.DataAccess.Models.OtpAuthMethodModel", b =>
                {
                    b.HasBaseType("EVREREN.SecurID.DataAccess.Models.AuthMethodModel");

                    b.Property<byte[]>("Seed")
                        .HasColumnType("BLOB");

                    b.HasDiscriminator().HasValue(3);
                });

            // QR code methods add no columns; discriminator 2.
            modelBuilder.Entity("EVREREN.SecurID.DataAccess.Models.QRCodeAuthMethodModel", b =>
                {
                    b.HasBaseType("EVREREN.SecurID.DataAccess.Models.AuthMethodModel");

                    b.HasDiscriminator().HasValue(2);
                });

            // MFA authenticators add DeviceUpdatePending, held as INTEGER 0 or 1, and PushToken;
            // discriminator 2.
            modelBuilder.Entity("EVREREN.SecurID.DataAccess.Models.MfaAuthenticatorModel", b =>
                {
                    b.HasBaseType("EVREREN.SecurID.DataAccess.Models.AuthenticatorModel");

                    b.Property<bool>("DeviceUpdatePending")
                        .HasColumnType("INTEGER");

                    b.Property<string>("PushToken")
                        .HasColumnType("TEXT");

                    b.HasDiscriminator().HasValue(2);
                });

            // Software-token authenticators add no columns of their own; discriminator 1.
            modelBuilder.Entity("EVREREN.SecurID.DataAccess.Models.SoftwareTokenAuthenticatorModel", b =>
                {
                    b.HasBaseType("EVREREN.SecurID.DataAccess.Models.AuthenticatorModel");

                    b.HasDiscriminator().HasValue(1);
                });

            // The PIN policy is the only policy subtype declared, with discriminator 1.
            modelBuilder.Entity("EVREREN.SecurID.DataAccess.Models.AuthenticatorPinPolicyModel", b =>
                {
                    b.HasBaseType("EVREREN.SecurID.DataAccess.Models.AuthenticatorPolicyModel");

                    b.Property<int>("PinMinLength")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("PinRequired")
                        .HasColumnType("INTEGER");

                    b.HasDiscriminator().HasValue(1);
                });

            // Each auth method must point at an authenticator; deleting an authenticator deletes
            // all of its auth methods with it.
            modelBuilder.Entity("EVREREN.SecurID.DataAccess.Models.AuthMethodModel", b =>
                {
                    b.HasOne("EVREREN.SecurID.DataAccess.Models.AuthenticatorModel", "AuthenticatorModel")
                        .WithMany("AuthMethods")
                        .HasForeignKey("AuthenticatorModelId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("AuthenticatorModel");
                });

            modelBuilder.Entity("EVREREN.SecurID.DataAccess.Models.AuthenticatorPolicyModel", b =>
                {
                    // The principal here is the MFA subtype, but because subtypes share the
                    // Authenticators table, the database foreign key refers to Authenticators.Id.
                    b.HasOne("EVREREN.SecurID.DataAccess.Models.MfaAuthenticatorModel", "MfaAuthenticatorModel")
                        .WithMany("AuthenticatorPolicies")
                        .HasForeignKey("MfaAuthenticatorModelId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("MfaAuthenticatorModel");
                });

            modelBuilder.Entity("EVREREN.SecurID.DataAccess.Models.TenantModel", b =>
                {
                    // Naming TenantModel in HasForeignKey places the key on the tenant side of
                    // this one-to-one link; deleting the MFA authenticator also deletes its
                    // tenant.
                    b.HasOne("EVREREN.SecurID.DataAccess.Models.MfaAuthenticatorModel", "MfaAuthenticatorModel")
                        .WithOne("Tenant")
                        .HasForeignKey("EVREREN.SecurID.DataAccess.Models.TenantModel", "MfaAuthenticatorModelId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("MfaAuthenticatorModel");
                });

            modelBuilder.Entity("EVREREN.SecurID.DataAccess.Models.TokenMetadataModel", b =>
                {
                    // Metadata is deleted with its OTP method, which is itself deleted with its
                    // authenticator, so the cascade reaches two levels down.
                    b.HasOne("EVREREN.SecurID.DataAccess.Models.OtpAuthMethodModel", "OtpAuthMethodModel")
                        .WithOne("Metadata")
                        .HasForeignKey("EVREREN.SecurID.DataAccess.Models.TokenMetadataModel", "OtpAuthMethodModelId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("OtpAuthMethodModel");
                });

            modelBuilder.Entity("EVREREN.SecurID.DataAccess.Models.UserAccountModel", b =>
                {
                    // Same one-to-one arrangement as Tenants: the key sits on the account, and the
                    // account goes away with its MFA authenticator.
                    b.HasOne("EVREREN.SecurID.DataAccess.Models.MfaAuthenticatorModel", "MfaAuthenticatorModel")
                        .WithOne("UserAccount")
                        .HasForeignKey("EVREREN.SecurID.DataAccess.Models.UserAccountModel", "MfaAuthenticatorModelId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("MfaAuthenticatorModel");
                });

            // The remaining blocks declare the principal-side navigations that pair with the
            // HasOne calls above: a collection of auth methods on every authenticator.
            modelBuilder.Entity("EVREREN.SecurID.DataAccess.Models.AuthenticatorModel", b =>
                {
                    b.Navigation("AuthMethods");
                });

            modelBuilder.Entity("EVREREN.SecurID.DataAccess.Models.OtpAuthMethodModel", b =>
                {
                    // Single reference, matching the unique index on TokenMetadataSet.
                    b.Navigation("Metadata");
                });

            // Example: deleting the MFA authenticator with Id 5 removes the AuthMethods rows with
            // AuthenticatorModelId 5 and their metadata rows, plus the policy, tenant and user
            // account rows whose MfaAuthenticatorModelId is 5.
            modelBuilder.Entity("EVREREN.SecurID.DataAccess.Models.MfaAuthenticatorModel", b =>
                {
                    b.Navigation("AuthenticatorPolicies");

                    b.Navigation("Tenant");

                    b.Navigation("UserAccount");
                });
#pragma warning restore 612, 618
        }
    }
}
