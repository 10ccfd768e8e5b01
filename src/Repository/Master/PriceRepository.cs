/*
 * Reads and writes price records in PostgreSQL through one shared connection wrapper, mapping
 * result rows onto list, detail and lookup DTOs. Every method follows the same order on that
 * wrapper: open it, set the command text and add named parameters, execute, then read rows from
 * its DBReader or take a single scalar. Most reads call functions in the master schema, while the
 * paged list and its count build a query against master.price with the same filter clauses, so the
 * count matches the paged rows. Writes run one function call inside a transaction, commit on
 * success and roll back before rethrowing on failure.
 */
using System.Data;
using System.Threading.Tasks;
using Norrorix.Utilities.Helper;
using Norrorix.Application.Dtos.Master.Price;
using Norrorix.DataAccess.DBConnections;
using Microsoft.Extensions.Logging;
using Norrorix.Application.Interfaces.Masters;
using System.Collections.Generic;
using Norrorix.Utilities.Extensions;
using Norrorix.Core.Entities.Masters;
using Npgsql;
using System.Linq;
using System.Text;
using System;

namespace Norrorix.DataAccess.Repository.Master;

public class PriceRepository : IPriceRepository
{
    /// <summary>
    /// Command text, parameters, reader and transaction all live on this one object, so each method
    /// sets them in sequence before executing.
    /// </summary>
    private readonly PostgreSQL db;
    private readonly ILogger<IProvinceRepository> _logger;

