/*
 * Reads and writes country master rows in PostgreSQL through one injected PostgreSQL connection
 * wrapper. Each method runs the same sequence on that wrapper: open the connection, set
 * CommandText, add parameters, then either execute a reader and map each row into a Country or
 * CountryLookupDto, or execute a scalar and convert it. Single lookups go through
 * master.fn_country_* functions. Paging, counting and filtering build SQL text over master.country
 * at runtime, with every user value bound as an ILIKE parameter. Writes run one function call
 * inside a transaction that is committed before returning and rolled back in the catch block when
 * one exists.
 */
using System.Text;
using Microsoft.Extensions.Logging;
using Npgsql;
using Norrorix.Application.Dtos.Master.Country;
using Norrorix.Application.Interfaces.Masters;
using Norrorix.Core.Entities.Masters;
using Norrorix.DataAccess.DBConnections;
using Norrorix.Utilities.Helper;

namespace Norrorix.DataAccess.Repository.Master;

/// <summary>
/// Every method works on the same db instance, setting its command text and parameters each time
/// and then executing on it.
/// </summary>
public class CountryRepository : ICountryRepository
{
    /// <summary>
    /// Connection wrapper that holds the command text, parameters, data reader and transaction used
    /// by every method below.
    /// </summary>
    private readonly PostgreSQL db;
    private readonly ILogger<ICountryRepository> _logger;

    public CountryRepository(ILogger<ICountryRepository> logger, PostgreSQL dbConnection)
    {
        _logger = logger;
        db = dbConnection;
    }

    /// <summary>
    /// Returns every row produced by master.fn_country_get_all, mapped to Country. An empty result
    /// gives an empty list, never null.
    /// </summary>
    public async Task<List<Country>> GetAllAsync()
    {
        List<Country> result = new List<Country>();
        try
        {
            await db.OpenAsync().ConfigureAwait(false);

            db.CommandText = "SELECT country_code, country_name, is_active, created_by, created_datetime, modified_by, modified_datetime FROM master.fn_country_get_all()";
            await db.ExecuteReaderAsync().ConfigureAwait(false);

            // The reader is taken from the wrapper after ExecuteReaderAsync and cast to
            // NpgsqlDataReader. The using block disposes it when mapping ends.
            using (NpgsqlDataReader dr = db.DBReader as NpgsqlDataReader)
            {
                // HasRows guards the loop, so a result with no rows skips mapping and leaves the
                // list empty.
                if (dr.HasRows)
                {
                    while (await dr.ReadAsync().ConfigureAwait(false))
                    {
                        Country item = new Country();
                        // Each column is converted through the NullTo* helpers rather than cast
                        // directly from the raw reader value.
                        item.Code = dr["country_code"].NullToString();
                        item.Name = dr["country_name"].NullToString();
                        item.Status = dr["is_active"].NullToBool();
                        item.CreatedBy = dr["created_by"].NullToString();
                        item.CreatedDate = dr["created_datetime"].NullToDateTime();
                        item.ModifiedBy = dr["modified_by"].NullToString();
                        item.ModifiedDate = dr["modified_datetime"].NullToDateTime();

                        result.Add(item);
                    }
                }

                // The reader is closed explicitly while still open, because Npgsql allows only one
                // open reader per connection and the wrapper is reused by the next command.
                if (!dr.IsClosed)
                {
                    await dr.CloseAsync().ConfigureAwait(false);
                }
            }

            return result;
        }
        catch
        {
            // The catch only rethrows with throw;, which keeps the original exception and stack
            // trace for the caller.
            throw;
        }
    }

