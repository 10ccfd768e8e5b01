/*
 * Tests the user, OAuth client, sign-in code and token repositories against the database. Users
 * are created through their repository. Clients are inserted with raw SQL through
 * TestHost.SqlAsync so the require_pkce column can be set directly, including to NULL. Codes and
 * tokens point at a user and a client made first in the same test. Unique values keep each test's
 * rows apart from any others.
 */
using Norrorix.Application.Interfaces.Identities;
using Norrorix.Core.Entities.Identities;
using Norrorix.Core.Interfaces.Identities;
using Npgsql;

namespace Norrorix.DataAccess.Tests;

public class IdentityTests
{
    /// <summary>
    /// One hour ahead, cut to whole seconds and marked UTC, so a value written and read back
    /// compares exactly; for example 10:15:42.7 becomes 10:15:42.
    /// </summary>
    private static readonly DateTime InAnHour = new(DateTime.UtcNow.AddHours(1).Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond, DateTimeKind.Utc);

    private static async Task<User> NewUserAsync(IServiceScope scope)
    {
        var user = new User { Id = Guid.NewGuid(), Username = TestHost.Unique("user"), PasswordHash = "hash$1", DisplayName = "Ann" };
        await scope.Get<IUserRepository>().CreateAsync(user);
        return user;
    }

    /// <summary>
    /// requirePkce is an object so a test can pass DBNull.Value and store NULL as well as true or
    /// false.
    /// </summary>
    private static async Task<Guid> NewClientAsync(string clientId, object requirePkce)
    {
        var id = Guid.NewGuid();
        await TestHost.SqlAsync("INSERT INTO auth.oauth_clients (id, client_id, redirect_uri, name, require_pkce) VALUES ($1, $2, $3, $4, $5)",
            id, clientId, "https://app.test/cb", "App", requirePkce);
        return id;
    }

    [Fact]
    public async Task UserIsCreatedThenFoundByUsernameAndById()
    {
        using var scope = TestHost.Scope();
        var users = scope.Get<IUserRepository>();
        var user = await NewUserAsync(scope);

        var byName = await users.GetByUsernameAsync(user.Username);
        var byId = await users.GetByIdAsync(user.Id);

        // Both lookups must return the same stored fields, password hash included.
        foreach (var found in new[] { byName!, byId! })
        {
            Assert.Equal((user.Id, user.Username, "hash$1", "Ann"), (found.Id, found.Username, found.PasswordHash, found.DisplayName));
        }
        Assert.Null(await users.GetByUsernameAsync(TestHost.Unique("nobody")));
        Assert.Null(await users.GetByIdAsync(Guid.NewGuid()));
    }

    [Fact]
    public async Task TakenUsernameThrowsIsRolledBackAndTheScopeStillWorks()
    {
        using var scope = TestHost.Scope();
        var users = scope.Get<IUserRepository>();
        var first = await NewUserAsync(scope);
        var second = new User { Id = Guid.NewGuid(), Username = first.Username, PasswordHash = "other" };

        // A taken username raises the database's unique-violation error from CreateAsync.
        var error = await Assert.ThrowsAsync<PostgresException>(() => users.CreateAsync(second));
        Assert.Equal(PostgresErrorCodes.UniqueViolation, error.SqlState);

        // The failed user is not stored, and the same scope can still create and read a third user
        // afterwards.
        Assert.Null(await users.GetByIdAsync(second.Id));
        var third = await NewUserAsync(scope);
        Assert.NotNull(await users.GetByIdAsync(third.Id));
    }

