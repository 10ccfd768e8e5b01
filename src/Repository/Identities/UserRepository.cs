/*
 * Creates user accounts in auth.users and loads them by username or by id, including the stored
 * password hash. Creation opens the shared connection, begins a transaction, runs the insert and
 * commits; on failure it rolls back and rethrows. The lookups open the connection if needed, run a
 * reader with one parameter, map at most one row into a User and close the reader before
 * returning. They return null when nothing matches.
 */
using Microsoft.Extensions.Logging;
using Npgsql;
using Norrorix.Core.Entities.Identities;
using Norrorix.Core.Interfaces.Identities;
using Norrorix.DataAccess.DBConnections;
using Norrorix.Utilities.Extensions;

namespace Norrorix.DataAccess.Repository.Identities;
public class UserRepository : IUserRepository
{
    /// <summary>
    /// The shared wrapper has a single reused command, so each method sets CommandText before
    /// adding its parameters.
    /// </summary>
    private readonly PostgreSQL db;
    private readonly ILogger<IUserRepository> _logger;

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="UserRepository"/> class,
    /// configuring the database connection and logger for authentication moify.
    /// </summary>
    /// <param name="logger">
    /// An instance of <see cref="ILogger{IUserRepository}"/> used for capturing diagnostic and tracking information.
    /// </param>
    /// <param name="dbConnection">
    /// An instance of <see cref="PostgreSQL"/> used to facilitate database operations specific to PostgreSQL syntax and functionalities.
    /// </param>
    public UserRepository(ILogger<IUserRepository> logger, PostgreSQL dbConnection)
    {
        _logger = logger;
        db = dbConnection;
    }
    #endregion

    /// <summary>
    /// The caller supplies Id and PasswordHash, and this method writes them as given without any
    /// hashing. Any database error, such as a constraint violation, is rolled back when a
    /// transaction exists and then rethrown.
    /// </summary>
    public async Task CreateAsync(User user)
    {
        try
        {
            await db.OpenAsync().ConfigureAwait(false);
            await db.BeginTransactionAsync().ConfigureAwait(false);

            db.CommandText = @"INSERT INTO auth.users(id, username, password_hash, display_name) VALUES (@id,@username,@pwd,@display)";
            db.AddParameter("@id", user.Id);
            db.AddParameter("@username", user.Username);
            db.AddParameter("@pwd", user.PasswordHash);
            db.AddParameter("@display", user.DisplayName);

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
    /// Compares username with = and returns null when no row matches. The returned User includes
    /// PasswordHash.
    /// </summary>
    public async Task<User?> GetByUsernameAsync(string username)
    {
        User? user = null;

        try
        {
            await db.OpenAsync().ConfigureAwait(false);

            db.CommandText = @"SELECT id, username, password_hash, display_name FROM auth.users WHERE username = @u LIMIT 1";
            db.AddParameter("@u", username);

            await db.ExecuteReaderAsync().ConfigureAwait(false);
            using NpgsqlDataReader? dr = db.DBReader as NpgsqlDataReader;

            if (dr.HasRows)
            {
                // Under LIMIT 1 the loop body runs at most once. Columns are read through
                // extension readers that take a fallback argument.
                while (await dr.ReadAsync().ConfigureAwait(false))
                {
                    user = new()
                    {
                        Id = dr.GetGuid("id"),
                        Username = dr.GetString("username", string.Empty),
                        PasswordHash = dr.GetString("password_hash", ""),
                        DisplayName = dr.GetString("display_name", "")
                    };
                }
            }

            // Closing here frees the shared connection for its next command. The using declaration
            // then disposes the reader when the method exits.
            if (!dr.IsClosed)
                await dr.CloseAsync().ConfigureAwait(false);

            return user;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Uses the same mapping as GetByUsernameAsync but looks the row up by its id.
    /// </summary>
    public async Task<User?> GetByIdAsync(Guid id)
    {
        User? user = null;

        try
        {
            await db.OpenAsync().ConfigureAwait(false);

            db.CommandText = @"SELECT id, username, password_hash, display_name FROM auth.users WHERE id = @id LIMIT 1";
            db.AddParameter("@id", id);

            await db.ExecuteReaderAsync().ConfigureAwait(false);
            using NpgsqlDataReader? dr = db.DBReader as NpgsqlDataReader;

            if (dr.HasRows)
            {
                while (await dr.ReadAsync().ConfigureAwait(false))
                {
                    user = new()
                    {
                        Id = dr.GetGuid("id"),
                        Username = dr.GetString("username", string.Empty),
                        PasswordHash = dr.GetString("password_hash", ""),
                        DisplayName = dr.GetString("display_name", "")
                    };
                }
            }

            if (!dr.IsClosed)
                await dr.CloseAsync().ConfigureAwait(false);

            return user;
        }
        catch
        {
            throw;
        }
    }
}
