/*
 * Reads and writes terminal records in master.terminal for listing, paging, counting, detail,
 * existence checks, lookup, create, update and delete. Listing, paging and counting build their
 * SQL in this class, while detail, checks, lookup and writes call functions in the master schema.
 * Every method works through the one injected connection object: open it, set CommandText and
 * parameters, execute, then close the reader if one was opened. Each write runs in a transaction
 * that is committed after the function returns, or rolled back before the exception is rethrown.
 */
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Npgsql;
using Norrorix.Application.Dtos.Master.Terminal;
using Norrorix.Application.Interfaces.Masters;
using Norrorix.Core.Entities.Masters;
using Norrorix.DataAccess.DBConnections;
using Norrorix.Utilities.Extensions;
using Norrorix.Utilities.Helper;

namespace Norrorix.DataAccess.Repository.Master;

public class TerminalRepository : ITerminalRepository
{
    /// <summary>
    /// All methods share this object, and the command text, parameters, reader and transaction of
    /// each call live on it.
    /// </summary>
    private readonly PostgreSQL db;
    private readonly ILogger<ITerminalRepository> _logger;
    public TerminalRepository(ILogger<ITerminalRepository> logger, PostgreSQL dbConnection)
    {
        _logger = logger;
        db = dbConnection;
    }

