/*
 * Looks up registered client apps in auth.oauth_clients, either by their public client id or by
 * their row id, and maps the row to an OAuthClient. Both lookups follow the same steps on the
 * injected PostgreSQL instance: open the connection if it is closed, set the command text, add one
 * parameter, run a reader, map at most one row and close the reader before returning. The
 * instance's single connection and command are shared state, so calls on one repository must not
 * overlap.
 */
using Microsoft.Extensions.Logging;
using Npgsql;
using Norrorix.Application.Interfaces.Identities;
using Norrorix.Core.Entities.Identities;
using Norrorix.DataAccess.DBConnections;
using Norrorix.Utilities.Extensions;

namespace Norrorix.DataAccess.Repository.Identities;
public class OAuthClientRepository : IOAuthClientRepository
{
    /// <summary>
    /// The shared wrapper has one reused command, so each query sets CommandText before adding
    /// parameters, and ExecuteReaderAsync clears them afterwards.
    /// </summary>
    private readonly PostgreSQL db;
    private readonly ILogger<IOAuthClientRepository> _logger;

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="OAuthClientRepository"/> class,
    /// configuring the database connection and logger for authentication moify.
    /// </summary>
    /// <param name="logger">
    /// An instance of <see cref="ILogger{IOAuthClientRepository}"/> used for capturing diagnostic and tracking information.
    /// </param>
    /// <param name="dbConnection">
    /// An instance of <see cref="PostgreSQL"/> used to facilitate database operations specific to PostgreSQL syntax and functionalities.
    /// </param>
    public OAuthClientRepository(ILogger<IOAuthClientRepository> logger, PostgreSQL dbConnection)
    {
        _logger = logger;
        db = dbConnection;
    }
    #endregion

    /// <summary>
    /// Returns null when no row matches. No transaction is begun, because ExecuteReaderAsync,
    /// unlike ExecuteNonQueryAsync, does not require one.
    /// </summary>
    public async Task<OAuthClient?> GetByClientIdAsync(string clientId)
    {
        OAuthClient? client = null;

        try
        {
            await db.OpenAsync().ConfigureAwait(false);

            db.CommandText = @"SELECT id, client_id, redirect_uri, name, require_pkce FROM auth.oauth_clients WHERE client_id = @cid LIMIT 1";
            db.AddParameter("@cid", clientId);

            await db.ExecuteReaderAsync().ConfigureAwait(false);
            using NpgsqlDataReader? dr = db.DBReader as NpgsqlDataReader;

            if (dr.HasRows)
            {
                // Only the first row is read, which is the whole result under LIMIT 1. Columns go
                // through extension readers that take a fallback argument, which is true for
                // require_pkce.
                await dr.ReadAsync().ConfigureAwait(false);

                client = new()
                {
                    Id = dr.GetGuid("id"),
                    ClientId = dr.GetString("client_id", string.Empty),
                    RedirectUri = dr.GetString("redirect_uri", string.Empty),
                    Name = dr.GetString("name", string.Empty),
                    RequirePkce = dr.GetBool("require_pkce", true)
                };
            }

            // The reader is closed before returning because Npgsql allows one open reader per
            // connection, and the next command on the shared connection would otherwise fail.
            if (!dr.IsClosed)
                await dr.CloseAsync().ConfigureAwait(false);

            return client;
        }
        catch
        {
            throw;
        }
    }

    public async Task<OAuthClient?> GetByIdAsync(Guid id)
    {
        OAuthClient? client = null;

        try
        {
            await db.OpenAsync().ConfigureAwait(false);

            db.CommandText = @"SELECT id, client_id, redirect_uri, name, require_pkce FROM auth.oauth_clients WHERE id = @id LIMIT 1";
            db.AddParameter("@id", id);

            await db.ExecuteReaderAsync().ConfigureAwait(false);
            using NpgsqlDataReader? dr = db.DBReader as NpgsqlDataReader;

            if (dr.HasRows)
            {
                // The loop runs until ReadAsync returns false. Under LIMIT 1 its body runs at most
                // once, so client holds the only matching row.
                while (await dr.ReadAsync().ConfigureAwait(false))
                {
                    client = new OAuthClient()
                    {
                        Id = dr.GetGuid("id"),
                        ClientId = dr.GetString("client_id", string.Empty),
                        RedirectUri = dr.GetString("redirect_uri", string.Empty),
                        Name = dr.GetString("name", string.Empty),
                        RequirePkce = dr.GetBool("require_pkce", true)
                    };
                }
            }

            if (!dr.IsClosed)
                await dr.CloseAsync().ConfigureAwait(false);

            return client;
        }
        catch
        {
            throw;
        }
    }
}
