/*
 * Reads and writes outlet rows in a PostgreSQL database through one shared PostgreSQL command
 * wrapper. Every method follows the same order: open the connection, set CommandText, add
 * parameters, then execute. Readers are taken from db.DBReader after ExecuteReaderAsync, and
 * scalars come from ExecuteScalarAsync. Listing and detail reads call database functions in the
 * master schema or build a filtered join of outlet and terminal_area, mapping each row into DTOs.
 * Insert, update and delete wrap a single function call in a transaction, which is rolled back on
 * failure before the exception is rethrown.
 */
using Npgsql;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Norrorix.Application.Dtos.Master.Outlet;
using Norrorix.Application.Dtos.Master.TerminalArea;
using Norrorix.Application.Interfaces.Masters;
using Norrorix.Core.Entities.Masters;
using Norrorix.DataAccess.DBConnections;
using Norrorix.Utilities.Extensions;
using Norrorix.Utilities.Helper;

namespace Norrorix.DataAccess.Repository.Master
{
    /// <summary>
    /// Every member works through the single db instance, so the command text, parameters, reader
    /// and transaction of one call live on that shared object until the next call replaces them.
    /// </summary>
    public class OutletRepository : IOutletRepository
    {
        #region Private Variables

        /// <summary>
        /// Carries the connection, the current CommandText, its parameters, the last reader
        /// (DBReader) and the open transaction (DBTransaction) between the calls each method makes.
        /// </summary>
        private readonly PostgreSQL db;
        private readonly ILogger<OutletRepository> _logger;

        public OutletRepository(ILogger<OutletRepository> logger, PostgreSQL dbConnection)
        {
            _logger = logger;
            db = dbConnection;
        }
        #endregion

        #region Outlet System