    /// <summary>
    /// Reads every row of master.terminal with no filter and no ORDER BY, so the rows come back in
    /// whatever order PostgreSQL returns them. This query does not select remark, so Remark stays
    /// unset on these items.
    /// </summary>
    public async Task<List<TerminalListDto>> GetAllAsync()
    {
        var result = new List<TerminalListDto>();
        try
        {
            await db.OpenAsync().ConfigureAwait(false);

            db.CommandText = "SELECT terminal_id, name, is_active, created_by, created_datetime, modified_by, modified_datetime FROM master.terminal";
            await db.ExecuteReaderAsync().ConfigureAwait(false);

            using (var dr = db.DBReader as NpgsqlDataReader)
            {
                if (dr!.HasRows)
                {
                    while (await dr.ReadAsync().ConfigureAwait(false))
                    {
                        var item = new TerminalListDto()
                        {
                            Id = dr.GetGuid("terminal_id"),
                            Name = dr.GetString("name"),
                            Status = dr.GetBool("is_active"),
                            CreatedBy = dr.GetString("created_by"),
                            CreatedDate = dr.GetDateTime("created_datetime", DateTime.MinValue),
                            ModifiedBy = dr.GetString("modified_by"),
                            ModifiedDate = dr.GetDateTime("modified_datetime", DateTime.MinValue),
                        };
                        result.Add(item);
                    }
                }
                if (!dr.IsClosed)
                {
                    await dr.CloseAsync().ConfigureAwait(false);
                }
            }

            return result;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Builds one page of terminals. Each filter that has a value adds a condition and its
    /// parameter, the conditions are joined with AND, and then ORDER BY and LIMIT/OFFSET are
    /// appended. The method has no try/catch and no transaction, so errors reach the caller
    /// directly.
    /// </summary>
    public async Task<IEnumerable<TerminalListDto>> GetPagedAsync(int page, int pageSize, string sortBy, string sortDir, Guid? id, string? name, bool? status)
    {
        var terminals = new List<TerminalListDto>();
        await db.OpenAsync().ConfigureAwait(false);

        var query = new List<string>();

        // The filters are optional and combine, so passing none pages through the whole table.
        if (id.HasValue)
        {
            query.Add("t.terminal_id = @id");
            db.AddParameter("@id", id);
        }

        if (!string.IsNullOrWhiteSpace(name))
        {
            query.Add("t.name ILIKE @name");
            // The name is wrapped in % so that ILIKE does a case-insensitive substring match; for
            // example, "gate" matches "North Gate 2".
            db.AddParameter("@name", $"%{name}%");
        }

        if (status.HasValue)
        {
            query.Add("t.is_active = @status");
            db.AddParameter("@status", status);
        }

        var sql = new StringBuilder("SELECT t.terminal_id, t.name, t.is_active, t.remark, t.created_by, t.created_datetime, t.modified_by, t.modified_datetime FROM master.terminal t ");

        if (query.Count > 0)
        {
            sql.Append(" WHERE " + string.Join(" AND ", query));
        }

        // Column names cannot be bound as parameters, so sortBy goes into the SQL text directly.
        // This set, matched case-insensitively, limits it to known terminal columns, and any other
        // value falls back to terminal_id.
        var allowedSort = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {"terminal_id", "name", "is_active", "created_by", "created_datetime", "modified_by", "modified_datetime"};

        if (string.IsNullOrWhiteSpace(sortBy) || !allowedSort.Contains(sortBy))
            sortBy = "terminal_id";

        // Only "desc", in any letter case, gives DESC. Null, empty or any other value becomes ASC.
        sortDir = sortDir?.ToLower() == "desc" ? "DESC" : "ASC";
        sql.Append($" ORDER BY {sortBy} {sortDir}");

        sql.Append(" LIMIT @pageSize OFFSET @offset");

        db.CommandText = sql.ToString();
        db.AddParameter("@pageSize", pageSize);
        // Pages are 1-based: page 3 with a pageSize of 20 gives OFFSET 40, and page 1 gives 0. A
        // page of 0 or less produces a negative offset, which PostgreSQL rejects.
        db.AddParameter("@offset", (page - 1) * pageSize);

        await db.ExecuteReaderAsync().ConfigureAwait(false);

        // This using declaration disposes the reader when the method returns.
        using var dr = db.DBReader as NpgsqlDataReader;
        if (dr!.HasRows)
        {
            while (await dr.ReadAsync().ConfigureAwait(false))
            {
                var item = new TerminalListDto()
                {
                    Id = dr.GetGuid("terminal_id"),
                    Name = dr.GetString("name"),
                    Status = dr.GetBool("is_active"),
                    Remark = dr.GetString("remark"),
                    CreatedBy = dr.GetString("created_by"),
                    CreatedDate = dr.GetDateTime("created_datetime", DateTime.MinValue),
                    ModifiedBy = dr.GetString("modified_by"),
                    ModifiedDate = dr.GetDateTime("modified_datetime", DateTime.MinValue),
                };
                terminals.Add(item);
            }
        }
        if (!dr.IsClosed)
        {
            await dr.CloseAsync().ConfigureAwait(false);
        }

        return terminals;
    }

    /// <summary>
    /// Counts the rows that match the same three filters as GetPagedAsync, built the same way, so
    /// the two can be paired to give a total and a page. A change to any filter must be made in
    /// both methods.
    /// </summary>
    public async Task<int> GetCountAsync(Guid? id, string? name, bool? status)
    {
        try
        {
            await db.OpenAsync().ConfigureAwait(false);

            var query = new List<string>();
            if (id.HasValue)
            {
                query.Add("t.terminal_id = @id");
                db.AddParameter("@id", id);
            }
            if (!string.IsNullOrWhiteSpace(name))
            {
                query.Add("t.name ILIKE @name");
                db.AddParameter("@name", $"%{name}%");
            }
            if (status.HasValue)
            {
                query.Add("t.is_active = @status");
                db.AddParameter("@status", status);
            }

            var sql = new StringBuilder("SELECT COUNT(*) FROM master.terminal t ");

            if (query.Count > 0)
            {
                sql.Append(" WHERE " + string.Join(" AND ", query));
            }

            db.CommandText = sql.ToString();

            // PostgreSQL returns COUNT(*) as bigint, which arrives as a long. Convert.ToInt32
            // narrows it to int and throws OverflowException if the count exceeds int's range.
            return Convert.ToInt32(await db.ExecuteScalarAsync());
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Loads one terminal through fn_terminal_get_by_id, reading only the first row. Returns null
    /// when the function yields no rows.
    /// </summary>
    public async Task<TerminalDetailDto?> GetByIdAsync(Guid id)
    {
        TerminalDetailDto? result = null;
        try
        {
            await db.OpenAsync().ConfigureAwait(false);

            db.CommandText = "SELECT * FROM master.fn_terminal_get_by_id(@p_id)";
            db.AddParameter("@p_id", id);

            await db.ExecuteReaderAsync().ConfigureAwait(false);
            using (var dr = db.DBReader as NpgsqlDataReader)
            {
                if (dr!.HasRows)
                {
                    result = new TerminalDetailDto();
                    await dr.ReadAsync().ConfigureAwait(false);

                    result.Id = dr.GetGuid("terminal_id");
                    result.Name = dr.GetString("name");
                    result.Status = dr.GetBool("is_active");
                    result.Remark = dr.GetString("remark", null);
                    result.CreatedBy = ConvertHelper.NullToString(dr["created_by"]);
                    result.CreatedDate = ConvertHelper.NullToDateTime(dr["created_datetime"]);
                    result.ModifiedBy = ConvertHelper.NullToString(dr["modified_by"]);
                    result.ModifiedDate = ConvertHelper.NullToDateTime(dr["modified_datetime"]);
                }
                if (!dr.IsClosed)
                {
                    await dr.CloseAsync().ConfigureAwait(false);
                }
            }

            return result;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Returns the existence function's scalar result, converted with ConvertHelper.NullToBool.
    /// </summary>
    public async Task<bool> CheckIdExistsAsync(Guid id)
    {
        try
        {
            await db.OpenAsync().ConfigureAwait(false);

            db.CommandText = "SELECT * FROM master.fn_terminal_check_id_exists(@p_id)";
            db.AddParameter("@p_id", id);

            return ConvertHelper.NullToBool(await db.ExecuteScalarAsync().ConfigureAwait(false));
        }
        catch
        {
            throw;
        }
    }

    public async Task<bool> CheckNameExistsAsync(string name)
    {
        try
        {
            await db.OpenAsync().ConfigureAwait(false);

            // The ::citext cast hands the name to the function as PostgreSQL's case-insensitive
            // text type, so equality against it ignores case; for example, "Gate A" and "gate a"
            // compare equal.
            db.CommandText = "SELECT * FROM master.fn_terminal_check_name_exists(@p_name::citext)";
            db.AddParameter("@p_name", name);

            return ConvertHelper.NullToBool(await db.ExecuteScalarAsync(System.Threading.CancellationToken.None).ConfigureAwait(false));
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Returns id and name pairs from fn_terminal_lookup for the given status. The list is created
    /// up front, so when nothing matches the method returns an empty list, not null.
    /// </summary>
    public async Task<List<TerminalLookupDto>?> GetLookupItemsAsync(bool status)
    {
        var result = new List<TerminalLookupDto>();
        try
        {
            await db.OpenAsync().ConfigureAwait(false);

            db.CommandText = "SELECT terminal_id, name FROM master.fn_terminal_lookup(@p_status);";
            db.AddParameter("@p_status", status);
            db.CommandType = CommandType.Text;


            await db.ExecuteReaderAsync().ConfigureAwait(false);

            using (var dr = db.DBReader as NpgsqlDataReader)
            {
                if (dr!.HasRows)
                {
                    while (await dr.ReadAsync().ConfigureAwait(false))
                    {
                        var item = new TerminalLookupDto()
                        {
                            Id = dr.GetGuid("terminal_id"),
                            Name = dr.GetString("name")
                        };
                        result.Add(item);
                    }
                }
                if (!dr.IsClosed)
                {
                    await dr.CloseAsync().ConfigureAwait(false);
                }
            }

            return result;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Creates a terminal through fn_terminal_create inside a transaction and returns the
    /// function's scalar result converted to int.
    /// </summary>
    public async Task<int> InsertAsync(Terminal data, Guid clientId)
    {
        try
        {
            var result = 0;
            await db.OpenAsync().ConfigureAwait(false);
            await db.BeginTransactionAsync().ConfigureAwait(false);

            db.CommandText = "SELECT master.fn_terminal_create(@p_id, @p_name, @p_status, @p_remark, @p_current_user);";

            // Each value goes through ToDBNull or StringToDBNull before binding, and CreatedBy is
            // sent as the acting user.
            db.AddParameter("@p_id", data.Id.ToDBNull());
            db.AddParameter("@p_name", data.Name.ToDBNull());
            db.AddParameter("@p_status", data.Status.ToDBNull());
            db.AddParameter("@p_remark", data.Remark.ToDBNull());
            db.AddParameter("@p_current_user", data.CreatedBy.StringToDBNull());

            result = Convert.ToInt32(await db.ExecuteScalarAsync().ConfigureAwait(false));

            await db.CommitTransactionAsync().ConfigureAwait(false);
            return result;
        }
        catch
        {
            // If a transaction was begun, it is rolled back through the transaction object itself,
            // and then the original exception is rethrown.
            if (db.DBTransaction != null)
            {
                await db.DBTransaction.RollbackAsync().ConfigureAwait(false);
            }
            throw;
        }
    }

    public async Task<int> UpdateAsync(Terminal data, Guid clientId)
    {
        try
        {
            var result = 0;
            await db.OpenAsync().ConfigureAwait(false);
            await db.BeginTransactionAsync().ConfigureAwait(false);

            db.CommandText = "SELECT master.fn_terminal_update(@p_id, @p_name, @p_is_active, @p_remark, @p_current_user);";

            db.AddParameter("@p_id", data.Id.ToDBNull());
            db.AddParameter("@p_name", data.Name.ToDBNull());
            db.AddParameter("@p_is_active", data.Status.ToDBNull());
            db.AddParameter("@p_remark", data.Remark.StringToDBNull());
            db.AddParameter("@p_current_user", data.ModifiedBy.StringToDBNull());

            result = Convert.ToInt32(await db.ExecuteScalarAsync().ConfigureAwait(false));

            await db.CommitTransactionAsync().ConfigureAwait(false);
            return result;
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

    /// <summary>
    /// Deletes by Id alone through fn_terminal_delete in a transaction, and no other field of data
    /// is sent. The function's scalar result is returned as an int.
    /// </summary>
    public async Task<int> DeleteAsync(Terminal data, Guid clientId)
    {
        try
        {
            var result = 0;
            await db.OpenAsync().ConfigureAwait(false);
            await db.BeginTransactionAsync().ConfigureAwait(false);

            db.CommandText = "SELECT master.fn_terminal_delete(@p_id)";

            db.AddParameter("@p_id", data.Id.ToDBNull());


            result = Convert.ToInt32(await db.ExecuteScalarAsync().ConfigureAwait(false));

            await db.CommitTransactionAsync().ConfigureAwait(false);

            return result;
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
