/*
 * Reads and writes city rows in PostgreSQL through one injected PostgreSQL wrapper. Every method
 * opens the wrapper, sets CommandText and adds any parameters, then either reads rows from its
 * DBReader cast to NpgsqlDataReader or takes a single scalar. Most reads call master schema
 * functions, while paging and counting build a join of master.city and master.province with
 * optional filters. Writes wrap one function call in a transaction and roll back on failure.
 * GetPagedAsync and GetCountAsync take the same filters so that a page and its total agree.
 */
using Norrorix.Application.Dtos.Master.City;
using Norrorix.Application.Interfaces.Masters;
using Norrorix.Core.Entities.Masters;
using Norrorix.DataAccess.DBConnections;
using Microsoft.Extensions.Logging;
using Npgsql;
using Norrorix.Utilities.Helper;
using System.Data;
using System.Text;

namespace Norrorix.DataAccess.Repository.Master
{
    public class CityRepository : ICityRepository
    {
        /// <summary>
        /// Calls must not overlap on one repository instance, because each call sets CommandText
        /// and parameters on this shared wrapper.
        /// </summary>
        private readonly PostgreSQL db;
        private readonly ILogger<IProvinceRepository> _logger;

        public CityRepository(ILogger<IProvinceRepository> logger, PostgreSQL dbConnection)
        {
            _logger = logger;
            db = dbConnection;
        }

