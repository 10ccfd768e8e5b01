namespace Norrorix.Core.Entities.Identities;

/// <summary>
/// A one-time sign-in code issued to a user for a client, with its PKCE challenge and expiry.
/// </summary>
public class AuthCode
{
    public string Code { get; set; } = string.Empty;
    public Guid UserId { get; set; }
    public Guid ClientId { get; set; }
    public string CodeChallenge { get; set; } = string.Empty;
    public string CodeChallengeMethod { get; set; } = string.Empty;
    public string RedirectUri { get; set; } = string.Empty;
    public DateTime ExpiresAt { get; set; }
}