    [Fact]
    public async Task OAuthClientIsFoundByClientIdAndRowIdWithNullPkceReadAsTrue()
    {
        using var scope = TestHost.Scope();
        var clients = scope.Get<IOAuthClientRepository>();
        var strictId = TestHost.Unique("client");
        var strict = await NewClientAsync(strictId, false);
        var unsetId = TestHost.Unique("client");
        // This client's require_pkce column is stored as NULL.
        var unset = await NewClientAsync(unsetId, DBNull.Value);

        var byClientId = await clients.GetByClientIdAsync(strictId);
        Assert.Equal((strict, strictId, "https://app.test/cb", "App", false),
            (byClientId!.Id, byClientId.ClientId, byClientId.RedirectUri, byClientId.Name, byClientId.RequirePkce));
        var byId = await clients.GetByIdAsync(unset);
        // NULL in require_pkce is read as true by both lookups, while a stored false stays false.
        Assert.Equal((unsetId, true), (byId!.ClientId, byId.RequirePkce));
        Assert.True((await clients.GetByClientIdAsync(unsetId))!.RequirePkce);
        Assert.False((await clients.GetByIdAsync(strict))!.RequirePkce);

        Assert.Null(await clients.GetByClientIdAsync(TestHost.Unique("none")));
        Assert.Null(await clients.GetByIdAsync(Guid.NewGuid()));
    }

    [Fact]
    public async Task SignInCodeIsStoredReadInFullAndUsableOnce()
    {
        using var scope = TestHost.Scope();
        var codes = scope.Get<IAuthCodeRepository>();
        var user = await NewUserAsync(scope);
        var client = await NewClientAsync(TestHost.Unique("client"), true);
        var code = new AuthCode
        {
            Code = TestHost.Unique("code"), UserId = user.Id, ClientId = client, CodeChallenge = "challenge",
            CodeChallengeMethod = "S256", RedirectUri = "https://app.test/cb", ExpiresAt = InAnHour
        };

        // The code references real user and client rows, so both are created before it.
        await codes.CreateAsync(code);
        var read = await codes.GetByCodeAsync(code.Code);

        // Every field is read back, and the expiry must equal the whole-second value exactly.
        Assert.Equal((code.Code, user.Id, client, "challenge", "S256", "https://app.test/cb", InAnHour),
            (read!.Code, read.UserId, read.ClientId, read.CodeChallenge, read.CodeChallengeMethod, read.RedirectUri, read.ExpiresAt));
        // Deleting makes the code unreadable, so a code can be used once.
        await codes.DeleteAsync(code.Code);
        Assert.Null(await codes.GetByCodeAsync(code.Code));
        Assert.Null(await codes.GetByCodeAsync(TestHost.Unique("none")));
    }

    [Fact]
    public async Task RefreshTokenValidatesOnlyForItsClientUntilExpiryOrDelete()
    {
        using var scope = TestHost.Scope();
        var tokens = scope.Get<ITokenRepository>();
        var user = await NewUserAsync(scope);
        var client = await NewClientAsync(TestHost.Unique("client"), true);
        var otherClient = await NewClientAsync(TestHost.Unique("client"), true);
        string access = TestHost.Unique("access"), refresh = TestHost.Unique("refresh"), expired = TestHost.Unique("expired");

        await tokens.StoreAccessTokenAsync(access, user.Id, client, InAnHour);
        await tokens.StoreRefreshTokenAsync(refresh, user.Id, client, InAnHour);
        // This refresh token expired a minute ago, so validation must reject it.
        await tokens.StoreRefreshTokenAsync(expired, user.Id, client, DateTime.UtcNow.AddMinutes(-1));

        // The access token has no read method here, so its row is checked with raw SQL by token
        // and user.
        Assert.Equal(InAnHour, await TestHost.SqlAsync("SELECT expires_at FROM auth.access_tokens WHERE token = $1 AND user_id = $2", access, user.Id));
        Assert.True(await tokens.ValidateRefreshTokenAsync(refresh, client));
        // A live refresh token is rejected for a client other than the one it was stored for.
        Assert.False(await tokens.ValidateRefreshTokenAsync(refresh, otherClient));
        Assert.False(await tokens.ValidateRefreshTokenAsync(expired, client));
        // An access token string is not accepted as a refresh token.
        Assert.False(await tokens.ValidateRefreshTokenAsync(access, client));

        await tokens.DeleteRefreshTokenAsync(refresh);
        Assert.False(await tokens.ValidateRefreshTokenAsync(refresh, client));
    }
}
