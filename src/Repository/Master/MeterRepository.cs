/*
 * Looks up a single meter by its meter number through the PostgreSQL function
 * master.fn_meter_get_by_no and maps the first returned row into a MeterDetailInternalDto. All
 * database work goes through the injected PostgreSQL wrapper, which carries command state between
 * steps, so the order matters: open, set the command text and type, add parameters, execute, then
 * read from its DBReader. When the function returns no rows, the result is null.
 */
using Microsoft.Extensions.Logging;
using Npgsql;
using System.Data;
using Norrorix.Application.Dtos.Master.Meter;
using Norrorix.Application.Interfaces.Masters;
using Norrorix.Core.Enums;
using Norrorix.Core.Enums.External;
using Norrorix.DataAccess.DBConnections;
using Norrorix.Utilities.Helper;

namespace Norrorix.DataAccess.Repository.Master
{
    public class MeterRepository : IMeterRepository
    {
        #region Common
        private readonly ILogger<MeterRepository> _logger;
        /// <summary>
        /// Shared wrapper that holds the command text, parameters and reader for each call, so a
        /// method must set these before executing.
        /// </summary>
        private readonly PostgreSQL db;
        #endregion

        #region Constructor
        public MeterRepository(ILogger<MeterRepository> logger,
            PostgreSQL dbConnection)
        {
            _logger = logger;
            db = dbConnection;
        }
        #endregion

        /// <summary>
        /// Reads at most the first row, even if the function returns several; returns null when
        /// there are no rows.
        /// </summary>
        public async Task<MeterDetailInternalDto?> GetMeterByNo(string meterNo)
        {
            MeterDetailInternalDto? result = null;
            try
            {
                await db.OpenAsync().ConfigureAwait(false);
                db.CommandText = "SELECT * FROM master.fn_meter_get_by_no(@p_meter_no)";
                db.CommandType = CommandType.Text;
                
                // The meter number is sent as a bound parameter instead of being spliced into the
                // SQL text.
                db.AddParameter("@p_meter_no", meterNo);

                await db.ExecuteReaderAsync().ConfigureAwait(false);
                // The reader is created by ExecuteReaderAsync inside the wrapper and fetched
                // afterwards through DBReader; the using disposes it when the method ends.
                using var dataReader = db.DBReader as NpgsqlDataReader;
                if (dataReader!.HasRows)
                {
                    await dataReader.ReadAsync().ConfigureAwait(false);
                    // SubClass is stored one higher than the enum value, so meter_class_id 1 maps
                    // to enum value 0 and 3 maps to 2.
                    result = new MeterDetailInternalDto()
                    {
                        Id = ConvertHelper.NullToInt(dataReader["meter_id"]),
                        Type = (EnumMeterType)ConvertHelper.NullToInt(dataReader["type"]),
                        SubClass = (EnumMeterSubClass)(ConvertHelper.NullToInt(dataReader["meter_class_id"]) - 1),
                        Model = ConvertHelper.NullToString(dataReader["model"]),
                        KRN = ConvertHelper.NullToInt(dataReader["krn"]),
                        MNO = ConvertHelper.NullToString(dataReader["mno"]),
                        MNONoCheck = ConvertHelper.NullToInt64(dataReader["mno_no_check"]),
                        SGC = ConvertHelper.NullToString(dataReader["sgc"]),
                        UsedSGC = ConvertHelper.NullToString(dataReader["used_sgc"]),
                        UsageAmperage = ConvertHelper.NullToDouble(dataReader["used_voltage_ampere"]),
                        TI = ConvertHelper.NullToInt(dataReader["ti"]),
                        Status = (EnumMeterStatus)ConvertHelper.NullToInt(dataReader["status"]),
                        Tag = ConvertHelper.NullToString(dataReader["tag"]),
                        Location = ConvertHelper.NullToString(dataReader["location"]),
                        Description = ConvertHelper.NullToString(dataReader["description"]),
                        CreatedBy = ConvertHelper.NullToString(dataReader["created_by"]),
                        CreatedDate = ConvertHelper.NullToDateTime(dataReader["created_datetime"]),
                        ModifiedBy = ConvertHelper.NullToString(dataReader["modified_by"]),
                        ModifiedDate = ConvertHelper.NullToDateTime(dataReader["modified_datetime"]),
                    };
                }
                // Closes the reader explicitly when it is still open, before the using disposes
                // it.
                if (dataReader is not null && !dataReader.IsClosed) await dataReader.CloseAsync().ConfigureAwait(false);
            }
            catch
            {
                // A bare throw rethrows the exception with its original stack trace.
                throw;
            }
            return result;
        }        
    }
}
