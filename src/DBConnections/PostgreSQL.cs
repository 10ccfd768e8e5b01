/*
 * Wraps one Npgsql connection and one reusable command, so repositories run SQL as a sequence of
 * calls: set CommandText, add parameters, open, optionally begin a transaction, execute, then
 * commit or roll back. The connection, command, transaction and last reader are kept as
 * properties, so every caller of an instance shares them and calls must not interleave. Every
 * Execute method clears the command's parameters in a finally block, so each statement starts with
 * an empty list, even after a failure. ExecuteNonQuery requires a transaction, while readers and
 * scalars do not. The class also offers typed parameters, array type inference and binary COPY
 * import.
 */
using Microsoft.Extensions.Options;
using Npgsql;
using NpgsqlTypes;
using System.Data;
using System.Data.Common;
using Norrorix.DataAccess.Configurations;
using Norrorix.DataAccess.Interfaces;

namespace Norrorix.DataAccess.DBConnections;
public class PostgreSQL : IDatabaseManager
{
    private readonly IOptionsSnapshot<DBSettings> _settings;

    /// <summary>
    /// This forwards to the single command, so each assignment replaces the previous statement.
    /// </summary>
    public string CommandText { get => DBCommand.CommandText; set => DBCommand.CommandText = value; }
    public CommandType CommandType { get => DBCommand.CommandType; set => DBCommand.CommandType = value; }
    public DbConnection DBConnection { get; set; }
    public DbCommand DBCommand { get; set; }
    /// <summary>
    /// Holds the transaction begun most recently. Commit and rollback do not set it back to null,
    /// so the null checks here only show whether a transaction was ever begun on this instance.
    /// </summary>
    public DbTransaction DBTransaction { get; set; }
    public IDataReader DBReader { get; set; }

    /// <summary>
    /// Builds the connection from the configured connection string without opening it. It also
    /// creates the one command that every statement reuses.
    /// </summary>
    public PostgreSQL(IOptionsSnapshot<DBSettings> option)
    {
        DBConnection = new NpgsqlConnection(option.Value.DefaultConnectionString);
        DBCommand = DBConnection.CreateCommand();
        DBCommand.CommandType = CommandType.Text;
    }

