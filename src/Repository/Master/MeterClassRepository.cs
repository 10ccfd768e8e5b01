/*
 * Reads meter class rows from PostgreSQL through the injected PostgreSQL wrapper and maps them
 * into MeterSubClass objects. Each method opens the connection, sets a call to a
 * master.fn_meter_class_* function, binds the id where one is given, then either reads rows or
 * takes a scalar. GetAllAsync fills only id, name and unit, while GetByIdAsync also fills the
 * created and modified audit fields.
 */
using Microsoft.Extensions.Logging;
using Npgsql;
using Norrorix.Application.Interfaces.Masters;
using Norrorix.Core.Entities.Masters;
using Norrorix.DataAccess.DBConnections;
using Norrorix.Utilities.Helper;

namespace Norrorix.DataAccess.Repository.Master;

public class MeterClassRepository : IMeterClassRepository
{
    private readonly PostgreSQL db;
    private readonly ILogger<IMeterClassRepository> _logger;

    public MeterClassRepository(ILogger<IMeterClassRepository> logger, PostgreSQL dbConnection)
    {
        _logger = logger;
        db = dbConnection;
    }

    /// <summary>
    /// Returns every meter class from master.fn_meter_class_get_all. An empty result gives an empty
    /// list, never null.
    /// </summary>
    public async Task<List<MeterSubClass>> GetAllAsync()
    {
        List<MeterSubClass> result = new List<MeterSubClass>();
        try
        {
            await db.OpenAsync().ConfigureAwait(false);

            db.CommandText = "SELECT * FROM master.fn_meter_class_get_all();";
            await db.ExecuteReaderAsync().ConfigureAwait(false);

            using (NpgsqlDataReader dr = db.DBReader as NpgsqlDataReader)
            {
                if (dr.HasRows)
                {
                    while (await dr.ReadAsync().ConfigureAwait(false))
                    {
                        MeterSubClass item = new MeterSubClass();
                        // meter_class_id goes through Convert.ToInt32 rather than a NullTo helper,
                        // so a database NULL here throws InvalidCastException.
                        item.Id = Convert.ToInt32(dr["meter_class_id"]);
                        item.Name = dr["meter_class_name"].NullToString();
                        item.Unit = dr["meter_class_unit"].NullToString();

                        result.Add(item);
                    }
                }

                // The reader is closed before disposal, because Npgsql allows only one open reader
                // per connection on the reused wrapper.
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
    /// Returns the scalar from master.fn_meter_class_check_id_exists, converted by NullToBool. The
    /// id passes through IntToDBNull before binding.
    /// </summary>
    public async Task<bool> CheckIdExistsAsync(int meter_class_id)
    {
        try
        {
            await db.OpenAsync().ConfigureAwait(false);

            db.CommandText = "SELECT master.fn_meter_class_check_id_exists(@p_id);";
            db.AddParameter("@p_id", meter_class_id.IntToDBNull());

            return (await db.ExecuteScalarAsync().ConfigureAwait(false)).NullToBool();
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Returns null when the function yields no rows. Otherwise it maps only the first row,
    /// including the audit columns that GetAllAsync does not read.
    /// </summary>
    public async Task<MeterSubClass> GetByIdAsync(int meter_class_id)
    {
        MeterSubClass result = null;
        try
        {
            await db.OpenAsync().ConfigureAwait(false);

            db.CommandText = "SELECT * FROM master.fn_meter_class_get_by_id(@p_id);";
            db.AddParameter("p_id", meter_class_id.IntToDBNull());

            await db.ExecuteReaderAsync().ConfigureAwait(false);

            using (NpgsqlDataReader dr = db.DBReader as NpgsqlDataReader)
            {
                if (dr.HasRows)
                {
                    await dr.ReadAsync().ConfigureAwait(false);

                    result = new MeterSubClass();

                    result.Id = Convert.ToInt32(dr["meter_class_id"]);
                    result.Name = dr["meter_class_name"].NullToString();
                    result.Unit = dr["meter_class_unit"].NullToString();
                    result.CreatedBy = dr["created_by"].NullToString();
                    result.CreatedDate = dr["created_datetime"].NullToDateTime();
                    result.ModifiedBy = dr["modified_by"].NullToString();
                    result.ModifiedDate = dr["modified_datetime"].NullToDateTime();
                }

                if (!dr.IsClosed)
                {
                    await dr.CloseAsync().ConfigureAwait(false);
                }

                // The return sits inside the using block, so the reader is disposed as the method
                // exits.
                return result;
            }
        }
        catch
        {
            throw;
        }
    }
}
