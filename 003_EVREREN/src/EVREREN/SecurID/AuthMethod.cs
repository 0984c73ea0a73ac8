/*
 * Base type for the authentication method kinds. Each instance wraps the stored model it was built
 * from, and its identifier is read from that model.
 */
using EVREREN.SecurID.DataAccess.Models;

namespace EVREREN.SecurID
{
    public abstract class AuthMethod : LoggableObject
    {
        internal AuthMethodModel AuthMethodModel { get; }
        internal virtual int Id { get { return AuthMethodModel.Id; } }

        internal AuthMethod(AuthMethodModel authMethodModel, ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            using (Logging.LogContext logContext = new Logging.LogContext(Logger, typeof(AuthMethod), ".ctor"))
            {
                AuthMethodModel = authMethodModel;
            }
        }
    }
}