    public void Open()
    {
        if (DBConnection?.State == ConnectionState.Closed)
        {
            try
            {
                DBConnection.Open();
            }
            catch
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Opens only from the Closed state, so repositories can call this before every statement and
    /// reuse an open connection. Errors while opening propagate to the caller.
    /// </summary>
    public async Task OpenAsync(CancellationToken cancellationToken = default)
    {
        if (DBConnection?.State == ConnectionState.Closed)
        {
            try
            {
                await DBConnection.OpenAsync().ConfigureAwait(false);
            }
            catch
            {
                throw;
            }
        }
    }

    public void Close()
    {
        // Safely dispose resources
        DBTransaction?.Dispose();
        DBReader?.Dispose();
        DBConnection?.Dispose();
    }

    /// <summary>
    /// Uses asynchronous disposal for the transaction, reader and connection when each supports it,
    /// and falls back to Dispose otherwise.
    /// </summary>
    public async Task CloseAsync()
    {
        if (DBTransaction is IAsyncDisposable asyncTrans) await asyncTrans.DisposeAsync().ConfigureAwait(false);
        else DBTransaction?.Dispose();

        if (DBReader is IAsyncDisposable asyncReader) await asyncReader.DisposeAsync().ConfigureAwait(false);
        else DBReader?.Dispose();

        if (DBConnection is IAsyncDisposable asyncConn) await asyncConn.DisposeAsync();
        else DBConnection?.Dispose();

        DBReader?.Dispose();
    }

    public void Dispose()
    {
        DBTransaction?.Dispose();
        DBReader?.Dispose();
        DBConnection?.Dispose();
    }

    public void BeginTransaction()
    {
        if (DBConnection?.State == ConnectionState.Open)
            DBTransaction = DBConnection?.BeginTransaction(IsolationLevel.ReadUncommitted);

        DBCommand.Transaction = DBTransaction;
    }

    /// <summary>
    /// Starts a Read Uncommitted transaction only when the connection is open, then attaches
    /// DBTransaction to the shared command so later statements run inside it. If the connection is
    /// not open, the command gets whatever DBTransaction already holds.
    /// </summary>
    public async Task BeginTransactionAsync(CancellationToken cancellationToken = default)
    {
        if (DBConnection?.State == ConnectionState.Open)
            DBTransaction = await DBConnection.BeginTransactionAsync(IsolationLevel.ReadUncommitted, cancellationToken);

        DBCommand.Transaction = DBTransaction;
    }

    public void CommitTransaction()
    {
        if (DBTransaction != null)
            DBTransaction?.Commit();
    }

    public async Task CommitTransactionAsync(CancellationToken cancellationToken = default)
    {
        if (DBTransaction != null)
            await DBTransaction.CommitAsync(cancellationToken);
    }

    public void Rollback()
    {
        if (DBTransaction != null)
            DBTransaction.Rollback();
    }

    public async Task RollbackAsync(CancellationToken cancellation = default)
    {
        if (DBTransaction != null)
            await DBTransaction.RollbackAsync().ConfigureAwait(false);
    }

    public void AddParameter(string name, object value)
    {
        if (DBCommand.Parameters.Contains(name))
            return;

        NpgsqlParameter param = new()
        {
            ParameterName = name,
            Value = value ?? DBNull.Value,
        };

        DBCommand.Parameters.Add(param);
    }
    /// <summary>
    /// A null value is sent as DBNull.Value with the given type.
    /// </summary>
    public void AddParameter(string name, NpgsqlDbType dbType, object value)
    {
        if (DBCommand.Parameters.Contains(name))
            return;

        var param = new NpgsqlParameter
        {
            ParameterName = name,
            Value = value ?? DBNull.Value,
            NpgsqlDbType = dbType
        };

        DBCommand.Parameters.Add(param);
    }
    public void AddParameter(string name, NpgsqlDbType dbType, object value, bool isNullable)
    {
        if (DBCommand.Parameters.Contains(name))
            return;

        var param = new NpgsqlParameter(name, isNullable ? value ?? DBNull.Value : value!)
        {
            NpgsqlDbType = dbType
        };

        DBCommand.Parameters.Add(param);
    }
    /// <summary>
    /// An explicit dbType is applied first, but any array value overrides it with Array combined
    /// with the element type from InferPgType. For example, a Guid[] becomes Array | Uuid and an
    /// int[] becomes Array | Integer. A byte[] is not treated as an array: it is sent as bytea.
    /// </summary>
    public void AddParameter(string name, NpgsqlDbType? dbType, object value)
    {
        try
        {
            if (DBCommand.Parameters.Contains(name))
                return;

            var param = new NpgsqlParameter(name, value);

            if (dbType.HasValue) param.NpgsqlDbType = dbType.Value;

            // Detect an array
            if (value is Array && value is not byte[] && param is not null)
            {
                param.NpgsqlDbType = NpgsqlDbType.Array | InferPgType(value);
            }

            // Detect bytea
            if (value is byte[] bytes)
            {
                param.DbType = DbType.Binary;
                param.Value = bytes;
            }

            DBCommand?.Parameters.Add(param);
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Requires an NpgsqlConnection and opens it when its state is Closed or Broken. The caller
    /// owns the returned importer: rows are kept only if it calls Complete before disposing it.
    /// </summary>
    public async Task<NpgsqlBinaryImporter> BeginBinaryImportAsync(string copyFromCommand, CancellationToken cancellationToken = default)
    {
        try
        {
            if (DBConnection is not NpgsqlConnection dbNpgsql)
                throw new InvalidOperationException("Invalid database connection: must be NpgsqlConnection");

            if (DBConnection?.State == ConnectionState.Closed ||
                DBConnection?.State == ConnectionState.Broken)
                await DBConnection.OpenAsync();

            return await dbNpgsql.BeginBinaryImportAsync(copyFromCommand, cancellationToken);
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Runs with or without a transaction and returns the first column of the first row as an
    /// object, or null without running anything when the connection is Closed or Broken. The
    /// parameters are cleared whether or not the call succeeds.
    /// </summary>
    public async Task<object?> ExecuteScalarAsync(CancellationToken cancellationToken = default)
    {
        object? scalar = null;

        try
        {
            if (DBConnection == null ||
                DBConnection.State != ConnectionState.Closed &&
                DBConnection.State != ConnectionState.Broken)
                scalar = await DBCommand.ExecuteScalarAsync(cancellationToken);
        }
        catch
        {
            throw;
        }
        finally
        {
            DBCommand?.Parameters.Clear();
        }

        return scalar;
    }

    public object? ExecuteScalar()
    {
        object? scalar = null;

        try
        {
            if (DBConnection == null ||
                DBConnection.State != ConnectionState.Closed &&
                DBConnection?.State != ConnectionState.Broken)
                scalar = DBCommand?.ExecuteScalar();
        }
        catch
        {
            throw;
        }
        finally
        {
            DBCommand?.Parameters.Clear();
        }

        return scalar;
    }

    /// <summary>
    /// Returns 0 without running anything when the connection is Closed. It throws when no
    /// transaction has been set, so writes must follow BeginTransaction. The parameters are cleared
    /// even on failure.
    /// </summary>
    public int ExecuteNonQuery()
    {
        if (DBConnection?.State == ConnectionState.Closed)
            return 0;

        int? count = 0;

        try
        {
            if (DBTransaction == null)
                throw new Exception("Transaction has not been set yet");

            count = DBCommand?.ExecuteNonQuery();
        }
        catch
        {
            throw;
        }
        finally
        {
            DBCommand?.Parameters.Clear();
        }

        return count.GetValueOrDefault();
    }

    /// <summary>
    /// Follows the same rules as ExecuteNonQuery. Every repository write relies on it, which is why
    /// each write begins a transaction first.
    /// </summary>
    public async Task<int> ExecuteNonQueryAsync(CancellationToken cancellationToken = default)
    {
        if (DBConnection?.State == ConnectionState.Closed)
            return 0;

        int count = 0;

        try
        {
            if (DBTransaction == null)
                throw new Exception("Transaction has not been set yet");

            count = await DBCommand.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            throw;
        }
        finally
        {
            DBCommand?.Parameters.Clear();
        }

        return count;
    }

    public IDataReader ExecuteReader()
    {
        try
        {
            DBReader = DBCommand?.ExecuteReader();
        }
        catch
        {
            throw;
        }
        finally
        {
            DBCommand?.Parameters.Clear();
        }

        return DBReader;
    }

    /// <summary>
    /// Stores the reader in DBReader as well as returning it, so Close and Dispose can release it.
    /// Clearing the parameters once the reader is open does not affect that reader. The reader must
    /// be closed before the next command runs on this connection.
    /// </summary>
    public async Task<IDataReader> ExecuteReaderAsync(CancellationToken cancellation = default)
    {
        try
        {
            DBReader = await DBCommand.ExecuteReaderAsync(cancellation).ConfigureAwait(false);
        }
        catch
        {
            throw;
        }
        finally
        {
            DBCommand?.Parameters.Clear();
        }

        return DBReader;
    }

    /// <summary>
    /// Supports only int, long, string and Guid elements. Any other element type throws
    /// NotSupportedException.
    /// </summary>
    private NpgsqlDbType InferPgType(object array) => array.GetType().GetElementType() switch
    {
        var t when t == typeof(int) => NpgsqlDbType.Integer,
        var t when t == typeof(long) => NpgsqlDbType.Bigint,
        var t when t == typeof(string) => NpgsqlDbType.Text,
        var t when t == typeof(Guid) => NpgsqlDbType.Uuid,
        _ => throw new NotSupportedException("Unsupported array type")
    };
}