        /// <summary>
        /// Returns every row that master.fn_city_get_all yields, mapped column by column. When the
        /// reader has no rows, the result is an empty list rather than null.
        /// </summary>
        public async Task<List<CityListDto>> GetAllAsync()
        {
            List<CityListDto> result = new List<CityListDto>();

            try
            {
                await db.OpenAsync().ConfigureAwait(false);
                db.CommandText = "SELECT city_id, city_name, is_active, province_id, province_name, created_by, created_datetime, modified_by, modified_datetime FROM master.fn_city_get_all()";

                await db.ExecuteReaderAsync().ConfigureAwait(false);

                using (var dr = db.DBReader as NpgsqlDataReader)
                {
                    if (dr is not null && dr.HasRows)
                    {
                        while (await dr.ReadAsync().ConfigureAwait(false))
                        {
                            var data = new CityListDto();

                            data.Id = ConvertHelper.NullToInt(dr["city_id"]);
                            data.Name = ConvertHelper.NullToString(dr["city_name"]);
                            data.Status = ConvertHelper.NullToBool(dr["is_active"]);
                            data.ProvinceId = ConvertHelper.NullToInt(dr["province_id"]);
                            data.ProvinceName = ConvertHelper.NullToString(dr["province_name"]);
                            data.CreatedBy = ConvertHelper.NullToString(dr["created_by"]);
                            data.CreatedDate = ConvertHelper.NullToDateTime(dr["created_datetime"]);
                            data.ModifiedBy = ConvertHelper.NullToString(dr["modified_by"]);
                            data.ModifiedDate = ConvertHelper.NullToDateTime(dr["modified_datetime"]);
                            result.Add(data);
                        }
                    }

                    // Npgsql allows one open reader per connection, so the reader is closed before
                    // the wrapper runs another command. Disposal at the end of the using block
                    // would also close it.
                    if (!dr!.IsClosed)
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
        /// Page is 1-based: page 3 with pageSize 20 skips 40 rows and returns rows 41 to 60 of the
        /// filtered, sorted join. Filters left null or blank are not applied, so with none supplied
        /// it pages over all cities.
        /// </summary>
        public async Task<IEnumerable<CityListDto>> GetPagedAsync(
            int page,
            int pageSize,
            string? sortBy,
            string? sortDir,
            int? id,
            string? name,
            bool? status,
            int? provinceId,
            string? provinceName)
        {
            var cities = new List<CityListDto>();

            await db.OpenAsync().ConfigureAwait(false);

            // Each supplied filter adds one condition and binds its value as a parameter, so
            // caller text never enters the SQL string. The conditions are joined with AND.
            var conditions = new List<string>();

            if (id.HasValue)
            {
                conditions.Add("c.city_id = @id");
                db.AddParameter("@id", id);
            }

            if (!string.IsNullOrWhiteSpace(name))
            {
                conditions.Add("c.city_name ILIKE @name");
                // Wrapping the text in % gives a substring match, and ILIKE ignores case: name
                // "ar" becomes "%ar%" and matches any city name containing "ar" or "AR". A % or _
                // in the caller's text also acts as a wildcard.
                db.AddParameter("@name", "%" + name + "%");
            }

            if (status.HasValue)
            {
                conditions.Add("c.is_active = @status");
                db.AddParameter("@status", status);
            }

            if (provinceId.HasValue)
            {
                conditions.Add("p.province_id = @provinceId");
                db.AddParameter("@provinceId", provinceId);
            }

            if (!string.IsNullOrWhiteSpace(provinceName))
            {
                conditions.Add("p.province_name ILIKE @provinceName");
                db.AddParameter("@provinceName", "%" + provinceName + "%");
            }

            // The inner join drops any city whose province_id has no matching row in
            // master.province.
            var sql = new StringBuilder("SELECT c.city_id, c.city_name, c.is_active, p.province_id, p.province_name, c.created_by, c.created_datetime, c.modified_by, c.modified_datetime FROM master.city c INNER JOIN master.province p ON c.province_id = p.province_id");

            if (conditions.Count > 0)
                sql.Append(" WHERE " + string.Join(" AND ", conditions));

            // Whitelist validation
            var allowedColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "city_id", "city_name", "is_active", "province_id", "province_name", "created_by", "created_datetime", "modified_by", "modified_datetime"
            };

            // ORDER BY columns cannot be bound as parameters, so sortBy is written into the SQL
            // only after matching the fixed column set, ignoring case. Null, blank or unknown
            // values fall back to province_id.
            if (string.IsNullOrWhiteSpace(sortBy) || !allowedColumns.Contains(sortBy))
                sortBy = "province_id";

            // Only "desc", in any case, gives DESC; null, "asc" or any other text gives ASC.
            sortDir = sortDir?.ToLower() == "desc" ? "DESC" : "ASC";

            sql.Append($" ORDER BY {sortBy} {sortDir}");
            sql.Append(" LIMIT @pageSize OFFSET @offset");

            db.CommandText = sql.ToString();
            db.AddParameter("@pageSize", pageSize);
            // The offset is the number of rows to skip, (page - 1) * pageSize: page 1 gives 0, and
            // page 4 with size 25 gives 75.
            db.AddParameter("@offset", (page - 1) * pageSize);

            await db.ExecuteReaderAsync().ConfigureAwait(false);

            using (var dr = db.DBReader as NpgsqlDataReader)
            {
                if (dr is not null && dr.HasRows)
                {
                    // The mapping matches GetAllAsync column for column, so both methods return
                    // the same CityListDto shape.
                    while (await dr.ReadAsync().ConfigureAwait(false))
                    {
                        var data = new CityListDto();

                        data.Id = ConvertHelper.NullToInt(dr["city_id"]);
                        data.Name = ConvertHelper.NullToString(dr["city_name"]);
                        data.Status = ConvertHelper.NullToBool(dr["is_active"]);
                        data.ProvinceId = ConvertHelper.NullToInt(dr["province_id"]);
                        data.ProvinceName = ConvertHelper.NullToString(dr["province_name"]);
                        data.CreatedBy = ConvertHelper.NullToString(dr["created_by"]);
                        data.CreatedDate = ConvertHelper.NullToDateTime(dr["created_datetime"]);
                        data.ModifiedBy = ConvertHelper.NullToString(dr["modified_by"]);
                        data.ModifiedDate = ConvertHelper.NullToDateTime(dr["modified_datetime"]);

                        cities.Add(data);
                    }
                }

                if (!dr!.IsClosed)
                    await dr.CloseAsync().ConfigureAwait(false);
            }

            return cities;
        }

        /// <summary>
        /// Counts the rows matching the same join and filters as GetPagedAsync, without sorting or
        /// paging, so callers can work out the page total. Its conditions must stay identical to
        /// that method's, or the count and the pages disagree.
        /// </summary>
        public async Task<int> GetCountAsync(
            int? id,
            string? name,
            bool? status,
            int? provinceId,
            string? provinceName)
        {
            try
            {
                await db.OpenAsync().ConfigureAwait(false);

                var conditions = new List<string>();

                if (id.HasValue)
                {
                    conditions.Add("c.city_id = @id");
                    db.AddParameter("@id", id);
                }

                if (!string.IsNullOrWhiteSpace(name))
                {
                    conditions.Add("c.city_name ILIKE @name");
                    db.AddParameter("@name", "%" + name + "%");
                }

                if (status.HasValue)
                {
                    conditions.Add("c.is_active = @status");
                    db.AddParameter("@status", status);
                }

                if (provinceId.HasValue)
                {
                    conditions.Add("p.province_id = @provinceId");
                    db.AddParameter("@provinceId", provinceId);
                }

                if (!string.IsNullOrWhiteSpace(provinceName))
                {
                    conditions.Add("p.province_name ILIKE @provinceName");
                    db.AddParameter("@provinceName", "%" + provinceName + "%");
                }

                var sql = new StringBuilder(
                "SELECT COUNT(*) FROM master.city c INNER JOIN master.province p ON p.province_id = c.province_id");

                if (conditions.Count > 0)
                    sql.Append(" WHERE " + string.Join(" AND ", conditions));

                db.CommandText = sql.ToString();

                // PostgreSQL returns COUNT(*) as bigint. Convert.ToInt32 turns it into an int and
                // throws OverflowException only if the count exceeds int range.
                return Convert.ToInt32(await db.ExecuteScalarAsync().ConfigureAwait(false));
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns null when the function yields no row. Otherwise it reads the first row into the
        /// city, its Province and that province's Country.
        /// </summary>
        public async Task<CityDetailDto?> GetByIdAsync(int cityId)
        {
            CityDetailDto? result = null;

            try
            {
                await db.OpenAsync().ConfigureAwait(false);
                db.CommandText = "SELECT * FROM master.fn_city_get_by_id(@p_id)";
                db.AddParameter("@p_id", cityId);

                await db.ExecuteReaderAsync().ConfigureAwait(false);

                using (var dr = db.DBReader as NpgsqlDataReader)
                {
                    if (dr is not null && dr.HasRows)
                    {
                        result = new CityDetailDto();

                        // Only one row is read; any further rows are ignored.
                        await dr.ReadAsync().ConfigureAwait(false);

                        result.Id = ConvertHelper.NullToInt(dr["city_id"]);
                        result.Name = ConvertHelper.NullToString(dr["city_name"]);
                        result.Status = ConvertHelper.NullToBool(dr["is_active"]);
                        result.CreatedBy = ConvertHelper.NullToString(dr["created_by"]);
                        result.CreatedDate = ConvertHelper.NullToDateTime(dr["created_datetime"]);
                        result.ModifiedBy = ConvertHelper.NullToString(dr["modified_by"]);
                        result.ModifiedDate = ConvertHelper.NullToDateTime(dr["modified_datetime"]);

                        // Province and country fields come from prefixed columns of the same row,
                        // such as province_status and country_code. The function must return them
                        // under exactly these names, because the reader's indexer throws for a
                        // missing column.
                        result.Province.Id = ConvertHelper.NullToInt(dr["province_id"]);
                        result.Province.Name = ConvertHelper.NullToString(dr["province_name"]);
                        result.Province.Status = ConvertHelper.NullToBool(dr["province_status"]);
                        result.Province.CreatedBy = ConvertHelper.NullToString(dr["province_created_by"]);
                        result.Province.CreatedDate = ConvertHelper.NullToDateTime(dr["province_created_datetime"]);
                        result.Province.ModifiedBy = ConvertHelper.NullToString(dr["province_modified_by"]);
                        result.Province.ModifiedDate = ConvertHelper.NullToDateTime(dr["province_modified_datetime"]);

                        result.Province.Country.Code = ConvertHelper.NullToString(dr["country_code"]);
                        result.Province.Country.Name = ConvertHelper.NullToString(dr["country_name"]);
                        result.Province.Country.Status = ConvertHelper.NullToBool(dr["country_status"]);
                        result.Province.Country.CreatedBy = ConvertHelper.NullToString(dr["country_created_by"]);
                        result.Province.Country.CreatedDate = ConvertHelper.NullToDateTime(dr["country_created_datetime"]);
                        result.Province.Country.ModifiedBy = ConvertHelper.NullToString(dr["country_modified_by"]);
                        result.Province.Country.ModifiedDate = ConvertHelper.NullToDateTime(dr["country_modified_datetime"]);
                    }

                    if (!dr!.IsClosed)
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

        public async Task<bool> CheckIdExistsAsync(int cityId)
        {
            try
            {
                await db.OpenAsync().ConfigureAwait(false);

                // ExecuteScalarAsync takes the first column of the first row, which is this
                // function's result. That value is then passed through ConvertHelper.NullToBool.
                db.CommandText = "SELECT * FROM master.fn_city_check_id_exists(@p_id)";

                db.AddParameter("@p_id", cityId);

                return ConvertHelper.NullToBool(await db.ExecuteScalarAsync().ConfigureAwait(false));
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Filtering by status and province is left to master.fn_city_lookup. provinceId is
        /// optional and goes through ConvertHelper.IntToDBNull before binding. Each row yields only
        /// id and name.
        /// </summary>
        public async Task<List<CityLookupDto>> GetLookupItemsAsync(bool status, int? provinceId = null)
        {
            var result = new List<CityLookupDto>();

            try
            {
                await db.OpenAsync().ConfigureAwait(false);

                db.CommandText = "SELECT city_id, city_name FROM master.fn_city_lookup(@p_status, @p_province_id);";

                db.AddParameter("@p_status", status);
                db.AddParameter("@p_province_id", ConvertHelper.IntToDBNull(provinceId));
                // CommandText is a full SELECT statement, so it must run as CommandType.Text
                // rather than as a stored procedure name.
                db.CommandType = CommandType.Text;

                await db.ExecuteReaderAsync().ConfigureAwait(false);

                using (var dr = db.DBReader as NpgsqlDataReader)
                {
                    if (dr is not null && dr.HasRows)
                    {
                        while (await dr.ReadAsync().ConfigureAwait(false))
                        {
                            var data = new CityLookupDto();

                            data.Id = ConvertHelper.NullToInt(dr["city_id"]);
                            data.Name = ConvertHelper.NullToString(dr["city_name"]);

                            result.Add(data);
                        }
                    }

                    if (!dr!.IsClosed)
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
        /// Calls master.fn_city_create inside a transaction and returns its scalar as an int. It
        /// sends the id, name, status, province and CreatedBy, each passed through the
        /// ConvertHelper method for its type.
        /// </summary>
        public async Task<int> InsertAsync(City data, Guid clientId)
        {
            try
            {
                var result = 0;

                await db.OpenAsync().ConfigureAwait(false);
                await db.BeginTransactionAsync().ConfigureAwait(false);

                db.CommandText = "SELECT master.fn_city_create(@p_id, @p_name, @p_status, @p_province_id, @p_current_user)";

                db.AddParameter("@p_id", ConvertHelper.IntToDBNull(data.Id));
                db.AddParameter("@p_name", ConvertHelper.StringToDBNull(data.Name));
                db.AddParameter("@p_status", ConvertHelper.BoolToDbNull(data.Status));
                db.AddParameter("@p_province_id", ConvertHelper.IntToDBNull(data.ProvinceId));
                db.AddParameter("@p_current_user", ConvertHelper.StringToDBNull(data.CreatedBy));

                // Convert.ToInt32 returns 0 for a null object, so a null scalar reads as 0.
                result = Convert.ToInt32(await db.ExecuteScalarAsync().ConfigureAwait(false));

                // Commit comes only after the scalar is read, so any failure in the call skips the
                // commit and reaches the rollback below.
                await db.CommitTransactionAsync().ConfigureAwait(false);

                return result;
            }
            catch
            {
                // Rollback is attempted only when the wrapper holds a transaction. The bare throw
                // then rethrows the original exception with its stack trace intact.
                if (db.DBTransaction is not null)
                {
                    await db.DBTransaction.RollbackAsync();
                }
                throw;
            }
        }

        /// <summary>
        /// Follows the same transaction pattern as InsertAsync but calls master.fn_city_update with
        /// id, name, status and ModifiedBy. data.ProvinceId is not sent, so no province value
        /// reaches the function from this call.
        /// </summary>
        public async Task<int> UpdateAsync(City data, Guid clientId)
        {
            try
            {
                int result = 0;

                await db.OpenAsync().ConfigureAwait(false);
                await db.BeginTransactionAsync().ConfigureAwait(false);

                db.CommandText = "SELECT master.fn_city_update(@p_id, @p_name, @p_is_active, @p_current_user)";

                db.AddParameter("@p_id", ConvertHelper.IntToDBNull(data.Id));
                db.AddParameter("@p_name", ConvertHelper.StringToDBNull(data.Name));
                db.AddParameter("@p_is_active", ConvertHelper.BoolToDbNull(data.Status));
                db.AddParameter("@p_current_user", ConvertHelper.StringToDBNull(data.ModifiedBy));

                result = Convert.ToInt32(await db.ExecuteScalarAsync().ConfigureAwait(false));

                await db.CommitTransactionAsync().ConfigureAwait(false);

                return result;
            }
            catch
            {
                if (db.DBTransaction is not null) await db.RollbackAsync();
                throw;
            }
        }

        /// <summary>
        /// Only data.Id is sent to master.fn_city_delete; it is bound directly without
        /// ConvertHelper, and the other fields of data are ignored. Commit and rollback follow the
        /// same pattern as the other writes.
        /// </summary>
        public async Task<int> DeleteAsync(City data, Guid clientId)
        {
            try
            {
                var result = 0;
                await db.OpenAsync().ConfigureAwait(false);
                await db.BeginTransactionAsync().ConfigureAwait(false);

                db.CommandText = "SELECT master.fn_city_delete(@p_id)";

                db.AddParameter("@p_id", data.Id);

                result = Convert.ToInt32(await db.ExecuteScalarAsync().ConfigureAwait(false));

                await db.CommitTransactionAsync().ConfigureAwait(false);

                return result;
            }
            catch
            {
                if (db.DBTransaction is not null) await db.RollbackAsync().ConfigureAwait(false);
                throw;
            }
        }
    }
}
