namespace Norrorix.Application.Interfaces.Identities;

/// <summary>
/// Stores access and refresh tokens, validates refresh tokens and deletes them.
/// </summary>
public interface ITokenRepository
{
    Task StoreAccessTokenAsync(string token, Guid userId, Guid clientId, DateTime expiresAt);
    Task StoreRefreshTokenAsync(string token, Guid userId, Guid clientId, DateTime expiresAt);
    Task<bool> ValidateRefreshTokenAsync(string token, Guid clientId);
    Task DeleteRefreshTokenAsync(string token);
}
