/*
 * Reads and writes province records in PostgreSQL through one shared `PostgreSQL` wrapper, turning
 * result rows into province list, detail and lookup DTOs. Every method follows the same path: open
 * the wrapper, set its command text, add parameters, execute, then read rows or a single scalar.
 * Some reads call `master.fn_province_*` database functions. Others build SELECT text against
 * `master.province` joined to `master.country`, adding optional filters as parameterised equality
 * or ILIKE clauses. Writes call the create, update and delete functions inside a transaction that
 * is committed on success and rolled back on failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Norrorix.Application.Interfaces.Masters;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using Npgsql;
using Norrorix.Core.Entities.Masters;
using Norrorix.DataAccess.DBConnections;
using Norrorix.Application.Dtos.Master.Province;
using System.Data.Common;
using Norrorix.Utilities.Helper;
using Norrorix.Application.Dtos.Master.City;

namespace Norrorix.DataAccess.Repository.Master
{
    public class ProvinceRepository : IProvinceRepository
    {
        /// <summary>
        /// Every method shares this one object and writes its own `CommandText` onto it, so
        /// concurrent calls on the same repository instance would overwrite each other's command.
        /// </summary>
        private readonly PostgreSQL db;

        private readonly ILogger<IProvinceRepository> _logger;
        public ProvinceRepository(ILogger<IProvinceRepository> logger, PostgreSQL dbConnection)
        {
            _logger = logger;
            db = dbConnection;
        }


        /// <summary>
        /// Returns every row produced by `master.fn_province_get_all`, with no filtering or paging.
        /// An empty result set yields an empty list, not null.
        /// </summary>
        public async Task<List<ProvinceListDto>> GetAllAsync()
        {
            var result = new List<ProvinceListDto>();
            try
            {
                await db.OpenAsync().ConfigureAwait(false);

                db.CommandText = @"SELECT province_id, province_name, is_active, created_by, created_datetime, modified_by, modified_datetime, country_code, country_name
                                        FROM master.fn_province_get_all()";
                await db.ExecuteReaderAsync().ConfigureAwait(false);
                // The `as` cast yields null when `DBReader` is not an `NpgsqlDataReader`, and the
                // `HasRows` check below would then throw. The wrapper must hand back an Npgsql
                // reader here and in every other reading method.
                using (NpgsqlDataReader dr = db.DBReader as NpgsqlDataReader)
                {
                    if (dr.HasRows)
                    {
                        while (await dr.ReadAsync().ConfigureAwait(false))
                        {
                            var provinceItem = new ProvinceListDto();
                            // Each column goes through `ConvertHelper` so database nulls become
                            // defaults. For the flag and the timestamps, the second argument
                            // (`false` or `DateTime.MinValue`) is the fallback given to the
                            // helper.
                            provinceItem.Id = ConvertHelper.NullToInt(dr["province_id"]);
                            provinceItem.Name = ConvertHelper.NullToString(dr["province_name"]);
                            provinceItem.Status = ConvertHelper.NullToBool(dr["is_active"], false);
                            provinceItem.CountryCode = ConvertHelper.NullToString(dr["country_code"]);
                            provinceItem.CountryName = ConvertHelper.NullToString(dr["country_name"]);
                            provinceItem.CreatedBy = ConvertHelper.NullToString(dr["created_by"]);
                            provinceItem.CreatedDate = ConvertHelper.NullToDateTime(dr["created_datetime"], DateTime.MinValue);
                            provinceItem.ModifiedBy = ConvertHelper.NullToString(dr["modified_by"]);
                            provinceItem.ModifiedDate = ConvertHelper.NullToDateTime(dr["modified_datetime"], DateTime.MinValue);
                            result.Add(provinceItem);
                        }
                    }
                    // Closes the reader explicitly before the using block disposes it; the
                    // `IsClosed` check avoids a second close.
                    if (!dr.IsClosed)
                    {
                        await dr.CloseAsync().ConfigureAwait(false);
                    }
                }
                return result;
            }
            catch
            {
                // A bare `throw` rethrows the original exception with its stack trace intact.
                // Nothing is logged or wrapped on the way out.
                throw;
            }
        }

        /// <summary>
        /// Returns one page of provinces joined to their country, with optional filters, sort
        /// column and direction. `page` is 1-based, so page 3 with `pageSize` 20 skips 40 rows and
        /// returns at most 20. `GetCountAsync` applies the same filters, so its total can be paired
        /// with these pages.
        /// </summary>
        public async Task<IEnumerable<ProvinceListDto>> GetPagedAsync(int page, int pageSize, string? sortBy, string? sortDir, int? id, string? name, bool? status, string? countryCode, string? countryName)
        {
            var provinces = new List<ProvinceListDto>();

            await db.OpenAsync().ConfigureAwait(false);

            // Each supplied filter adds one clause and one parameter. The clauses are later joined
            // with AND, so a row must match every supplied filter. A null or blank value adds
            // nothing.
            var whereClauses = new List<string>();
            if (id.HasValue)
            {
                whereClauses.Add("province_id = @id");
                db.AddParameter("@id", id);
            }
            if (!string.IsNullOrWhiteSpace(name))
            {
                whereClauses.Add("province_name ILIKE @name");
                // Wrapping the value in `%` makes ILIKE a case-insensitive substring match. For
                // example, `name` "ont" becomes "%ont%" and matches any province name containing
                // "ont" in any case.
                db.AddParameter("@name", "%" + name + "%");
            }
            if (status.HasValue)
            {
                whereClauses.Add("p.is_active = @status");
                db.AddParameter("@status", status);
            }
            if (!string.IsNullOrWhiteSpace(countryCode))
            {
                whereClauses.Add("c.country_code ILIKE @countryCode");
                db.AddParameter("@countryCode", "%" + countryCode + "%");
            }
            if (!string.IsNullOrWhiteSpace(countryName))
            {
                whereClauses.Add("c.country_name ILIKE @countryName");
                db.AddParameter("@countryName", "%" + countryName + "%");
            }

            // The inner join means a province whose `country_code` has no row in `master.country`
            // never appears in the results.
            var sqlBuilder = new StringBuilder("SELECT p.province_id, p.province_name, p.is_active, c.country_code, c.country_name, p.created_by, p.created_datetime, p.modified_by, p.modified_datetime " +
                            "FROM master.province p " +
                            "INNER JOIN master.country c ON p.country_code = c.country_code");

            // With no filters the WHERE keyword is left out entirely, since joining an empty list
            // would leave a bare WHERE.
            if (whereClauses.Count > 0)
            {
                sqlBuilder.Append(" WHERE " + string.Join(" AND ", whereClauses));
            }

            // Validate sortBy
            var validColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
              {
                "province_id", "province_name", "is_active", "country_code", "country_name",
                "created_by", "created_datetime", "modified_by", "modified_datetime"
              };
            // The sort column is written into the SQL text rather than passed as a parameter, so
            // only names in this set can reach it. Matching ignores case: "Country_Name" passes
            // and is used as given, while "name" or null falls back to `province_id`.
            if (string.IsNullOrWhiteSpace(sortBy) || !validColumns.Contains(sortBy))
            {
                sortBy = "province_id"; // default to province_id if invalid
            }

            // Append sorting
            sortDir = sortDir?.ToLower() == "desc" ? "DESC" : "ASC";
            // `sortDir` becomes DESC only when it equals "desc" in any case; null, "descending" or
            // anything else gives ASC. PostgreSQL resolves a bare ORDER BY name against the
            // select-list output names first, so `created_by` sorts by `p.created_by`.
            sqlBuilder.Append($" ORDER BY {sortBy} {sortDir}");

            // Pagination
            sqlBuilder.Append(" LIMIT @pageSize OFFSET @offset");

            db.CommandText = sqlBuilder.ToString();
            db.AddParameter("@pageSize", pageSize);
            // The offset is `(page - 1) * pageSize`: page 1 gives 0, and page 4 with size 25 gives
            // 75. A page of 0 or below gives a negative offset, which PostgreSQL rejects with an
            // error.
            db.AddParameter("@offset", (page - 1) * pageSize);

            await db.ExecuteReaderAsync().ConfigureAwait(false);
            using (NpgsqlDataReader dr = db.DBReader as NpgsqlDataReader)
            {
                if (dr.HasRows)
                {
                    while (await dr.ReadAsync().ConfigureAwait(false))
                    {
                        var provinceItem = new ProvinceListDto();
                        provinceItem.Id = ConvertHelper.NullToInt(dr["province_id"]);
                        provinceItem.Name = ConvertHelper.NullToString(dr["province_name"]);
                        provinceItem.Status = ConvertHelper.NullToBool(dr["is_active"], false);
                        provinceItem.CountryCode = ConvertHelper.NullToString(dr["country_code"]);
                        provinceItem.CountryName = ConvertHelper.NullToString(dr["country_name"]);
                        provinceItem.CreatedBy = ConvertHelper.NullToString(dr["created_by"]);
                        provinceItem.CreatedDate = ConvertHelper.NullToDateTime(dr["created_datetime"], DateTime.MinValue);
                        provinceItem.ModifiedBy = ConvertHelper.NullToString(dr["modified_by"]);
                        provinceItem.ModifiedDate = ConvertHelper.NullToDateTime(dr["modified_datetime"], DateTime.MinValue);
                        provinces.Add(provinceItem);
                    }
                }
                if (!dr.IsClosed)
                {
                    await dr.CloseAsync().ConfigureAwait(false);
                }
            }
            return provinces;
        }

        /// <summary>
        /// Counts provinces matching the same five optional filters as `GetPagedAsync`, over the
        /// same province-country join. The total therefore covers exactly the rows that paging
        /// walks through.
        /// </summary>
        public async Task<int> GetCountAsync(int? id, string? name, bool? status, string? countryCode, string? countryName)
        {
            try
            {
                await db.OpenAsync().ConfigureAwait(false);

                var whereClauses = new List<string>();

                if (id.HasValue)
                {
                    whereClauses.Add("p.province_id = @id");
                    db.AddParameter("@id", id);
                }

                if (!string.IsNullOrWhiteSpace(name))
                {
                    whereClauses.Add("p.province_name ILIKE @name");
                    db.AddParameter("@name", "%" + name + "%");
                }

                if (status.HasValue)
                {
                    whereClauses.Add("p.is_active = @status");
                    db.AddParameter("@status", status);
                }

                if (!string.IsNullOrWhiteSpace(countryCode))
                {
                    whereClauses.Add("c.country_code ILIKE @countryCode");
                    db.AddParameter("@countryCode", "%" + countryCode + "%");
                }

                if (!string.IsNullOrWhiteSpace(countryName))
                {
                    whereClauses.Add("c.country_name ILIKE @countryName");
                    db.AddParameter("@countryName", "%" + countryName + "%");
                }

                var sqlBuilder = new StringBuilder("SELECT COUNT(*) FROM master.province p " +
                         "INNER JOIN master.country c ON p.country_code = c.country_code");

                if (whereClauses.Count > 0)
                {
                    sqlBuilder.Append(" WHERE " + string.Join(" AND ", whereClauses));
                }

                db.CommandText = sqlBuilder.ToString();
                // `COUNT(*)` always returns exactly one row, so the scalar is present.
                // `Convert.ToInt32` narrows the bigint count to int.
                return Convert.ToInt32(await db.ExecuteScalarAsync());
            }
            catch
            {
                throw;
            }
        }//METHOD END


        /// <summary>
        /// Returns provinces with the given active flag, narrowed by optional id, name, audit-user
        /// and audit-time filters. Unlike `GetPagedAsync`, the active flag is always applied, and
        /// there is no paging or sorting.
        /// </summary>
        public async Task<List<ProvinceListDto>> GetlFilters(bool isActive, int? id, string name, string createdBy, string createdDatetime,
                                                      string modifiedBy, string modifiedDatetime)
        {
            var result = new List<ProvinceListDto>();
            StringBuilder sb = new StringBuilder();
            try
            {
                //Appending query syntax
                sb.Append("SELECT p.province_id,")
                    .Append("p.province_name,")
                    .Append("p.is_active,")
                    .Append("p.created_by,")
                    .Append("p.created_datetime,")
                    .Append("p.modified_by,")
                    .Append("p.modified_datetime,")
                    .Append("c.country_code,")
                    .Append("c.country_name ")
                    .Append("FROM master.province p ")
                    .Append("INNER JOIN master.country c ON c.country_code = p.country_code ")
                    .Append("WHERE p.is_active = @p_is_active");
                db.AddParameter("@p_is_active", isActive);

                // Each optional filter appends an AND clause after the fixed `is_active`
                // condition. That condition must therefore end the base SELECT text before these
                // clauses are added.
                if (id != null)
                {
                    sb.Append(" AND p.province_id = @p_id");
                    db.AddParameter("@p_id", id);
                }
                if (!string.IsNullOrWhiteSpace(name))
                {
                    sb.Append(" AND p.province_name ILIKE @p_name");
                    db.AddParameter("@p_name", $"%{name}%");
                }
                if (!string.IsNullOrWhiteSpace(createdBy))
                {
                    sb.Append(" AND p.created_by ILIKE @p_created_by");
                    // Audit-user filters are substring matches like the name filter. For example,
                    // "adm" matches any `created_by` value containing "adm" in any case.
                    db.AddParameter("@p_created_by", $"%{createdBy}%");
                }
                if (!string.IsNullOrWhiteSpace(modifiedBy))
                {
                    sb.Append(" AND p.modified_by ILIKE @p_modified_by");
                    db.AddParameter("@p_modified_by", $"%{modifiedBy}%");
                }
                if (!string.IsNullOrWhiteSpace(createdDatetime))
                {
                    // Timestamps are matched as text. `TO_CHAR` renders them as day, abbreviated
                    // month name, year and 24-hour time, so the caller's fragment must follow that
                    // layout; for example, "14:30" matches any timestamp whose time part contains
                    // 14:30.
                    sb.Append(" AND TO_CHAR(p.created_datetime, 'DD-Mon-YYYY HH24:MI:SS')::TEXT ILIKE @p_created_datetime");
                    db.AddParameter("@p_created_datetime", $"%{createdDatetime}%");
                }
                if (!string.IsNullOrWhiteSpace(modifiedDatetime))
                {
                    sb.Append(" AND TO_CHAR(p.modified_datetime, 'DD-Mon-YYYY HH24:MI:SS')::TEXT ILIKE @p_modified_datetime");
                    db.AddParameter("@p_modified_datetime", $"%{modifiedDatetime}%");
                }

                await db.OpenAsync().ConfigureAwait(false);
                db.CommandText = sb.ToString();
                // The command type is set to plain text because the SQL here is built inline, not
                // named as a stored procedure.
                db.CommandType = CommandType.Text;

                await db.ExecuteReaderAsync().ConfigureAwait(false);

                using (NpgsqlDataReader dr = db.DBReader as NpgsqlDataReader)
                {
                    if (dr.HasRows)
                    {
                        while (await dr.ReadAsync().ConfigureAwait(false))
                        {
                            var provinceItem = new ProvinceListDto();
                            provinceItem.Id = ConvertHelper.NullToInt(dr["province_id"]);
                            provinceItem.Name = ConvertHelper.NullToString(dr["province_name"]);
                            provinceItem.Status = ConvertHelper.NullToBool(dr["is_active"], false);
                            provinceItem.CountryCode = ConvertHelper.NullToString(dr["country_code"]);
                            provinceItem.CountryName = ConvertHelper.NullToString(dr["country_name"]);
                            provinceItem.CreatedBy = ConvertHelper.NullToString(dr["created_by"]);
                            provinceItem.CreatedDate = ConvertHelper.NullToDateTime(dr["created_datetime"], DateTime.MinValue);
                            provinceItem.ModifiedBy = ConvertHelper.NullToString(dr["modified_by"]);
                            provinceItem.ModifiedDate = ConvertHelper.NullToDateTime(dr["modified_datetime"], DateTime.MinValue);
                            result.Add(provinceItem);
                        }//WHILE END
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
        } //METHOD END


        /// <summary>
        /// Returns one province with its country details from `master.fn_province_get_by_id`, or
        /// null when the function returns no rows.
        /// </summary>
        public async Task<ProvinceDetailDto?> GetByIdAsync(int provinceId)
        {
            ProvinceDetailDto? result = null;

            try
            {
                await db.OpenAsync().ConfigureAwait(false);

                db.CommandText = @"SELECT province_id, province_name, is_active, created_by, created_datetime, modified_by, modified_datetime, 
                                            country_code, country_name, country_status, country_created_by, country_created_datetime,
                                            country_modified_by, country_modified_datetime
                                             FROM master.fn_province_get_by_id(@p_id)";

                db.AddParameter("@p_id", provinceId);

                await db.ExecuteReaderAsync().ConfigureAwait(false);

                using (NpgsqlDataReader dr = db.DBReader as NpgsqlDataReader)
                {
                    if (dr.HasRows)
                    {
                        result = new ProvinceDetailDto();
                        // Only the first row is read; any further rows from the function are
                        // ignored.
                        await dr.ReadAsync().ConfigureAwait(false);
                        result.Id = ConvertHelper.NullToInt(dr["province_id"]);
                        result.Name = ConvertHelper.NullToString(dr["province_name"]);
                        result.Status = ConvertHelper.NullToBool(dr["is_active"], false);
                        result.CreatedBy = ConvertHelper.NullToString(dr["created_by"]);
                        result.CreatedDate = ConvertHelper.NullToDateTime(dr["created_datetime"], DateTime.MinValue);
                        result.ModifiedBy = ConvertHelper.NullToString(dr["modified_by"]);
                        result.ModifiedDate = ConvertHelper.NullToDateTime(dr["modified_datetime"], DateTime.MinValue);
                        // Country fields are written into `result.Country`, which this method
                        // never creates, so `ProvinceDetailDto` must supply that object.
                        result.Country.Code = ConvertHelper.NullToString(dr["country_code"]);
                        result.Country.Name = ConvertHelper.NullToString(dr["country_name"]);
                        result.Country.Status = ConvertHelper.NullToBool(dr["country_status"], false);
                        result.Country.CreatedBy = ConvertHelper.NullToString(dr["country_created_by"]);
                        result.Country.CreatedDate = ConvertHelper.NullToDateTime(dr["country_created_datetime"], DateTime.MinValue);
                        result.Country.ModifiedBy = ConvertHelper.NullToString(dr["country_modified_by"]);
                        result.Country.ModifiedDate = ConvertHelper.NullToDateTime(dr["country_modified_datetime"], DateTime.MinValue);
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
        }//METOHD END


        /// <summary>
        /// Asks `master.fn_province_check_id_exists` about the id and converts its single value to
        /// bool, with `false` as the helper's fallback.
        /// </summary>
        public async Task<bool> CheckIdExistsAsync(int provinceId)
        {
            try
            {
                await db.OpenAsync().ConfigureAwait(false);
                db.CommandText = "SELECT * FROM master.fn_province_check_id_exists(@p_id)";
                db.AddParameter("@p_id", provinceId);
                return ConvertHelper.NullToBool(await db.ExecuteScalarAsync().ConfigureAwait(false), false);
            }
            catch
            {
                throw;
            }
        }//METHOD END 


        /// <summary>
        /// Returns id and name pairs from `master.fn_province_lookup`, filtered by status and,
        /// optionally, by country code. The code goes through `StringToDBNull` before being sent.
        /// </summary>
        public async Task<List<ProvinceLookupDto>> GetLookupItemsAsync(bool status, string? countrycode = null)
        {
            List<ProvinceLookupDto> result = new List<ProvinceLookupDto>();

            try
            {
                await db.OpenAsync().ConfigureAwait(false);

                db.CommandText = "SELECT province_id, province_name FROM master.fn_province_lookup(@p_status, @p_country_code);";
                db.AddParameter("@p_status", status);
                db.AddParameter("@p_country_code", ConvertHelper.StringToDBNull(countrycode, false));
                db.CommandType = CommandType.Text;

                await db.ExecuteReaderAsync().ConfigureAwait(false);

                using (NpgsqlDataReader dr = db.DBReader as NpgsqlDataReader)
                {
                    if (dr.HasRows)
                    {
                        while (await dr.ReadAsync().ConfigureAwait(false))
                        {
                            var provinceLookupItem = new ProvinceLookupDto();
                            provinceLookupItem.Id = ConvertHelper.NullToInt(dr["province_id"]);
                            provinceLookupItem.Name = ConvertHelper.NullToString(dr["province_name"]);
                            result.Add(provinceLookupItem);
                        }//WHILE END
                    }//IF END 
                    if (!dr.IsClosed)
                    {
                        await dr.CloseAsync().ConfigureAwait(false);
                    }
                }//USING END

                return result;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Creates a province through `master.fn_province_create` inside a transaction and returns
        /// the function's scalar result as int. `data.CreatedBy` is recorded as the acting user.
        /// </summary>
        public async Task<int> InsertAsync(Province data, Guid clientId)
        {
            try
            {
                int result = 0;
                await db.OpenAsync().ConfigureAwait(false);
                // The transaction begins before the command runs, so a failure between execute and
                // commit can be undone in the catch block.
                await db.BeginTransactionAsync().ConfigureAwait(false);
                db.CommandText = "SELECT master.fn_province_create(@p_id, @p_name, @p_is_active, @p_country_code, @p_current_user)";
                db.AddParameter("@p_id", ConvertHelper.IntToDBNull(data.Id));
                db.AddParameter("@p_name", ConvertHelper.StringToDBNull(data.Name));
                db.AddParameter("@p_is_active", ConvertHelper.BoolToDbNull(data.Status));
                db.AddParameter("@p_country_code", ConvertHelper.StringToDBNull(data.CountryCode)); 
                // `CreatedBy` fills the current-user slot here; `UpdateAsync` sends `ModifiedBy`
                // in the same position.
                db.AddParameter("@p_current_user", ConvertHelper.StringToDBNull(data.CreatedBy));

                // `Convert.ToInt32` maps a null scalar to 0. A database null value would throw
                // instead, sending control to the rollback.
                result = Convert.ToInt32(await db.ExecuteScalarAsync().ConfigureAwait(false));
                await db.CommitTransactionAsync().ConfigureAwait(false);
                return result;
            }
            catch
            {
                // If `OpenAsync` or `BeginTransactionAsync` threw, there may be no transaction to
                // undo. Otherwise the write is rolled back before the exception is rethrown.
                if (db.DBTransaction != null)
                {
                    await db.DBTransaction.RollbackAsync();
                }
                throw;
            }
        }//METHOD END


        /// <summary>
        /// Updates a province through `master.fn_province_update`, using the same open, begin,
        /// execute, commit and rollback flow as `InsertAsync`. The returned int is the function's
        /// scalar result.
        /// </summary>
        public async Task<int> UpdateAsync(Province data, Guid clientId)
        {
            try
            {
                int result = 0;
                await db.OpenAsync().ConfigureAwait(false);
                await db.BeginTransactionAsync().ConfigureAwait(false);

                db.CommandText = "SELECT master.fn_province_update(@p_id, @p_name, @p_is_active, @p_country_code,  @p_current_user)";
                db.AddParameter("@p_id", ConvertHelper.IntToDBNull(data.Id));
                db.AddParameter("@p_name", ConvertHelper.StringToDBNull(data.Name));
                db.AddParameter("@p_is_active", ConvertHelper.BoolToDbNull(data.Status));
                db.AddParameter("@p_country_code", ConvertHelper.StringToDBNull(data.CountryCode));
                db.AddParameter("@p_current_user", ConvertHelper.StringToDBNull(data.ModifiedBy));

                result = Convert.ToInt32(await db.ExecuteScalarAsync().ConfigureAwait(false));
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
        }//METHOD END


        /// <summary>
        /// Deletes the province identified by `data.Id` through `master.fn_province_delete`; no
        /// other field of `data` is read. It uses the same transaction flow as the insert and
        /// update, and returns the function's scalar converted to int.
        /// </summary>
        public async Task<int> DeleteAsync(Province data, Guid clientId)
        {
            try
            {
                int result = 0;
                await db.OpenAsync().ConfigureAwait(false);
                await db.BeginTransactionAsync().ConfigureAwait(false);

                db.CommandText = "SELECT master.fn_province_delete(@p_id)";
                db.AddParameter("@p_id", data.Id);

                result = Convert.ToInt32(await db.ExecuteScalarAsync().ConfigureAwait(false));
                await db.CommitTransactionAsync().ConfigureAwait(false);
                return result;
            }
            catch
            {
                if (db.DBTransaction != null)
                {
                    // The rollback runs before the exception is rethrown, so no partial delete is
                    // left committed.
                    await db.RollbackAsync().ConfigureAwait(false);
                }
                throw;
            }
        }//METHOD END
    }
}