        /// <summary>
        /// Returns every outlet produced by master.fn_outlet_get_all, mapped one row to one
        /// OutletListDto, including the terminal area id and name the function supplies.
        /// </summary>
        public async Task<List<OutletListDto>> GetAllAsync()
        {
            List<OutletListDto> result = [];
            try
            {
                // The connection must be open before CommandText and the reader are used; each
                // method repeats this step rather than relying on an earlier call.
                await db.OpenAsync().ConfigureAwait(false);
                db.CommandText = @"SELECT 
                                        outlet_id, 
                                        name, 
                                        floor, 
                                        unit_no, 
                                        is_active, 
                                        remark, 
                                        created_by, 
                                        created_datetime, 
                                        modified_by, 
                                        modified_datetime, 
                                        terminal_area_id, 
                                        terminal_area_name
                                        FROM master.fn_outlet_get_all()";

                // The reader is not returned here; it is picked up from db.DBReader on the next
                // line, so the two steps must stay in this order.
                await db.ExecuteReaderAsync().ConfigureAwait(false);
                using (NpgsqlDataReader dr = db.DBReader as NpgsqlDataReader)
                {
                    // With no rows the loop is skipped and an empty list is returned, never null.
                    if (dr.HasRows)
                    {
                        while (await dr.ReadAsync().ConfigureAwait(false))
                        {
                            OutletListDto item = new()
                            {
                                Id = dr.GetGuid("outlet_id"),
                                Name = dr.GetString("name"),
                                Floor = dr.GetString("floor"),
                                UnitNo = dr.GetString("unit_no"),
                                Status = dr.GetBool("is_active"),
                                Remark = dr.GetString("remark"),
                                TerminalAreaId = dr.GetGuid("terminal_area_id"),
                                TerminalAreaName = dr.GetString("terminal_area_name"),
                                CreatedBy = dr["created_by"].NullToString(),
                                CreatedDate = dr["created_datetime"].NullToDateTime(),
                                ModifiedBy = dr["modified_by"].NullToString(),
                                ModifiedDate = dr["modified_datetime"].NullToDateTime(),
                            };
                            result.Add(item);
                        }
                    }
                    // Closes the reader before the using block disposes it, so the connection is
                    // free for the next command on the same wrapper.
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
        /// Returns one page of outlets joined to their terminal area, filtered by any supplied
        /// criteria and ordered by a whitelisted column. The filter logic must stay identical to
        /// GetCountAsync so a page and its total count describe the same set of rows.
        /// </summary>
        public async Task<IEnumerable<OutletListDto>> GetPagedAsync(int page, int pageSize, string sortBy, string sortDir,
            Guid? id, string name, string floor, string unitNo, bool? status, string remark,
            Guid? terminalAreaId, string terminalAreaName)
        {
            List<OutletListDto> outlets = [];
            await db.OpenAsync().ConfigureAwait(false);

            // Each supplied filter adds one SQL fragment here and one matching named parameter, so
            // values never enter the SQL text itself.
            var whereClauses = new List<string>();

            // An id filter applies whenever a value is present, including Guid.Empty, whereas the
            // terminal area filter below ignores Guid.Empty.
            if (id.HasValue)
            {
                whereClauses.Add("o.outlet_id = @id");
                db.AddParameter("@id", id);
            }
            // Text filters skip null, empty and whitespace-only input; otherwise they match
            // case-insensitively anywhere in the column, e.g. name "cafe" becomes "%cafe%" and
            // matches "Sky Cafe".
            if (!string.IsNullOrWhiteSpace(name))
            {
                whereClauses.Add("o.name ILIKE @name");
                db.AddParameter("@name", $"%{name}%");
            }
            if (!string.IsNullOrWhiteSpace(floor))
            {
                whereClauses.Add("o.floor ILIKE @floor");
                db.AddParameter("@floor", $"%{floor}%");
            }
            if (!string.IsNullOrWhiteSpace(unitNo))
            {
                whereClauses.Add("o.unit_no ILIKE @unitNo");
                db.AddParameter("@unitNo", $"%{unitNo}%");
            }
            if (status.HasValue)
            {
                whereClauses.Add("o.is_active = @status");
                db.AddParameter("@status", status);
            }
            if (!string.IsNullOrWhiteSpace(remark))
            {
                whereClauses.Add("o.remark ILIKE @remark");
                db.AddParameter("@remark", $"%{remark}%");
            }
            // A terminal area id of Guid.Empty is treated as "no filter", so an unselected area
            // does not restrict the results.
            if (terminalAreaId.HasValue && terminalAreaId.Value != Guid.Empty)
            {
                whereClauses.Add("ta.terminal_area_id = @terminalAreaId");
                db.AddParameter("@terminalAreaId", terminalAreaId);
            }
            if (!string.IsNullOrWhiteSpace(terminalAreaName))
            {
                whereClauses.Add("ta.name ILIKE @terminalAreaName");
                db.AddParameter("@terminalAreaName", $"%{terminalAreaName}%");
            }

            var sqlBuilder = new StringBuilder(@"SELECT o.outlet_id, o.name, o.floor, o.unit_no, o.is_active, o.remark, 
                                ta.terminal_area_id, ta.name as terminal_area_name, o.created_by, o.created_datetime, o.modified_by, o.modified_datetime
                                FROM master.outlet o INNER JOIN master.terminal_area ta ON o.terminal_area_id = ta.terminal_area_id");

            // Fragments are joined with AND, so every supplied criterion must match; with no
            // criteria the query has no WHERE clause and pages through all joined rows.
            if (whereClauses.Count > 0)
            {
                sqlBuilder.Append(" WHERE " + string.Join(" AND ", whereClauses));
            }

            // The sort column is inserted into the SQL text directly, so only names in this set
            // can reach the ORDER BY; the comparison ignores case.
            var allowedSortColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "outlet_id", "name", "floor", "unit_no", "terminal_area_id",
                "terminal_area_name", "created_by", "created_datetime", "modified_by", "modified_datetime"
            };

            // A missing or unlisted column falls back to outlet_id; for example sortBy "is_active"
            // or "remark" sorts by outlet_id because neither is in the set.
            if (string.IsNullOrWhiteSpace(sortBy) || !allowedSortColumns.Contains(sortBy))
            {
                sortBy = "outlet_id";
            }
            // Only "desc" in any letter case gives DESC; null, empty or any other text such as
            // "descending" gives ASC.
            sortDir = sortDir?.ToLower() == "desc" ? "DESC" : "ASC";
            // In ORDER BY, "name" resolves to the output column o.name, and "terminal_area_name"
            // to the alias for ta.name.
            sqlBuilder.Append($" ORDER BY {sortBy} {sortDir}");
            sqlBuilder.Append(" LIMIT @pageSize OFFSET @offset");

            db.CommandText = sqlBuilder.ToString();
            db.AddParameter("@pageSize", pageSize);
            // The offset skips the earlier pages: page 3 with pageSize 20 gives (3 - 1) * 20 = 40,
            // returning rows 41 to 60; page 1 gives 0. Page 0 gives a negative offset, which
            // PostgreSQL rejects with an error.
            db.AddParameter("@offset", (page - 1) * pageSize);
            await db.ExecuteReaderAsync().ConfigureAwait(false);
            // Same reading pattern as GetAllAsync, but the audit columns are read with the typed
            // getters instead of the null-converting extensions.
            using (NpgsqlDataReader dr = db.DBReader as NpgsqlDataReader)
            {
                if (dr.HasRows)
                {
                    while (await dr.ReadAsync().ConfigureAwait(false))
                    {
                        OutletListDto item = new()
                        {
                            Id = dr.GetGuid("outlet_id"),
                            Name = dr.GetString("name"),
                            Floor = dr.GetString("floor"),
                            UnitNo = dr.GetString("unit_no"),
                            Status = dr.GetBool("is_active"),
                            Remark = dr.GetString("remark"),
                            TerminalAreaId = dr.GetGuid("terminal_area_id"),
                            TerminalAreaName = dr.GetString("terminal_area_name"),
                            CreatedBy = dr.GetString("created_by"),
                            CreatedDate = dr.GetDateTime("created_datetime", DateTime.MinValue),
                            ModifiedBy = dr.GetString("modified_by"),
                            ModifiedDate = dr.GetDateTime("modified_datetime", DateTime.MinValue),
                        };
                        outlets.Add(item);
                    }
                }
                if (!dr.IsClosed)
                {
                    await dr.CloseAsync().ConfigureAwait(false);
                }
            }
            return outlets;
        }

        /// <summary>
        /// Counts the outlets matching the same filters as GetPagedAsync, with the same join, so
        /// callers can compute the number of pages from it.
        /// </summary>
        public async Task<int> GetCountAsync(Guid? id, string name, string floor, string unitNo, bool? status, string remark,
                                      Guid? terminalAreaId, string terminalAreaName)
        {
            try
            {
                await db.OpenAsync().ConfigureAwait(false);

                // These clauses and parameters mirror GetPagedAsync one for one; a filter changed
                // in only one method would make the count disagree with the pages.
                var whereClauses = new List<string>();

                if (id.HasValue)
                {
                    whereClauses.Add("o.outlet_id = @id");
                    db.AddParameter("@id", id);
                }
                if (!string.IsNullOrWhiteSpace(name))
                {
                    whereClauses.Add("o.name ILIKE @name");
                    db.AddParameter("@name", $"%{name}%");
                }
                if (!string.IsNullOrWhiteSpace(floor))
                {
                    whereClauses.Add("o.floor ILIKE @floor");
                    db.AddParameter("@floor", $"%{floor}%");
                }
                if (!string.IsNullOrWhiteSpace(unitNo))
                {
                    whereClauses.Add("o.unit_no ILIKE @unitNo");
                    db.AddParameter("@unitNo", $"%{unitNo}%");
                }
                if (status.HasValue)
                {
                    whereClauses.Add("o.is_active = @status");
                    db.AddParameter("@status", status);
                }
                if (!string.IsNullOrWhiteSpace(remark))
                {
                    whereClauses.Add("o.remark ILIKE @remark");
                    db.AddParameter("@remark", $"%{remark}%");
                }
                if (terminalAreaId.HasValue && terminalAreaId.Value != Guid.Empty)
                {
                    whereClauses.Add("ta.terminal_area_id = @terminalAreaId");
                    db.AddParameter("@terminalAreaId", terminalAreaId);
                }
                if (!string.IsNullOrWhiteSpace(terminalAreaName))
                {
                    whereClauses.Add("ta.name ILIKE @terminalAreaName");
                    db.AddParameter("@terminalAreaName", $"%{terminalAreaName}%");
                }

                // The INNER JOIN is kept even though only a count is needed, because it excludes
                // outlets without a matching terminal area, exactly as the paged query does.
                var sqlBuilder = new StringBuilder("SELECT COUNT(*) FROM master.outlet o INNER JOIN master.terminal_area ta ON o.terminal_area_id = ta.terminal_area_id");

                if (whereClauses.Count > 0)
                {
                    sqlBuilder.Append(" WHERE " + string.Join(" AND ", whereClauses));
                }

                db.CommandText = sqlBuilder.ToString();

                // COUNT(*) arrives as a single scalar and is narrowed to int by Convert.ToInt32.
                return Convert.ToInt32(await db.ExecuteScalarAsync());
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Loads one outlet and its terminal area from master.fn_outlet_get_by_id, returning null
        /// when the function yields no row.
        /// </summary>
        public async Task<OutletDetailDto> GetByIdAsync(Guid id)
        {
            OutletDetailDto result = null;
            try
            {
                await db.OpenAsync().ConfigureAwait(false);
                db.CommandText = @"SELECT outlet_id, name, floor, unit_no, is_active, remark, created_by, 
                                created_datetime, modified_by, modified_datetime, terminal_area_id, terminal_id, 
                                terminal_area_name, terminal_area_status, terminal_area_remark, terminal_area_created_by, 
                                terminal_area_created_datetime, terminal_area_modified_by, terminal_area_modified_datetime
                                FROM master.fn_outlet_get_by_id(@p_id)";
                db.AddParameter("@p_id", id);

                await db.ExecuteReaderAsync().ConfigureAwait(false);

                using (NpgsqlDataReader dr = db.DBReader as NpgsqlDataReader)
                {
                    // Only the first row is read; if the function returned several, the rest would
                    // be ignored.
                    if (dr.HasRows)
                    {
                        result = new OutletDetailDto();
                        await dr.ReadAsync().ConfigureAwait(false);

                        result.Id = dr.GetGuid("outlet_id");
                        result.Name = dr.GetString("name");
                        result.Floor = dr.GetString("floor");
                        result.UnitNo = dr.GetString("unit_no");
                        result.Status = dr.GetBool("is_active");
                        result.Remark = dr.GetString("remark");
                        result.CreatedBy = dr["created_by"].NullToString();
                        result.CreatedDate = dr["created_datetime"].NullToDateTime();
                        result.ModifiedBy = dr["modified_by"].NullToString();
                        result.ModifiedDate = dr["modified_datetime"].NullToDateTime();

                        // Creates the nested terminal area DTO only if the outlet DTO did not
                        // already create one, then fills it from the terminal_area_ columns of the
                        // same row.
                        result.TerminalAreaDto ??= new TerminalAreaDto();
                        result.TerminalAreaDto.Id = dr.GetGuid("terminal_area_id");
                        result.TerminalAreaDto.TerminalId = dr.GetGuid("terminal_id");
                        result.TerminalAreaDto.Name = dr.GetString("terminal_area_name");
                        result.TerminalAreaDto.Status = dr.GetBool("terminal_area_status");
                        result.TerminalAreaDto.Remark = dr.GetString("terminal_area_remark");
                        result.TerminalAreaDto.CreatedBy = dr.GetString("terminal_area_created_by");
                        result.TerminalAreaDto.CreatedDate = dr.GetDateTime("terminal_area_created_datetime", DateTime.MinValue);
                        result.TerminalAreaDto.ModifiedBy = dr.GetString("terminal_area_modified_by");
                        result.TerminalAreaDto.ModifiedDate = dr.GetDateTime("terminal_area_modified_datetime", DateTime.MinValue);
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
        /// Returns whether an outlet with this id exists by converting the function's first
        /// returned value with NullToBool.
        /// </summary>
        public async Task<bool> CheckIdExistsAsync(Guid id)
        {
            try
            {
                await db.OpenAsync().ConfigureAwait(false);
                db.CommandText = @"SELECT * FROM master.fn_outlet_check_id_exists(@p_id)";
                db.AddParameter("@p_id", id);
                // ExecuteScalarAsync takes the first column of the first row, so the function is
                // expected to return a single value.
                return (await db.ExecuteScalarAsync().ConfigureAwait(false)).NullToBool();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns id and name pairs for selection lists from master.fn_outlet_lookup, filtered by
        /// status and optionally by one outlet id.
        /// </summary>
        public async Task<List<OutletLookupDto>> GetLookupItemsAsync(bool status, Guid? outletId = null)
        {
            List<OutletLookupDto> result = [];
            try
            {
                await db.OpenAsync().ConfigureAwait(false);
                db.CommandText = @"SELECT outlet_id, name FROM master.fn_outlet_lookup(@p_status, @p_outlet_id);";
                db.AddParameter("@p_status", status.ToDBNull());
                // A null outletId goes through ToDBNull so the function receives a database null
                // instead of a missing parameter.
                db.AddParameter("@p_outlet_id", outletId.ToDBNull());

                // The command is plain SQL text that calls a function, not a stored-procedure
                // name.
                db.CommandType = CommandType.Text;
                await db.ExecuteReaderAsync().ConfigureAwait(false);

                using (NpgsqlDataReader dr = db.DBReader as NpgsqlDataReader)
                {
                    if (dr.HasRows)
                    {
                        while (await dr.ReadAsync().ConfigureAwait(false))
                        {
                            OutletLookupDto item = new()
                            {
                                Id = dr.GetGuid("outlet_id"),
                                Name = dr.GetString("name"),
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
        /// Creates an outlet through master.fn_outlet_create inside a transaction and returns the
        /// function's scalar result as an int.
        /// </summary>
        public async Task<int> InsertAsync(Outlet data, Guid clientId)
        {
            try
            {
                int result = 0;
                await db.OpenAsync().ConfigureAwait(false);
                // The transaction is started after opening and before the command runs, so the
                // function call executes inside it and can be rolled back.
                await db.BeginTransactionAsync().ConfigureAwait(false);
                db.CommandText = @"SELECT master.fn_outlet_create(@p_id, @p_terminal_area_id, @p_name, @p_floor, @p_unit_no, @p_is_active, 
                @p_remark, @p_current_user)";

                db.AddParameter("@p_id", data.Id.ToDBNull());
                db.AddParameter("@p_terminal_area_id", data.TerminalAreaId.ToDBNull());
                db.AddParameter("@p_name", data.Name.ToDBNull());
                db.AddParameter("@p_floor", data.Floor.ToDBNull());
                db.AddParameter("@p_unit_no", data.UnitNo.ToDBNull());
                db.AddParameter("@p_is_active", data.Status.ToDBNull());
                db.AddParameter("@p_remark", data.Remark.ToDBNull());
                // The creating user is sent as the current-user argument, and every value goes
                // through ToDBNull so unset fields become database nulls.
                db.AddParameter("@p_current_user", data.CreatedBy.ToDBNull(true));

                result = Convert.ToInt32(await db.ExecuteScalarAsync().ConfigureAwait(false));
                // The commit happens only after the scalar has been read; an exception from the
                // function skips it and lands in the catch block.
                await db.CommitTransactionAsync().ConfigureAwait(false);
                return result;
            }
            catch
            {
                // Rollback is attempted only when a transaction exists, e.g. not when OpenAsync
                // itself failed, and the bare throw then rethrows the original exception with its
                // stack trace.
                if (db.DBTransaction != null)
                {
                    await db.DBTransaction.RollbackAsync();
                }
                throw;
            }
        }

        /// <summary>
        /// Updates an outlet's name, floor, unit number, status and remark through
        /// master.fn_outlet_update inside a transaction, returning the function's scalar result as
        /// an int.
        /// </summary>
        public async Task<int> UpdateAsync(Outlet data, Guid clientId)
        {
            try
            {
                int result = 0;
                await db.OpenAsync().ConfigureAwait(false);
                await db.BeginTransactionAsync().ConfigureAwait(false);
                db.CommandText = @"SELECT master.fn_outlet_update(@p_id, @p_name, @p_floor, @p_unitNo, @p_is_active, @p_remark,
                @p_current_user)";

                db.AddParameter("@p_id", data.Id.ToDBNull());
                db.AddParameter("@p_name", data.Name.ToDBNull());
                db.AddParameter("@p_floor", data.Floor.ToDBNull());
                db.AddParameter("@p_unitNo", data.UnitNo.ToDBNull());
                db.AddParameter("@p_is_active", data.Status.ToDBNull());
                db.AddParameter("@p_remark", data.Remark.ToDBNull());
                // The modifying user, not the creator, is passed as the current-user argument for
                // an update.
                db.AddParameter("@p_current_user", data.ModifiedBy.ToDBNull());

                result = Convert.ToInt32(await db.ExecuteScalarAsync().ConfigureAwait(false));
                await db.CommitTransactionAsync().ConfigureAwait(false);
                return result;
            }
            catch
            {
                // Same rollback rule as InsertAsync: undo only if a transaction was started, then
                // rethrow the original exception.
                if (db.DBTransaction != null)
                {
                    await db.RollbackAsync();
                }
                throw;
            }
        }

        /// <summary>
        /// Deletes an outlet by id through master.fn_outlet_delete inside a transaction and returns
        /// the function's scalar result as an int.
        /// </summary>
        public async Task<int> DeleteAsync(Outlet data, Guid clientId)
        {
            try
            {
                int result = 0;
                await db.OpenAsync().ConfigureAwait(false);
                await db.BeginTransactionAsync().ConfigureAwait(false);
                db.CommandText = @"SELECT master.fn_outlet_delete(@p_id)";

                // Only the id is sent; the other fields of the Outlet argument are not used by the
                // delete call.
                db.AddParameter("@p_id", data.Id.ToDBNull());

                result = Convert.ToInt32(await db.ExecuteScalarAsync().ConfigureAwait(false));
                await db.CommitTransactionAsync().ConfigureAwait(false);
                return result;
            }
            catch
            {
                // Any failure after BeginTransactionAsync rolls back before rethrowing, so a
                // failed delete does not leave a transaction open on the shared wrapper.
                if (db.DBTransaction != null)
                {
                    await db.RollbackAsync().ConfigureAwait(false);
                }
                throw;
            }
        }

        #endregion
    }
}