    /// <summary>
    /// Returns one page of master.country rows, filtered by partial, case-insensitive code and name
    /// matches. page is 1-based: page 3 with pageSize 20 gives OFFSET (3 - 1) * 20 = 40 and LIMIT
    /// 20, which is rows 41 to 60 in sort order.
    /// </summary>
    public async Task<IEnumerable<Country>> GetPagedAsync(int page, int pageSize, string sortBy, string sortDir, string code, string name)
    {
        List<Country> countries = new();
        await db.OpenAsync().ConfigureAwait(false);

        // Build dynamic WHERE clause safely
        List<string> filters = new();
        // A blank or whitespace code adds no filter. Otherwise the value is wrapped in %
        // wildcards, so "in" matches "IN" and "FIN", because ILIKE ignores case.
        if (!string.IsNullOrWhiteSpace(code))
        {
            filters.Add("country_code ILIKE @code");
            db.AddParameter("@code", "%" + code + "%");
        }
        if (!string.IsNullOrWhiteSpace(name))
        {
            filters.Add("country_name ILIKE @name");
            db.AddParameter("@name", "%" + name + "%");
        }

        StringBuilder sql = new StringBuilder("SELECT country_code, country_name, is_active, created_by, created_datetime, modified_by, modified_datetime FROM master.country");
        // With no filters the query covers every row. With both filters, the two conditions are
        // joined with AND.
        if (filters.Count > 0) sql.Append(" WHERE " + string.Join(" AND ", filters));

        // Whitelist sortable columns (prevents SQL injection)
        HashSet<string> allowedSortColumns = new(StringComparer.OrdinalIgnoreCase)
            { "country_code","country_name","is_active","created_by","created_datetime","modified_by","modified_datetime" };

        // Column names cannot be bound as parameters, so sortBy is interpolated only after it
        // matches the set case-insensitively. Null, blank or unknown values fall back to
        // country_code.
        if (string.IsNullOrWhiteSpace(sortBy) || !allowedSortColumns.Contains(sortBy))
            sortBy = "country_code"; // default

        // Only "desc", in any letter case, gives DESC. Null, empty or any other value becomes ASC.
        sortDir = (sortDir?.ToLower() == "desc") ? "DESC" : "ASC";
        sql.Append($" ORDER BY {sortBy} {sortDir}");

        // Pagination
        sql.Append(" LIMIT @pageSize OFFSET @offset");

        db.CommandText = sql.ToString();
        db.AddParameter("@pageSize", pageSize);
        // The offset is computed in C#: page 1 gives 0, and page 2 with pageSize 25 gives 25.
        db.AddParameter("@offset", (page - 1) * pageSize);

        await db.ExecuteReaderAsync().ConfigureAwait(false);

        // Row mapping is identical to GetAllAsync, so both return the same Country shape.
        using (NpgsqlDataReader dr = db.DBReader as NpgsqlDataReader)
        {
            if (dr.HasRows)
            {
                while (await dr.ReadAsync().ConfigureAwait(false))
                {
                    Country item = new Country();
                    item.Code = dr["country_code"].NullToString();
                    item.Name = dr["country_name"].NullToString();
                    item.Status = dr["is_active"].NullToBool();
                    item.CreatedBy = dr["created_by"].NullToString();
                    item.CreatedDate = dr["created_datetime"].NullToDateTime();
                    item.ModifiedBy = dr["modified_by"].NullToString();
                    item.ModifiedDate = dr["modified_datetime"].NullToDateTime();

                    countries.Add(item);
                }
            }

            if (!dr.IsClosed)
            {
                await dr.CloseAsync().ConfigureAwait(false);
            }
        }

        return countries;
    }

