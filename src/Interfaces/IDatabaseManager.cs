/*
 * Defines the contract a database wrapper offers repositories: a settable connection, command,
 * transaction and last reader, plus paired sync and async methods to open, close, manage a
 * transaction and execute. Callers set CommandText, open, optionally begin a transaction, execute,
 * and then commit or roll back. Disposal releases the held resources.
 */
using System.Data;
using System.Data.Common;

namespace Norrorix.DataAccess.Interfaces;
public interface IDatabaseManager : IDisposable
{
    #region Properties 

    string CommandText { get; set; }
    CommandType CommandType { get; set; }

    DbConnection DBConnection { get; set; }
    DbCommand DBCommand { get; set; }
    DbTransaction DBTransaction { get; set; }
    /// <summary>
    /// Holds the reader from the most recent Execute call, which lets CloseAsync, Close and Dispose
    /// release it.
    /// </summary>
    IDataReader DBReader { get; set; }
    #endregion 

    #region Open & Close Connection
    Task OpenAsync(CancellationToken cancellationToken = default);
    void Open();
    Task CloseAsync();
    void Close();
    #endregion 

    #region Transaction
    Task BeginTransactionAsync(CancellationToken cancellation = default);
    void BeginTransaction();
    Task CommitTransactionAsync(CancellationToken cancellation = default);
    void CommitTransaction();
    Task RollbackAsync(CancellationToken cancellation = default);
    void Rollback();
    #endregion 

    #region Execute Methods
    Task<IDataReader> ExecuteReaderAsync(CancellationToken cancellation = default);
    IDataReader ExecuteReader();
    Task<int> ExecuteNonQueryAsync(CancellationToken cancellation = default);
    int ExecuteNonQuery();
    Task<object?> ExecuteScalarAsync(CancellationToken cancellation = default);
    object? ExecuteScalar();
    #endregion
}
