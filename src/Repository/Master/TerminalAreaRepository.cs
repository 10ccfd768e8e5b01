using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Npgsql;
using Norrorix.Application.Dtos.Master.Terminal;
using Norrorix.Application.Dtos.Master.Area;
using Norrorix.Application.Interfaces.Masters;
using Norrorix.Core.Entities.Masters;
using Norrorix.DataAccess.DBConnections;
using Norrorix.Utilities.Extensions;
using Norrorix.Utilities.Helper;

namespace Norrorix.DataAccess.Repository.Master
{
    /// <summary>
    /// Repository class for managing Terminal Area entities.
    /// Implements data access operations including queries, inserts, updates, and deletes.
    /// Uses Npgsql with PostgreSQL functions for database interactions.
    /// </summary>
    public class TerminalAreaRepository : ITerminalAreaRepository
    {
        private readonly ILogger<ITerminalAreaRepository> _logger;
        private readonly PostgreSQL db;

        /// <summary>
        /// Initializes a new instance of the TerminalAreaRepository class.
        /// </summary>
        /// <param name="logger">The logger instance for logging operations and errors.</param>
        /// <param name="dbConnection">The PostgreSQL database connection instance.</param>
        public TerminalAreaRepository(ILogger<ITerminalAreaRepository> logger, PostgreSQL dbConnection)
        {
            _logger = logger;
            db = dbConnection;
        }