    /// <summary>
    /// Counts master.country rows matching the same code and name filters as GetPagedAsync, so the
    /// total lines up with the pages it returns. PostgreSQL returns COUNT(*) as a 64-bit value, and
    /// Convert.ToInt32 narrows it, throwing an OverflowException above int.MaxValue.
    /// </summary>
    public async Task<int> GetCountAsync(string code, string name)
    {
        try
        {
            await db.OpenAsync().ConfigureAwait(false);

            // Build dynamic WHERE clause safely
            List<string> filters = new();
            if (!string.IsNullOrWhiteSpace(code))
            {
                filters.Add("country_code ILIKE @code");
                db.AddParameter("@code", "%" + code + "%");
            }
            if (!string.IsNullOrWhiteSpace(name))
            {
                filters.Add("country_name ILIKE @name");
                db.AddParameter("@name", "%" + name + "%");
            }

            StringBuilder sql = new StringBuilder("SELECT COUNT(*) FROM master.country");
            if (filters.Count > 0) sql.Append(" WHERE " + string.Join(" AND ", filters));

            db.CommandText = sql.ToString();
            return Convert.ToInt32(await db.ExecuteScalarAsync());
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Returns master.country rows whose is_active equals isActive, narrowed by an AND-ed ILIKE
    /// substring match for each non-blank text argument. The status condition is always in the
    /// WHERE clause, so active and inactive rows never come back together.
    /// </summary>
    public async Task<List<Country>> GetlFilters(bool isActive, string code, string name, string createdBy, string createdDatetime, string modifiedBy, string modifiedDatetime)
    {
        List<Country> result = new List<Country>();
        StringBuilder sb = new StringBuilder();
        try
        {
            // The fixed is_active condition lets every later filter start with " AND " without
            // checking whether a WHERE already exists.
            sb.Append("SELECT * FROM master.country WHERE is_active = @p_is_active");
            db.AddParameter("@p_is_active", isActive);

            if (!string.IsNullOrWhiteSpace(code))
            {
                sb.Append(" AND country_code ILIKE @p_code");
                db.AddParameter("@p_code", "%" + code + "%");
            }

            if (!string.IsNullOrWhiteSpace(name))
            {
                sb.Append(" AND country_name ILIKE @p_name");
                db.AddParameter("@p_name", "%" + name + "%");
            }

            if (!string.IsNullOrWhiteSpace(createdBy))
            {
                sb.Append(" AND created_by ILIKE @p_created_by");
                db.AddParameter("@p_created_by", "%" + createdBy + "%");
            }

            if (!string.IsNullOrWhiteSpace(modifiedBy))
            {
                sb.Append(" AND modified_by ILIKE @p_modified_by");
                db.AddParameter("@p_modified_by", "%" + modifiedBy + "%");
            }

            // Timestamps are matched as text formatted 'DD-Mon-YYYY HH24:MI:SS'. Any fragment of
            // that formatted text, such as a month abbreviation or a time of day, matches rows
            // whose value contains it.
            if (!string.IsNullOrWhiteSpace(createdDatetime))
            {
                sb.Append(" AND TO_CHAR(created_datetime, 'DD-Mon-YYYY HH24:MI:SS')::TEXT ILIKE @p_created_datetime");
                db.AddParameter("@p_created_datetime", "%" + createdDatetime + "%");
            }

            if (!string.IsNullOrWhiteSpace(modifiedDatetime))
            {
                sb.Append(" AND TO_CHAR(modified_datetime, 'DD-Mon-YYYY HH24:MI:SS')::TEXT ILIKE @p_modified_datetime");
                db.AddParameter("@p_modified_datetime", "%" + modifiedDatetime + "%");
            }

            // Here the SQL and parameters are assembled before the connection opens.
            // CommandType.Text marks the built string as plain SQL.
            await db.OpenAsync().ConfigureAwait(false);

            db.CommandText = sb.ToString();
            db.CommandType = System.Data.CommandType.Text;

            await db.ExecuteReaderAsync().ConfigureAwait(false);

            using (NpgsqlDataReader dr = db.DBReader as NpgsqlDataReader)
            {
                if (dr.HasRows)
                {
                    while (await dr.ReadAsync().ConfigureAwait(false))
                    {
                        Country item = new Country();
                        item.Code = dr["country_code"].NullToString();
                        item.Name = dr["country_name"].NullToString();
                        item.Status = dr["is_active"].NullToBool();
                        item.CreatedBy = dr["created_by"].NullToString();
                        item.CreatedDate = dr["created_datetime"].NullToDateTime();
                        item.ModifiedBy = dr["modified_by"].NullToString();
                        item.ModifiedDate = dr["modified_datetime"].NullToDateTime();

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
    /// Returns code and name pairs from master.fn_country_lookup for the given status flag. Only
    /// those two columns are copied into each CountryLookupDto.
    /// </summary>
    public async Task<List<CountryLookupDto>> GetLookupItemsAsync(bool status)
    {
        List<CountryLookupDto> result = new List<CountryLookupDto>();
        try
        {
            await db.OpenAsync().ConfigureAwait(false);

            db.CommandText = "SELECT country_code, country_name, is_active FROM master.fn_country_lookup(@p_status)";
            db.AddParameter("@p_status",status);
            db.CommandType = System.Data.CommandType.Text;

            await db.ExecuteReaderAsync().ConfigureAwait(false);

            using (NpgsqlDataReader dr = db.DBReader as NpgsqlDataReader)
            {
                if (dr.HasRows)
                {
                    while (await dr.ReadAsync().ConfigureAwait(false))
                    {
                        CountryLookupDto item = new CountryLookupDto();
                        item.Code = dr["country_code"].NullToString();
                        item.Name = dr["country_name"].NullToString();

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
    /// Returns the row from master.fn_country_get_by_code, or null when the function yields no
    /// rows, so callers must handle null.
    /// </summary>
    public async Task<Country> GetByCodeAsync(string countryCode)
    {
        Country result=null;
        try
        {
            await db.OpenAsync().ConfigureAwait(false);

            db.CommandText = "SELECT country_code, country_name, is_active, created_by, created_datetime, modified_by, modified_datetime FROM master.fn_country_get_by_code(@p_code)";
            db.AddParameter("@p_code", countryCode);

            await db.ExecuteReaderAsync().ConfigureAwait(false);

            using (NpgsqlDataReader dr = db.DBReader as NpgsqlDataReader)
            {
                if (dr.HasRows)
                {
                    result = new Country();
                    // Only one ReadAsync is issued, so if the function returned several rows, only
                    // the first is mapped.
                    await dr.ReadAsync().ConfigureAwait(false);
                    result.Code = dr["country_code"].NullToString();
                    result.Name = dr["country_name"].NullToString();
                    result.Status = dr["is_active"].NullToBool();
                    result.CreatedBy = dr["created_by"].NullToString();
                    result.CreatedDate = dr["created_datetime"].NullToDateTime();
                    result.ModifiedBy = dr["modified_by"].NullToString();
                    result.ModifiedDate = dr["modified_datetime"].NullToDateTime();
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
    /// Takes the first column of the first row from master.fn_country_check_code_exists and
    /// converts it with NullToBool.
    /// </summary>
    public async Task<bool> CheckCodeExistsAsync(string countryCode)
    {
        try
        {
            await db.OpenAsync().ConfigureAwait(false);

            db.CommandText = "SELECT * FROM master.fn_country_check_code_exists(@p_code)";
            db.AddParameter("@p_code", countryCode);

            return (await db.ExecuteScalarAsync().ConfigureAwait(false)).NullToBool();
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Creates a country through master.fn_country_create inside a transaction and returns the
    /// function's scalar result as an int. CreatedBy is passed as the acting user.
    /// </summary>
    public async Task<int> InsertAsync(Country data, Guid clientId)
    {
        try
        {
            int result = 0;
            await db.OpenAsync().ConfigureAwait(false);
            await db.BeginTransactionAsync().ConfigureAwait(false);

            db.CommandText = "SELECT master.fn_country_create(@p_code, @p_name, @p_is_active, @p_current_user)";
            // StringToDBNull and BoolToDbNull convert each entity value into the value bound to
            // the function's parameter.
            db.AddParameter("@p_code", data.Code.StringToDBNull());
            db.AddParameter("@p_name", data.Name.StringToDBNull());
            db.AddParameter("@p_is_active", data.Status.BoolToDbNull());
            db.AddParameter("@p_current_user", data.CreatedBy.StringToDBNull());

            // The scalar is read before the commit. If this call throws, the catch rolls back the
            // open transaction and rethrows, so nothing is committed.
            result = Convert.ToInt32(await db.ExecuteScalarAsync().ConfigureAwait(false));

            await db.CommitTransactionAsync().ConfigureAwait(false);
            return result;
        }
        catch
        {
            // The null check skips the rollback when the failure happened before a transaction
            // began, for example when OpenAsync itself threw.
            if (db.DBTransaction != null)
            {
                await db.DBTransaction.RollbackAsync();
            }
            throw;
        }
    }

    /// <summary>
    /// Same shape as InsertAsync, but calls master.fn_country_update with Code, Name and Status,
    /// passing ModifiedBy as the acting user.
    /// </summary>
    public async Task<int> UpdateAsync(Country data, Guid clientId)
    {
        try
        {
            int result = 0;
            await db.OpenAsync().ConfigureAwait(false);
            await db.BeginTransactionAsync().ConfigureAwait(false);

            db.CommandText = "SELECT master.fn_country_update(@p_code, @p_name, @p_is_active, @p_current_user)";
            db.AddParameter("@p_code", data.Code.StringToDBNull());
            db.AddParameter("@p_name", data.Name.StringToDBNull());
            db.AddParameter("@p_is_active", data.Status.BoolToDbNull());
            db.AddParameter("@p_current_user", data.ModifiedBy.StringToDBNull());

            result= Convert.ToInt32(await db.ExecuteScalarAsync().ConfigureAwait(false));

            await db.CommitTransactionAsync().ConfigureAwait(false);
            return result;
        }
        catch
        {
            if (db.DBTransaction != null)
            {
                await db.RollbackAsync();
            }
            throw;
        }
    }

    /// <summary>
    /// Calls master.fn_country_delete with only data.Code, bound directly without StringToDBNull.
    /// No other field of data is read.
    /// </summary>
    public async Task<int> DeleteAsync(Country data, Guid clientId)
    {
        try
        {
            int result = 0;
            await db.OpenAsync().ConfigureAwait(false);
            await db.BeginTransactionAsync().ConfigureAwait(false);

            db.CommandText = "SELECT master.fn_country_delete(@p_code)";
            db.AddParameter("@p_code", data.Code);

            // The function's scalar result is converted to int and returned after the commit
            // succeeds.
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
