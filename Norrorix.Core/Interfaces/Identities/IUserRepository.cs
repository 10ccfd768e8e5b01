using Norrorix.Core.Entities.Identities;

namespace Norrorix.Core.Interfaces.Identities;

/// <summary>
/// Creates user accounts and finds them by username or id.
/// </summary>
public interface IUserRepository
{
    Task CreateAsync(User user);
    Task<User?> GetByUsernameAsync(string username);
    Task<User?> GetByIdAsync(Guid id);
}
