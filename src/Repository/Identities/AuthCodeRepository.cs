/*
 * Stores, looks up and removes one-time authorization codes in auth.auth_codes. Each code is kept
 * with its user, client, PKCE code challenge and method, redirect URI and expiry. Every method
 * drives the one injected PostgreSQL connection object in the same order: open it, set
 * CommandText, add the named parameters, then execute. The insert and the delete run inside a
 * transaction. It is committed after the statement, or rolled back when an exception occurs before
 * the error is rethrown. The lookup reads without a transaction.
 */
using Microsoft.Extensions.Logging;
using Npgsql;
using Norrorix.Application.Interfaces.Identities;
using Norrorix.Core.Entities.Identities;
using Norrorix.Core.Interfaces.Identities;
using Norrorix.DataAccess.DBConnections;
using Norrorix.Utilities.Extensions;

namespace Norrorix.DataAccess.Repository.Identities;

public class AuthCodeRepository : IAuthCodeRepository
{
    /// <summary>
    /// All methods share this object, and the command text, parameters, reader and transaction of
    /// each call live on it.
    /// </summary>
    private readonly PostgreSQL db;
    private readonly ILogger<IUserRepository> _logger;
    public AuthCodeRepository(ILogger<IUserRepository> logger, PostgreSQL dbConnection)
    {
        _logger = logger;
        db = dbConnection;
    }

    /// <summary>
    /// The seven placeholders in the INSERT match the seven AddParameter calls below one-to-one, so
    /// adding a column means changing both.
    /// </summary>
    public async Task CreateAsync(AuthCode code)
    {
        try
        {
            await db.OpenAsync().ConfigureAwait(false);
            await db.BeginTransactionAsync().ConfigureAwait(false);

            db.CommandText = "INSERT INTO auth.auth_codes(code, user_id, client_id, code_challenge, code_challenge_method, redirect_uri, expires_at) VALUES (@code,@user,@client,@challenge,@method,@redirect,@exp)";
            db.AddParameter("@code", code.Code);
            db.AddParameter("@user", code.UserId);
            db.AddParameter("@client", code.ClientId);
            db.AddParameter("@challenge", code.CodeChallenge);
            db.AddParameter("@method", code.CodeChallengeMethod);
            db.AddParameter("@redirect", code.RedirectUri);
            db.AddParameter("@exp", code.ExpiresAt);

            await db.ExecuteNonQueryAsync().ConfigureAwait(false);
            await db.CommitTransactionAsync().ConfigureAwait(false);

        }
        catch
        {
            // The guard is there because a failure in OpenAsync or BeginTransactionAsync can leave
            // no transaction to undo. The original exception is then rethrown unchanged.
            if (db.DBTransaction != null)
            {
                await db.RollbackAsync().ConfigureAwait(false);
            }
            throw;
        }
    }

    /// <summary>
    /// Returns the row matching the given code, or null when no row matches. The query does not
    /// check expiry, and ExpiresAt is returned as stored.
    /// </summary>
    public async Task<AuthCode?> GetByCodeAsync(string code)
    {
        AuthCode? authCode = null;
        try
        {
            await db.OpenAsync().ConfigureAwait(false);

            db.CommandText = "SELECT code, user_id, client_id, code_challenge, code_challenge_method, redirect_uri, expires_at FROM auth.auth_codes WHERE code = @code LIMIT 1";
            db.AddParameter("@code", code);

            await db.ExecuteReaderAsync().ConfigureAwait(false);

            using (var dr = db.DBReader as NpgsqlDataReader)
            {
                if (dr!.HasRows)
                {
                    // Because of LIMIT 1 this loop runs at most once, so authCode ends up as the
                    // single match or stays null.
                    while (await dr.ReadAsync().ConfigureAwait(false))
                    {
                        authCode = new AuthCode()
                        {
                            Code = dr.GetString("code"),
                            UserId = dr.GetGuid("user_id"),
                            ClientId = dr.GetGuid("client_id"),
                            CodeChallenge = dr.GetString("code_challenge"),
                            CodeChallengeMethod = dr.GetString("code_challenge_method"),
                            RedirectUri = dr.GetString("redirect_uri"),
                            ExpiresAt = dr.GetDateTime("expires_at")

                        };
                    }
                }
                // Closing the reader here lets the shared connection run its next command.
                if (!dr.IsClosed)
                {
                    await dr.CloseAsync().ConfigureAwait(false);
                }
            }
            return authCode;
        }
        catch
        {
            throw;
        }
    }


    /// <summary>
    /// Removes the code's row in its own transaction. Deleting a code that does not exist affects
    /// zero rows and raises no error.
    /// </summary>
    public async Task DeleteAsync(string code)
    {
        try
        {
            await db.OpenAsync().ConfigureAwait(false);
            await db.BeginTransactionAsync().ConfigureAwait(false);

            db.CommandText = "DELETE FROM auth.auth_codes WHERE code = @code";
            db.AddParameter("@code", code);

            await db.ExecuteNonQueryAsync().ConfigureAwait(false);
            await db.CommitTransactionAsync().ConfigureAwait(false);
        }
        catch
        {
            if (db.DBTransaction != null)
            {
                await db.RollbackAsync().ConfigureAwait(false);
            }
            throw;
        }
    }
}
