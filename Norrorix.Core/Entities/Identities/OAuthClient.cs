namespace Norrorix.Core.Entities.Identities;

/// <summary>
/// A registered client application: Id is its row id, ClientId its public identifier.
/// </summary>
public class OAuthClient
{
    public Guid Id { get; set; }
    public string ClientId { get; set; } = string.Empty;
    public string RedirectUri { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public bool RequirePkce { get; set; }
}
