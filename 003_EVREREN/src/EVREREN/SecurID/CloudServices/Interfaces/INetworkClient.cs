/*
 * Declares the server calls the client makes: each is asynchronous, takes a cancellation token and
 * returns a typed response. Every call except GetCompanyTenantAsync targets a command server Uri;
 * that lookup takes only an alias name, and its reply carries a Url. Calls acting for a user or
 * device also take a MasContext. It is nullable for update, notification retrieval and both verify
 * calls, but non-nullable for enrollment, unenrollment, factor policy and the two DS100 calls.
 */
using System.Threading;
using System.Threading.Tasks;
using EVREREN.SecurID.CloudServices.Requests;
using EVREREN.SecurID.CloudServices.Responses;
using EVREREN.SecurID.Cryptography;
using System;

namespace EVREREN.SecurID.CloudServices.Interfaces;

internal interface INetworkClient
{
    Task<GetServerPublicKeyResponse> GetServerPublicKeyAsync(Uri commandServerUri, CancellationToken cancellationToken);

    Task<GetServerTimeResponse> GetServerTimeAsync(Uri commandServerUri, CancellationToken cancellationToken);

    Task<GetCompanyTenantResponse> GetCompanyTenantAsync(
        string aliasName,
        CancellationToken cancellationToken);

    Task<EnrollDeviceResponse> EnrollDeviceAsync(Uri commandServerUri, EnrollDeviceRequest request, MasContext masContext, CancellationToken cancellationToken);

    Task<UpdateDeviceResponse> UpdateDeviceAsync(Uri commandServerUri, UpdateDeviceRequest request, MasContext? masContext, CancellationToken cancellationToken);

    /// <summary>
    /// Returns the base Response, so only ErrorCode and ErrorMessage are available to judge the
    /// outcome; the same holds for both verify calls and the DS100 profile update.
    /// </summary>
    Task<Response> UnenrollDeviceAsync(Uri commandServerUri, UserIdRequest request, MasContext masContext, CancellationToken cancellationToken);

    Task<GetFactorPolicyResponse> GetFactorPolicyAsync(
        Uri commandServerUri,
        UserIdRequest request,
        MasContext masContext,
        CancellationToken cancellationToken);

    /// <summary>
    /// Only this call declares a nullable response, so callers must handle a null result as well as
    /// a null StoredNotifications array.
    /// </summary>
    Task<RetrieveStoredNotificationsResponse?> RetrieveStoredNotificationsAsync(
        Uri commandServerUri,
        UserIdRequest request,
        MasContext? masContext,
        CancellationToken cancellationToken);

    Task<Response> VerifyApproveAsync(Uri commandServerUri, VerifyRequest request, MasContext? masContext, CancellationToken cancellationToken);

    Task<Response> VerifyBiometricAsync(Uri commandServerUri, VerifyRequest request, MasContext? masContext, CancellationToken cancellationToken);

    Task<EnrollDS100OtpResponse> EnrollDS100OtpAsync(Uri commandServerUri, EnrollDS100OtpRequest request, MasContext masContext, CancellationToken cancellationToken);

    Task<Response> UpdateDS100DeviceProfileAsync(Uri commandServerUri, UpdateDS100DeviceProfileRequest request, MasContext masContext, CancellationToken cancellationToken);
}
