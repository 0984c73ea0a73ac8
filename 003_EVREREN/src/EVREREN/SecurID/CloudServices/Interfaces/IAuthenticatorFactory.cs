/*
 * Builds an Authenticator asynchronously from a request, taking an integer progress sink and a
 * cancellation token, and turns AuthMethodSpecification entries into a list of AuthMethodModel.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using EVREREN.SecurID.DataAccess.Models;

namespace EVREREN.SecurID.CloudServices.Interfaces;

internal interface IAuthenticatorFactory
{
    Task<Authenticator> CreateAuthenticator(AuthenticatorRequest request, IProgress<int> progress, CancellationToken cancellationToken);
    List<AuthMethodModel> BuildAuthMethodsList(AuthMethodSpecification[] specifications);
}