        /// <summary>
        /// Retrieves all terminal areas from the database.
        /// </summary>
        /// <returns>A list of terminal areas.</returns>
        public async Task<List<TerminalAreaListDto>> GetAllAsync()
        {
            List<TerminalAreaListDto> result = new List<TerminalAreaListDto>();
            try
            {
                await db.OpenAsync().ConfigureAwait(false);
                db.CommandText = "SELECT terminal_area_id, name, remark, terminal_id, terminal_name, created_by, created_datetime, modified_by, modified_datetime FROM master.fn_terminal_area_get_all()";
                // The reader is taken from the shared db object once the command has run. The
                // using block disposes of it even when reading throws.
                await db.ExecuteReaderAsync().ConfigureAwait(false);
                using (var dr = db.DBReader as NpgsqlDataReader)
                {
                    // When there are no rows the method returns an empty list, never null.
                    if (dr.HasRows)
                    {
                        while (await dr.ReadAsync().ConfigureAwait(false))
                        {
                            var item = new TerminalAreaListDto
                            {
                                Id = dr.GetGuid("terminal_area_id"),
                                Name = dr.GetString("name"),
                                Remark = dr.GetString("remark"),
                                TerminalId = dr.GetGuid("terminal_id"),
                                TerminalName = dr.GetString("terminal_name"),
                                CreatedBy = ConvertHelper.NullToString(dr["created_by"]),
                                CreatedDate = ConvertHelper.NullToDateTime(dr["created_datetime"], DateTime.MinValue),
                                ModifiedBy = ConvertHelper.NullToString(dr["modified_by"]),
                                ModifiedDate = ConvertHelper.NullToDateTime(dr["modified_datetime"], DateTime.MinValue),

                            };
                            result.Add(item);
                        }
                    }
                    // The reader is closed explicitly before it is disposed, so the shared
                    // connection is free for its next command.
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
        /// Retrieves a paginated list of terminal area based on dynamic filtering and sorting.
        /// </summary>
        /// <param name="page">The current page number.</param>
        /// <param name="pageSize">The number of records per page.</param>
        /// <param name="sortBy">The column name to sort by.</param>
        /// <param name="sortDir">The sort direction ("asc" or "desc").</param>
        /// <param name="id">Optional terminal area ID filter.</param>
        /// <param name="name">Optional name filter.</param>
        /// <param name="status">Optional status filter.</param>
        /// <param name="remark">Optional remark filter.</param>
        /// <returns>A Task of an enumerable of TerminalAreaListDto representing the paginated list.</returns>
        public async Task<IEnumerable<TerminalAreaListDto>> GetPagedAsync(int page, int pageSize, string? sortBy, string? sortDir,
                                       Guid? id, string? name, bool? status, string? remark,
                                       Guid? terminalId, string? terminalName)
        {
            // This method has no try block, so an exception from opening, building or reading
            // passes straight to the caller.
            List<TerminalAreaListDto> areas = new List<TerminalAreaListDto>();
            await db.OpenAsync().ConfigureAwait(false);
            var whereClauses = new List<string>();

            // Each filter adds a WHERE fragment and its parameter together, so the placeholders in
            // the SQL always match the parameters that were added. These fragments must stay the
            // same as the ones in GetCountAsync so that the count agrees with the pages.
            if (id.HasValue) { whereClauses.Add("a.terminal_area_id = @id"); db.AddParameter("@id", id); }
            // The user's text is bound as a parameter wrapped in % signs, so ILIKE does a
            // case-insensitive "contains" match. Whitespace-only input is treated as no filter.
            if (!string.IsNullOrWhiteSpace(name)) { whereClauses.Add("a.name ILIKE @name"); db.AddParameter("@name", "%" + name + "%"); }
            if (status.HasValue) { whereClauses.Add("a.is_active = @status"); db.AddParameter("@status", status); }
            if (!string.IsNullOrWhiteSpace(remark)) { whereClauses.Add("a.remark ILIKE @remark"); db.AddParameter("@remark", "%" + remark + "%"); }
            // An empty Guid counts the same as null here, so a caller that sends Guid.Empty gets
            // no terminal filter at all, not a filter that matches nothing.
            if (terminalId.HasValue && terminalId.Value != Guid.Empty) { whereClauses.Add("t.terminal_id = @terminalId"); db.AddParameter("@terminalId", terminalId); }
            if (!string.IsNullOrWhiteSpace(terminalName)) { whereClauses.Add("t.name ILIKE @terminalName"); db.AddParameter("@terminalName", "%" + terminalName + "%"); }

            var sql = new StringBuilder("SELECT a.terminal_area_id, a.name, a.is_active, a.remark, t.terminal_id, t.name as terminal_name, a.created_by, a.created_datetime, a.modified_by, a.modified_datetime FROM master.terminal_area a INNER JOIN master.terminal t ON a.terminal_id = t.terminal_id");
            // WHERE is added only when at least one filter is present. The fragments are joined
            // with AND, so every filter must match.
            if (whereClauses.Count > 0)
            {
                sql.Append(" WHERE " + string.Join(" AND ", whereClauses));
            }

            // The set ignores case, so "Name" and "NAME" both match "name". Each entry must be a
            // column the query can reference in ORDER BY, either by its own name or through the
            // terminal_name alias.
            var allowedSortBy = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
        "terminal_area_id", "name", "terminal_id", "terminal_name", "created_by", 
        "created_datetime", "modified_by", "modified_datetime"
    };
            // The sort column is spliced into the SQL text rather than bound as a parameter, so it
            // must come from this allow-list. A name that is missing or unknown falls back to
            // terminal_area_id, which keeps the order stable from page to page.
            if (string.IsNullOrWhiteSpace(sortBy) || !allowedSortBy.Contains(sortBy))
            {
                sortBy = "terminal_area_id";
            }
            // Any value other than "desc", compared case-insensitively, including null or empty,
            // becomes ASC, so only the fixed words ASC or DESC are ever written into the SQL text.
            sortDir = sortDir?.ToLower() == "desc" ? "DESC" : "ASC";
            sql.Append($" ORDER BY {sortBy} {sortDir}");
            // LIMIT and OFFSET are bound as parameters, so the page values never enter the SQL
            // text. They are applied after ORDER BY, which keeps each page a fixed slice of the
            // sorted result.
            sql.Append(" LIMIT @pageSize OFFSET @offset");

            db.CommandText = sql.ToString();
            db.AddParameter("@pageSize", pageSize);
            // Pages start at 1. For example, page 3 with pageSize 20 gives offset 40, so rows 41
            // to 60 are returned. Page 0 or lower gives a negative offset.
            db.AddParameter("@offset", (page - 1) * pageSize);

            await db.ExecuteReaderAsync().ConfigureAwait(false);
            using (var dr = db.DBReader as NpgsqlDataReader)
            {
                if (dr.HasRows)
                {
                    while (await dr.ReadAsync().ConfigureAwait(false))
                    {
                        areas.Add(new TerminalAreaListDto
                        {
                            Id = dr.GetGuid("terminal_area_id"),
                            Name = dr.GetString("name"),
                            Status = dr.GetBool("is_active", false),
                            Remark = dr.GetString("remark"),
                            TerminalId = dr.GetGuid("terminal_id"),
                            TerminalName = dr.GetString("terminal_name"),
                            CreatedBy = dr.GetString("created_by"),
                            CreatedDate = dr.GetDateTime("created_datetime", DateTime.MinValue),
                            ModifiedBy = dr.GetString("modified_by"),
                            ModifiedDate = dr.GetDateTime("modified_datetime", DateTime.MinValue),

                        });
                    }
                }
                if (!dr.IsClosed)
                {
                    await dr.CloseAsync().ConfigureAwait(false);
                }
            }
            return areas;
        }

        /// <summary>
        /// Gets the total count of terminal areas matching specific filter criteria.
        /// </summary>
        /// <param name="id">Optional terminal area ID filter.</param>
        /// <param name="name">Optional name filter.</param>
        /// <param name="status">Optional status filter.</param>
        /// <param name="remark">Optional remark filter.</param>
        /// <returns>Total count of filtered terminal areas.</returns>
        public async Task<int> GetCountAsync(Guid? id, string? name, bool? status, string? remark, Guid? TerminalId, string? terminalName)
        {
            try
            {
                await db.OpenAsync().ConfigureAwait(false);

                var whereClauses = new List<string>();

                // These filters repeat the ones in GetPagedAsync, parameter names included. If a
                // filter changes in one method and not the other, the total count and the paged
                // rows will disagree.
                if (id.HasValue) { whereClauses.Add("a.terminal_area_id = @id"); db.AddParameter("@id", id); }
                if (!string.IsNullOrWhiteSpace(name)) { whereClauses.Add("a.name ILIKE @name"); db.AddParameter("@name", "%" + name + "%"); }
                if (status.HasValue) { whereClauses.Add("a.is_active = @status"); db.AddParameter("@status", status); }
                if (!string.IsNullOrWhiteSpace(remark)) { whereClauses.Add("a.remark ILIKE @remark"); db.AddParameter("@remark", "%" + remark + "%"); }
                // As in GetPagedAsync, Guid.Empty is treated as no terminal filter.
                if (TerminalId.HasValue && TerminalId.Value != Guid.Empty) { whereClauses.Add("t.terminal_id = @terminalId"); db.AddParameter("@terminalId", TerminalId); }
                if (!string.IsNullOrWhiteSpace(terminalName)) { whereClauses.Add("t.name ILIKE @terminalName"); db.AddParameter("@terminalName", "%" + terminalName + "%"); }

                var sql = new StringBuilder("SELECT COUNT(*) FROM master.terminal_area a INNER JOIN master.terminal t ON t.terminal_id = a.terminal_id");

                if (whereClauses.Count > 0)
                {
                    sql.Append(" WHERE " + string.Join(" AND ", whereClauses));
                }
                db.CommandText = sql.ToString();                        
                // COUNT(*) always returns one row, so the scalar is never null. It is converted to
                // int.
                return Convert.ToInt32(await db.ExecuteScalarAsync());
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Retrieves the terminal area details by their ID.
        /// </summary>
        /// <param name="id">The unique identifier of the terminal area.</param>
        /// <returns>A TerminalAreaDetailDto element.</returns>
        public async Task<TerminalAreaDetailDto?> GetByIdAsync(Guid id)
        {
            TerminalAreaDetailDto? result = null;
            try
            {
                await db.OpenAsync().ConfigureAwait(false);
                db.CommandText = "SELECT terminal_area_id, name, is_active, remark, created_by, created_datetime, modified_by, modified_datetime, terminal_id, terminal_name, terminal_status, terminal_remark, terminal_created_by, terminal_created_datetime, terminal_modified_by, terminal_modified_datetime FROM master.fn_terminal_area_get_by_id(@p_id)";
                db.AddParameter("@p_id", id);
                await db.ExecuteReaderAsync().ConfigureAwait(false);
                using (var dr = db.DBReader as NpgsqlDataReader)
                {
                    // The function is expected to return at most one row. Only the first row is
                    // read. When there are no rows the method returns null, not an empty DTO.
                    if (dr.HasRows)
                    {
                        result = new TerminalAreaDetailDto();
                        await dr.ReadAsync().ConfigureAwait(false);
                        result.Id = dr.GetGuid("terminal_area_id");
                        result.Name = dr.GetString("name");                        
                        result.Status = dr.GetBool("is_active", false);
                        result.Remark = dr.GetString("remark");
                        result.CreatedBy = ConvertHelper.NullToString(dr["created_by"]);
                        result.CreatedDate = ConvertHelper.NullToDateTime(dr["created_datetime"], DateTime.MinValue);
                        result.ModifiedBy = ConvertHelper.NullToString(dr["modified_by"]);
                        result.ModifiedDate = ConvertHelper.NullToDateTime(dr["modified_datetime"], DateTime.MinValue);

                        // The terminal is filled from the terminal columns of the same row, so a
                        // found area always comes back with its Terminal set.
                        result.Terminal ??= new TerminalDto();
                        result.Terminal.Id = dr.GetGuid("terminal_id");
                        result.Terminal.Name = dr.GetString("terminal_name");
                        result.Terminal.Status = dr.GetBool("terminal_status", false);
                        result.Terminal.Remark = dr.GetString("terminal_remark");
                        result.Terminal.CreatedBy = dr.GetString("terminal_created_by");
                        result.Terminal.CreatedDate = dr.GetDateTime("terminal_created_datetime", DateTime.MinValue);
                        result.Terminal.ModifiedBy = dr.GetString("terminal_modified_by");
                        result.Terminal.ModifiedDate = dr.GetDateTime("terminal_modified_datetime", DateTime.MinValue);
                    }
                    if (!dr.IsClosed){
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
        /// Checks if a terminal area with the specified ID exists in the database.
        /// </summary>
        /// <param name="id">The unique identifier to check.</param>
        /// <returns>True if the ID exists, false otherwise.</returns>
        public async Task<bool> CheckIdExistsAsync(Guid id)
        {
            try
            {
                await db.OpenAsync().ConfigureAwait(false);
                db.CommandText = "SELECT * FROM master.fn_terminal_area_check_id_exists(@p_id)";
                db.AddParameter("@p_id", id);
                // When the function returns null or DBNull, the result falls back to false, so a
                // missing answer is reported as "does not exist".
                return ConvertHelper.NullToBool(await db.ExecuteScalarAsync().ConfigureAwait(false), false);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Retrieves lookup items of TerminalArea based on status and terminal id if provided.
        /// </summary>
        /// <param name="status"></param>
        /// <param name="terminalId"></param>
        /// <returns>A list of TerminalArea lookup items with Terminal Area ID and name</returns>
        public async Task<List<TerminalAreaLookupDto>> GetLookupItemsAsync(bool status, Guid? terminalId = null)
        {
            List<TerminalAreaLookupDto> result = new List<TerminalAreaLookupDto>();
            try
            {
                await db.OpenAsync().ConfigureAwait(false);
                db.CommandText = "SELECT terminal_area_id, name FROM master.fn_terminal_area_lookup(@p_status, @p_terminal_id);";
                // The status argument is always sent. The terminal id becomes DBNull when it is
                // null, so the lookup function receives SQL NULL for "any terminal".
                db.AddParameter("@p_status", status.ToDBNull(false));
                db.AddParameter("@p_terminal_id", terminalId.ToDBNull());
                // The command is run as plain SQL text that calls the lookup function. It is not
                // run as a stored-procedure call.
                db.CommandType = CommandType.Text;
                await db.ExecuteReaderAsync().ConfigureAwait(false);
                using (var dr = db.DBReader as NpgsqlDataReader)
                {
                    // HasRows is checked before reading, so an empty result returns an empty list
                    // and never null.
                    if (dr.HasRows)
                    {
                        while (await dr.ReadAsync().ConfigureAwait(false))
                        {
                            var item = new TerminalAreaLookupDto
                            {
                                Id = dr.GetGuid("terminal_area_id"),
                                Name = dr.GetString("name")
                            };
                            result.Add(item);
                        }
                    }
                    if (!dr.IsClosed){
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
        /// Inserts a new terminal area into the database.
        /// </summary>
        /// <param name="data">The terminal area entity populated with the data to be inserted.</param>
        /// <param name="clientId">client_id(if client exist)</param>
        /// <returns>The number of records affected (should be 1 for a successful insert).</returns>
        public async Task<int> InsertAsync(Core.Entities.Masters.TerminalArea data, Guid clientId)
        {
            int result = 0;

            try
            {
                // Open connection if not already open
                await db.OpenAsync().ConfigureAwait(false);

                // Start transaction
                await db.BeginTransactionAsync().ConfigureAwait(false);

                // Insert into terminal_area table
                db.CommandText = "SELECT master.fn_terminal_area_create(@p_id, @p_terminal_id, @p_name, @p_is_active, @p_remark, @p_current_user)";
                db.AddParameter("@p_id", data.Id.ToDBNull());
                db.AddParameter("@p_terminal_id", data.TerminalId.ToDBNull());
                db.AddParameter("@p_name", data.Name.ToDBNull());
                db.AddParameter("@p_is_active", data.Status.ToDBNull(false));
                db.AddParameter("@p_remark", data.Remark.ToDBNull());
                // CreatedBy is passed to the database as the current user, and it is the audit
                // value the function records.
                db.AddParameter("@p_current_user", data.CreatedBy.ToDBNull(true));
                // The scalar returned by the function is converted to int and returned as the
                // affected-row count. A null result converts to 0.
                result = Convert.ToInt32(await db.ExecuteScalarAsync().ConfigureAwait(false));

                // Commit transaction after all operations succeed
                await db.CommitTransactionAsync().ConfigureAwait(false);
            }
            catch
            {
                // Rollback transaction if any operation fails
                if (db.DBTransaction != null)
                {
                    await db.DBTransaction.RollbackAsync();
                }
                throw;
            }
            return result;
        }

        /// <summary>
        /// Updates an existing terminal area in the database.
        /// </summary>
        /// <param name="data">The terminal area entity populated with the data to be updated.</param>
        /// <param name="clientId">client_id(if client exist)</param>
        /// <returns>The number of records affected (should be 1 for a successful update).</returns>
        public async Task<int> UpdateAsync(Core.Entities.Masters.TerminalArea data, Guid clientId)
        {
            int result = 0;

            try
            {
                // Open connection if not already open
                await db.OpenAsync().ConfigureAwait(false);
                // Start transaction
                await db.BeginTransactionAsync().ConfigureAwait(false);

                // Update record in terminal_area table
                db.CommandText = "SELECT master.fn_terminal_area_update(@p_id, @p_name, @p_is_active, @p_remark, @p_current_user)";
                db.AddParameter("@p_id", data.Id.ToDBNull());
                db.AddParameter("@p_name", data.Name.ToDBNull());
                db.AddParameter("@p_is_active", data.Status.ToDBNull(false));
                db.AddParameter("@p_remark", data.Remark.ToDBNull());
                // ModifiedBy is passed as the current user, and it is the audit value the update
                // records.
                db.AddParameter("@p_current_user", data.ModifiedBy.ToDBNull());
                // A null scalar converts to 0, which callers can read as "no row updated".
                result = Convert.ToInt32(await db.ExecuteScalarAsync().ConfigureAwait(false));

                // Commit transaction after all operations succeed
                await db.CommitTransactionAsync().ConfigureAwait(false);
            }
            catch
            {
                // Rollback transaction if any operation fails
                if (db.DBTransaction != null)
                {
                    await db.RollbackAsync();
                }
                throw;
            }
            return result;
        }

        /// <summary>
        /// Deletes a terminal area from the database based on their ID.
        /// </summary>
        /// <param name="data">The terminal area entity containing the ID of the record to delete.</param>
        /// <param name="clientId">client_id(if client exist)</param>
        /// <returns>The number of records affected (should be 1 for a successful delete).</returns>
        public async Task<int> DeleteAsync(Core.Entities.Masters.TerminalArea data, Guid clientId)
        {
            int result = 0;

            try
            {
                // Open connection if not already open
                await db.OpenAsync().ConfigureAwait(false);
                // Start transaction
                await db.BeginTransactionAsync().ConfigureAwait(false);

                // Delete terminal_area record
                db.CommandText = "SELECT master.fn_terminal_area_delete(@p_id)";
                db.AddParameter("@p_id", data.Id.ToDBNull());
                result = Convert.ToInt32(await db.ExecuteScalarAsync().ConfigureAwait(false));

                // Commit transaction after all operations succeed
                await db.CommitTransactionAsync().ConfigureAwait(false);
            }
            catch
            {
                // Rollback transaction if any operation fails
                if (db.DBTransaction != null)
                {
                    await db.RollbackAsync().ConfigureAwait(false);
                }
                throw;
            }
            return result;
        }
    }
}
