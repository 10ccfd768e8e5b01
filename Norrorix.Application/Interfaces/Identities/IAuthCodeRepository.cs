using Norrorix.Core.Entities.Identities;

namespace Norrorix.Application.Interfaces.Identities;

/// <summary>
/// Stores, reads and deletes one-time sign-in codes.
/// </summary>
public interface IAuthCodeRepository
{
    Task CreateAsync(AuthCode code);
    Task<AuthCode?> GetByCodeAsync(string code);
    Task DeleteAsync(string code);
}
