using Norrorix.Core.Entities.Identities;

namespace Norrorix.Application.Interfaces.Identities;

/// <summary>
/// Finds registered client applications by their public client id or their row id.
/// </summary>
public interface IOAuthClientRepository
{
    Task<OAuthClient?> GetByClientIdAsync(string clientId);
    Task<OAuthClient?> GetByIdAsync(Guid id);
}
