using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using EVREREN.SecurID.DataAccess.Data;

namespace EVREREN.SecurID.DataAccess.Migrations
{
    /// <summary>
    /// Creates the schema that SecurIDDbContextModelSnapshot describes; SecurIDDb.Initialize applies it
    /// through Database.Migrate().
    /// </summary>
    [DbContext(typeof(SecurIDDbContext))]
    [Migration("20261214154543_InitialCreate")]
    internal class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "Authenticators",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    UniqueId = table.Column<string>(type: "TEXT", nullable: true),
                    FriendlyName = table.Column<string>(type: "TEXT", nullable: true),
                    AuthenticatorType = table.Column<int>(type: "INTEGER", nullable: false),
                    PushToken = table.Column<string>(type: "TEXT", nullable: true),
                    DeviceUpdatePending = table.Column<bool>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Authenticators", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "ClientInfoSet",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    DeviceName = table.Column<string>(type: "TEXT", nullable: true),
                    DeviceOsType = table.Column<string>(type: "TEXT", nullable: true),
                    DeviceLocale = table.Column<string>(type: "TEXT", nullable: true),
                    SerializedAppVersion = table.Column<string>(type: "TEXT", nullable: true),
                    SerializedSdkVersion = table.Column<string>(type: "TEXT", nullable: true),
                    SerializedDataMigratedFromVersion = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ClientInfoSet", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "DbSecurity",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Ekd = table.Column<byte[]>(type: "BLOB", nullable: true),
                    Eks = table.Column<byte[]>(type: "BLOB", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DbSecurity", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "OtpSecurity",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Hkspip = table.Column<byte[]>(type: "BLOB", nullable: true),
                    Hdpip = table.Column<byte[]>(type: "BLOB", nullable: true),
                    Hpip = table.Column<byte[]>(type: "BLOB", nullable: true),
                    Hkspap = table.Column<byte[]>(type: "BLOB", nullable: true),
                    Hdpap = table.Column<byte[]>(type: "BLOB", nullable: true),
                    Hpap = table.Column<byte[]>(type: "BLOB", nullable: true),
                    Checksum = table.Column<byte[]>(type: "BLOB", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OtpSecurity", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "AuthenticatorPolicies",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    MfaAuthenticatorModelId = table.Column<int>(type: "INTEGER", nullable: false),
                    AuthenticatorPolicyType = table.Column<int>(type: "INTEGER", nullable: false),
                    PinRequired = table.Column<bool>(type: "INTEGER", nullable: true),
                    PinMinLength = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AuthenticatorPolicies", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AuthenticatorPolicies_Authenticators_MfaAuthenticatorModelId",
                        column: x => x.MfaAuthenticatorModelId,
                        principalTable: "Authenticators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "AuthMethods",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    AuthenticatorModelId = table.Column<int>(type: "INTEGER", nullable: false),
                    AuthMethodType = table.Column<int>(type: "INTEGER", nullable: false),
                    Seed = table.Column<byte[]>(type: "BLOB", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AuthMethods", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AuthMethods_Authenticators_AuthenticatorModelId",
                        column: x => x.AuthenticatorModelId,
                        principalTable: "Authenticators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "Tenants",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CompanyId = table.Column<string>(type: "TEXT", nullable: true),
                    CommandServerUrl = table.Column<string>(type: "TEXT", nullable: true),
                    ServerCertificate = table.Column<byte[]>(type: "BLOB", nullable: true),
                    ServerPublicKey = table.Column<byte[]>(type: "BLOB", nullable: true),
                    MasClientCertificate = table.Column<byte[]>(type: "BLOB", nullable: true),
                    ProtectedMasClientPrivateKey = table.Column<byte[]>(type: "BLOB", nullable: true),
                    MasClientId = table.Column<string>(type: "TEXT", nullable: true),
                    ServerTimeOffset = table.Column<TimeSpan>(type: "TEXT", nullable: false),
                    MfaAuthenticatorModelId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Tenants", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Tenants_Authenticators_MfaAuthenticatorModelId",
                        column: x => x.MfaAuthenticatorModelId,
                        principalTable: "Authenticators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "UserAccounts",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Email = table.Column<string>(type: "TEXT", nullable: true),
                    UserUuid = table.Column<string>(type: "TEXT", nullable: true),
                    TenantAlias = table.Column<string>(type: "TEXT", nullable: true),
                    MfaAuthenticatorModelId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserAccounts", x => x.Id);
                    table.ForeignKey(
                        name: "FK_UserAccounts_Authenticators_MfaAuthenticatorModelId",
                        column: x => x.MfaAuthenticatorModelId,
                        principalTable: "Authenticators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "TokenMetadataSet",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    TokenSerial = table.Column<string>(type: "TEXT", nullable: true),
                    UserId = table.Column<string>(type: "TEXT", nullable: true),
                    FirstName = table.Column<string>(type: "TEXT", nullable: true),
                    LastName = table.Column<string>(type: "TEXT", nullable: true),
                    ExtendedAttributes = table.Column<string>(type: "TEXT", nullable: true),
                    PRNDuration = table.Column<int>(type: "INTEGER", nullable: false),
                    PRNLength = table.Column<int>(type: "INTEGER", nullable: false),
                    PRNType = table.Column<int>(type: "INTEGER", nullable: false),
                    ExpirationDate = table.Column<ulong>(type: "INTEGER", nullable: false),
                    Checksum = table.Column<byte[]>(type: "BLOB", nullable: true),
                    OtpAuthMethodModelId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TokenMetadataSet", x => x.Id);
                    table.ForeignKey(
                        name: "FK_TokenMetadataSet_AuthMethods_OtpAuthMethodModelId",
                        column: x => x.OtpAuthMethodModelId,
                        principalTable: "AuthMethods",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateIndex(
                name: "IX_AuthenticatorPolicies_MfaAuthenticatorModelId",
                table: "AuthenticatorPolicies",
                column: "MfaAuthenticatorModelId");

            migrationBuilder.CreateIndex(
                name: "IX_AuthMethods_AuthenticatorModelId",
                table: "AuthMethods",
                column: "AuthenticatorModelId");

            migrationBuilder.CreateIndex(
                name: "IX_Tenants_MfaAuthenticatorModelId",
                table: "Tenants",
                column: "MfaAuthenticatorModelId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_TokenMetadataSet_OtpAuthMethodModelId",
                table: "TokenMetadataSet",
                column: "OtpAuthMethodModelId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_UserAccounts_MfaAuthenticatorModelId",
                table: "UserAccounts",
                column: "MfaAuthenticatorModelId",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "AuthenticatorPolicies");

            migrationBuilder.DropTable(
                name: "ClientInfoSet");

            migrationBuilder.DropTable(
                name: "DbSecurity");

            migrationBuilder.DropTable(
                name: "OtpSecurity");

            migrationBuilder.DropTable(
                name: "Tenants");

            migrationBuilder.DropTable(
                name: "TokenMetadataSet");

            migrationBuilder.DropTable(
                name: "UserAccounts");

            migrationBuilder.DropTable(
                name: "AuthMethods");

            migrationBuilder.DropTable(
                name: "Authenticators");
        }
    }
}