    public PriceRepository(ILogger<IProvinceRepository> logger, PostgreSQL dbConnection)
    {
        _logger = logger;
        db = dbConnection;
    }
    public async Task<List<PriceListDto>> GetAllAsync()
    {
        var result = new List<PriceListDto>();

        try
        {
            await db.OpenAsync().ConfigureAwait(false);
            // Columns are listed by name because the reader below looks them up by name; remark is
            // not selected, so list items carry no remark.
            db.CommandText = "SELECT id,name,base_price,admin_fee,other_fee,is_active,created_by,created_datetime,modified_by,modified_datetime " +
                "FROM master.fn_price_get_all()";
            await db.ExecuteReaderAsync().ConfigureAwait(false);
            using (NpgsqlDataReader dr = db.DBReader as NpgsqlDataReader)
            {
                // With no rows the loop is skipped and an empty list is returned, not null.
                if (dr.HasRows)
                {
                    while (await dr.ReadAsync().ConfigureAwait(false))
                    {
                        var item = new PriceListDto();
                        // Each column goes through a Null-to helper, with 0 and DateTime.MinValue
                        // passed as the defaults for the numeric and date columns.
                        item.Id = dr["id"].NullToGuid();
                        item.Name = dr["name"].NullToString();
                       item.Status = dr["is_active"].NullToBool(false);
                        item.BasePrice = dr["base_price"].NullToDecimal(0);
                        item.AdminFee = dr["admin_fee"].NullToDecimal(0);
                        item.OtherFee = dr["other_fee"].NullToDecimal(0);
                        item.CreatedBy = dr["created_by"].NullToString();
                        item.CreatedDate = dr["created_datetime"].NullToDateTime(DateTime.MinValue);
                        item.ModifiedBy = dr["modified_by"].NullToString();
                        item.ModifiedDate = dr["modified_datetime"].NullToDateTime(DateTime.MinValue);

                        result.Add(item);
                    }
                }
                // The reader is closed while still open, then disposed when the using block ends.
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

    public async Task<IEnumerable<PriceListDto>> GetPagedAsync(
        int page,
        int pageSize,
        string sortBy,
        string sortDir,
        Guid? id,
        string name,
        bool? status)
    {
        var prices = new List<PriceListDto>();

        await db.OpenAsync().ConfigureAwait(false);

        // Each filter adds its clause and its parameter together, keeping the two paired; a null
        // id or status or a blank name adds nothing, and with no filters every row is eligible.
        var whereClauses = new List<string>();

        if (id.HasValue)
        {
            whereClauses.Add("id = @id");
            db.AddParameter("@id", id);
        }
        if (!string.IsNullOrWhiteSpace(name))
        {
            whereClauses.Add("name ILIKE @name");
            // Wrapped in % so ILIKE matches anywhere in the name without regard to case: "gold"
            // binds "%gold%" and matches "Gold Plan".
            db.AddParameter("@name", $"%{name}%");
        }
        if (status.HasValue)
        {
            whereClauses.Add("is_active = @status");
            db.AddParameter("@status", status);
        }

        // remark is selected here but not mapped onto the list DTO below.
        var sqlBuilder = new StringBuilder(
        "SELECT id, name, base_price, admin_fee, other_fee, is_active, remark, " +
        "created_by, created_datetime, modified_by, modified_datetime " +
        "FROM master.price"
    );

        if (whereClauses.Count > 0)
            sqlBuilder.Append(" WHERE " + string.Join(" AND ", whereClauses));

        // Column names and sort direction cannot be bound as parameters, so only these fixed
        // names, compared ignoring case, are placed into the SQL text.
        var allowedSortColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "id", "name", "is_active"
    };

        // Example: "Name" is accepted as is, while a blank value or "base_price" falls back to id.
        if (string.IsNullOrWhiteSpace(sortBy) || !allowedSortColumns.Contains(sortBy))
        {
            sortBy = "id";
        }

        // Example: "Desc" lowers to "desc" and gives DESC; null, "up" or any other value gives
        // ASC.
        sortDir = sortDir?.ToLower() == "desc" ? "DESC" : "ASC";

        sqlBuilder.Append($" ORDER BY {sortBy} {sortDir}");
        sqlBuilder.Append(" LIMIT @pageSize OFFSET @offset");

        db.CommandText = sqlBuilder.ToString();
        db.AddParameter("@pageSize", pageSize);
        // Example: page 3 with pageSize 20 binds OFFSET 40, returning rows 41 to 60 of the sorted
        // set; page 1 gives OFFSET 0.
        db.AddParameter("@offset", (page - 1) * pageSize);

        await db.ExecuteReaderAsync().ConfigureAwait(false);
        using (var dr = db.DBReader as NpgsqlDataReader)
        {
            if (dr.HasRows)
            {
                while (await dr.ReadAsync().ConfigureAwait(false))
                {
                    var item = new PriceListDto
                    {
                        Id = dr["id"].NullToGuid(),
                        Name = dr["name"].NullToString(),
                        Status = dr["is_active"].NullToBool(false),
                        BasePrice = dr["base_price"].NullToDecimal(0),
                        AdminFee = dr["admin_fee"].NullToDecimal(0),
                        OtherFee = dr["other_fee"].NullToDecimal(0),
                        CreatedBy = dr["created_by"].NullToString(),
                        CreatedDate = dr["created_datetime"].NullToDateTime(DateTime.MinValue),
                        ModifiedBy = dr["modified_by"].NullToString(),
                        ModifiedDate = dr["modified_datetime"].NullToDateTime(DateTime.MinValue),
                    };
                    prices.Add(item);
                }
            }
            if (!dr.IsClosed)
                await dr.CloseAsync().ConfigureAwait(false);
        }
        return prices;
    }

    /// <summary>
    /// Uses the same three filters and clause text as GetPagedAsync, so the total matches what
    /// paging walks through.
    /// </summary>
    public async Task<int> GetCountAsync(
        Guid? id,
        string name,
        bool? status)
    {

        try
        {
            await db.OpenAsync().ConfigureAwait(false);

            var whereClauses = new List<string>();

            if (id.HasValue)
            {
                whereClauses.Add("id = @id");
                db.AddParameter("@id", id);
            }

            if (!string.IsNullOrWhiteSpace(name))
            {
                whereClauses.Add("name ILIKE @name");
                db.AddParameter("@name", $"%{name}%");
            }

            if (status.HasValue)
            {
                whereClauses.Add("is_active = @status");
                db.AddParameter("@status", status);
            }

            var sqlBuilder = new StringBuilder(
                "SELECT COUNT(*) FROM master.price"
            );

            if (whereClauses.Count > 0)
                sqlBuilder.Append(" WHERE " + string.Join(" AND ", whereClauses));

            db.CommandText = sqlBuilder.ToString();

            // PostgreSQL returns COUNT(*) as a 64-bit value; Convert.ToInt32 narrows it and throws
            // OverflowException above int.MaxValue.
            return Convert.ToInt32(await db.ExecuteScalarAsync());
        }
        catch
        {
            throw;
        }
    }

    public async Task<PriceDetailDto> GetByIdAsync(Guid id)
    {
        // Stays null when the function returns no row, which tells the caller the id was not
        // found.
        PriceDetailDto result = null;

        try
        {
            await db.OpenAsync().ConfigureAwait(false);
            db.CommandText = "SELECT * FROM master.fn_price_get_by_id(@p_id)";
            db.AddParameter("@p_id", id);

            await db.ExecuteReaderAsync().ConfigureAwait(false);
            using (NpgsqlDataReader dr = db.DBReader as NpgsqlDataReader)
            {
                if (dr.HasRows)
                {
                    result = new PriceDetailDto();

                    // Only the first row is read; any further rows are ignored.
                    await dr.ReadAsync().ConfigureAwait(false);

                    // Reader helpers look up columns by name, using Guid.Empty, false, 0 and
                    // DateTime.MinValue as defaults for the typed columns.
                    result.Id = dr.GetGuid("id", Guid.Empty);
                    result.Name = dr.GetString("name");
                    result.Status = dr.GetBool("is_active", false);
                    result.Remark = dr.GetString("remark");
                    result.BasePrice = dr.GetDecimal("base_price", 0);
                    result.AdminFee = dr.GetDecimal("admin_fee", 0);
                    result.OtherFee = dr.GetDecimal("other_fee", 0);
                    result.CreatedBy = dr.GetString("created_by");
                    result.CreatedDate = dr.GetDateTime("created_datetime", DateTime.MinValue);
                    result.ModifiedBy = dr.GetString("modified_by");
                    result.ModifiedDate = dr.GetDateTime("modified_datetime", DateTime.MinValue);
                }
                if (!dr.IsClosed)
                    await dr.CloseAsync().ConfigureAwait(false);
            }

            return result;
        }
        catch
        {
            throw;
        }
    }
    public async Task<bool> CheckIdExistsAsync(Guid priceId)
    {
        try
        {
            await db.OpenAsync().ConfigureAwait(false);
            db.CommandText = "SELECT * FROM master.fn_price_check_id_exists(@p_id)";
            db.AddParameter("@p_id", priceId);

            // The scalar is the first column of the first row; NullToBool is given false as its
            // default, so an empty result counts as not existing.
            return (await db.ExecuteScalarAsync().ConfigureAwait(false)).NullToBool(false);
        }
        catch
        {
            throw;
        }
    }

    public async Task<List<PriceLookupDto>> GetLookupItemsAsync(bool status)
    {
        var result = new List<PriceLookupDto>();

        try
        {

            await db.OpenAsync().ConfigureAwait(false);
            db.CommandText = "SELECT id, name, base_price, admin_fee, other_fee FROM master.fn_price_lookup(@p_status);";
            db.AddParameter("@p_status", status);
            // The command type is set to Text so the SELECT runs as plain SQL rather than as a
            // stored procedure name.
            db.CommandType = CommandType.Text;

            await db.ExecuteReaderAsync().ConfigureAwait(false);
            using (NpgsqlDataReader dr = db.DBReader as NpgsqlDataReader)
            {
                if (dr.HasRows)
                {
                    while (await dr.ReadAsync().ConfigureAwait(false))
                    {
                        var item = new PriceLookupDto();

                        // Unlike the other reads, GetGuid is called here without a default.
                        item.Id = dr.GetGuid("id");
                        item.Name = dr.GetString("name");
                        item.BasePrice = dr.GetDecimal("base_price", 0);
                        item.AdminFee = dr.GetDecimal("admin_fee", 0);
                        item.OtherFee = dr.GetDecimal("other_fee", 0);

                        result.Add(item);
                    }
                }
                if (!dr.IsClosed)
                    await dr.CloseAsync().ConfigureAwait(false);
            }

            return result;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Runs fn_price_create inside a transaction and returns the integer it yields.
    /// </summary>
    public async Task<int> InsertAsync(Price data, Guid clientId)
    {
        try
        {
            int result = 0;
            await db.OpenAsync().ConfigureAwait(false);
            await db.BeginTransactionAsync().ConfigureAwait(false);
            db.CommandText = "SELECT master.fn_price_create(@p_id, @p_name, @p_status, @p_base_price, @p_admin_fee, @p_other_fee, @p_remark, @p_current_user)";
            // Nullable fields go through ToDBNull before binding, and CreatedBy goes through
            // StringToDBNull; the three amounts below are bound as they are.
            db.AddParameter("@p_id", data.Id.ToDBNull());
            db.AddParameter("@p_name", data.Name.ToDBNull());
            db.AddParameter("@p_status", data.Status.ToDBNull());
            db.AddParameter("@p_base_price", data.BasePrice);
            db.AddParameter("@p_admin_fee", data.Adminfee);
            db.AddParameter("@p_other_fee", data.OtherFee);
            db.AddParameter("@p_remark", data.Remark.ToDBNull());
            db.AddParameter("@p_current_user", data.CreatedBy.StringToDBNull());

            // The scalar is converted to int before commit, so a value that cannot be converted
            // throws and triggers the rollback below.
            result = Convert.ToInt32(await db.ExecuteScalarAsync().ConfigureAwait(false));
            await db.CommitTransactionAsync().ConfigureAwait(false);
            return result;
        }
        catch
        {
            // The transaction is checked first because the failure may come before
            // BeginTransactionAsync, for example while opening the connection.
            if (db.DBTransaction != null)
            {
                await db.DBTransaction.RollbackAsync();
            }
            throw;
        }
    }

    public async Task<int> UpdateAsync(Price data, Guid clientId)
    {
        try
        {
            int result = 0;
            await db.OpenAsync().ConfigureAwait(false);
            await db.BeginTransactionAsync().ConfigureAwait(false);
            db.CommandText = "SELECT master.fn_price_update(@p_id, @p_name, @p_is_active, @p_base_price, @p_admin_fee, @p_other_fee, @p_remark, @p_current_user)";
            db.AddParameter("@p_id", data.Id.ToDBNull());
            db.AddParameter("@p_name", data.Name.ToDBNull());
            db.AddParameter("@p_is_active", data.Status.ToDBNull());
            db.AddParameter("@p_base_price", data.BasePrice);
            db.AddParameter("@p_admin_fee", data.Adminfee);
            db.AddParameter("@p_other_fee", data.OtherFee);
            db.AddParameter("@p_remark", data.Remark.ToDBNull());
            db.AddParameter("@p_current_user", data.ModifiedBy.ToDBNull());

            result = Convert.ToInt32(await db.ExecuteScalarAsync().ConfigureAwait(false));
            await db.CommitTransactionAsync().ConfigureAwait(false);
            return result;
        }
        catch
        {
            if (db.DBTransaction != null)
            {
                // Rolls back through the wrapper's own RollbackAsync, whereas InsertAsync calls
                // RollbackAsync on DBTransaction directly.
                await db.RollbackAsync();
            }
            throw;
        }
    }

    /// <summary>
    /// Only the Id of the given price is sent to fn_price_delete; the other fields of data are not
    /// read.
    /// </summary>
    public async Task<int> DeleteAsync(Price data, Guid clientId)
    {
        try
        {
            int result = 0;
            await db.OpenAsync().ConfigureAwait(false);
            await db.BeginTransactionAsync().ConfigureAwait(false);
            db.CommandText = "SELECT master.fn_price_delete(@p_id)";
            db.AddParameter("@p_id", data.Id.ToDBNull());

            // The function's return value is converted to int and returned after commit, as in the
            // other writes.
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
