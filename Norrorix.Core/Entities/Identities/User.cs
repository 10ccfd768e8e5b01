namespace Norrorix.Core.Entities.Identities;

/// <summary>
/// A user account with its stored password hash.
/// </summary>
public class User
{
    public Guid Id { get; set; }
    public string Username { get; set; } = string.Empty;
    public string PasswordHash { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
}
