/*
 * Stores access and refresh tokens for a user and client, checks that a refresh token exists for a
 * client and has not expired, and deletes refresh tokens. Every write opens the shared connection,
 * begins a transaction, runs one statement and commits. On failure it rolls back when a
 * transaction is set and rethrows. The transaction is required because ExecuteNonQueryAsync throws
 * when none is set, while the check uses ExecuteScalarAsync, which has no such rule.
 */
using Microsoft.Extensions.Logging;
using Norrorix.Application.Interfaces.Identities;
using Norrorix.Core.Interfaces.Identities;
using Norrorix.DataAccess.DBConnections;

namespace Norrorix.DataAccess.Repository.Identities;
public class TokenRepository : ITokenRepository
{
    private readonly PostgreSQL db;
    private readonly ILogger<IUserRepository> _logger;

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="TokenRepository"/> class,
    /// configuring the database connection and logger for authentication moify.
    /// </summary>
    /// <param name="logger">
    /// An instance of <see cref="ILogger{IUserRepository}"/> used for capturing diagnostic and tracking information.
    /// </param>
    /// <param name="dbConnection">
    /// An instance of <see cref="PostgreSQL"/> used to facilitate database operations specific to PostgreSQL syntax and functionalities.
    /// </param>
    public TokenRepository(ILogger<IUserRepository> logger, PostgreSQL dbConnection)
    {
        _logger = logger;
        db = dbConnection;
    }
    #endregion

    /// <summary>
    /// expiresAt is written as given. ValidateRefreshTokenAsync later compares it with the database
    /// clock through now().
    /// </summary>
    public async Task StoreAccessTokenAsync(string token, Guid userId, Guid clientId, DateTime expiresAt)
    {
        try
        {
            await db.OpenAsync().ConfigureAwait(false);
            await db.BeginTransactionAsync().ConfigureAwait(false);

            db.CommandText = @"INSERT INTO auth.access_tokens(token,user_id,client_id,expires_at) VALUES(@t,@u,@c,@e)";
            db.AddParameter("@t", token);
            db.AddParameter("@u", userId);
            db.AddParameter("@c", clientId);
            db.AddParameter("@e", expiresAt);

            await db.ExecuteNonQueryAsync().ConfigureAwait(false);
            await db.CommitTransactionAsync().ConfigureAwait(false);
        }
        catch
        {
            // If OpenAsync or BeginTransactionAsync failed, DBTransaction may be null, and then
            // there is nothing to roll back.
            if (db.DBTransaction != null)
                await db.RollbackAsync().ConfigureAwait(false);

            throw;
        }
    }

    public async Task StoreRefreshTokenAsync(string token, Guid userId, Guid clientId, DateTime expiresAt)
    {
        try
        {
            await db.OpenAsync().ConfigureAwait(false);
            await db.BeginTransactionAsync().ConfigureAwait(false);

            db.CommandText = @"INSERT INTO auth.refresh_tokens(token,user_id,client_id,expires_at) VALUES(@t,@u,@c,@e)";
            db.AddParameter("@t", token);
            db.AddParameter("@u", userId);
            db.AddParameter("@c", clientId);
            db.AddParameter("@e", expiresAt);

            await db.ExecuteNonQueryAsync().ConfigureAwait(false);
            await db.CommitTransactionAsync().ConfigureAwait(false);
        }
        catch
        {
            if (db.DBTransaction != null)
                await db.RollbackAsync().ConfigureAwait(false);

            throw;
        }
    }

    /// <summary>
    /// Returns true only when a row matches both the token and the client and its expires_at is
    /// still after now(). The same token stored for another client gives false.
    /// </summary>
    public async Task<bool> ValidateRefreshTokenAsync(string token, Guid clientId)
    {
        try
        {
            await db.OpenAsync().ConfigureAwait(false);

            db.CommandText = @"SELECT count(1) FROM auth.refresh_tokens WHERE token = @t AND client_id = @c AND expires_at > now()";
            db.AddParameter("@t", token);
            db.AddParameter("@c", clientId);

            // count returns a bigint, which Convert.ToInt64 accepts. One matching row gives 1 > 0,
            // so the result is true; no match gives 0, so false.
            return Convert.ToInt64(await db.ExecuteScalarAsync().ConfigureAwait(false)) > 0;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Deleting a token that is not stored affects zero rows and is not treated as an error.
    /// </summary>
    public async Task DeleteRefreshTokenAsync(string token)
    {
        try
        {
            await db.OpenAsync().ConfigureAwait(false);
            await db.BeginTransactionAsync().ConfigureAwait(false);

            db.CommandText = @"DELETE FROM auth.refresh_tokens WHERE token = @t";
            db.AddParameter("@t", token);

            await db.ExecuteNonQueryAsync().ConfigureAwait(false);
            await db.CommitTransactionAsync().ConfigureAwait(false);
        }
        catch
        {
            if (db.DBTransaction != null)
                await db.RollbackAsync().ConfigureAwait(false);

            throw;
        }
    }
}
