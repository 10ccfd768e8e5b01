/*
 * Reads an STS modular record and its KMF entries for a given sgc through functions in the master
 * schema. The lookup function returns flat rows, each repeating the modular columns next to at
 * most one KMF. GetSTSModularBySGC folds those rows back into one STS_Modular that holds a KMFS
 * list. Both methods use the injected connection object: open it, set the command text and
 * parameter, then execute.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Npgsql;
using Norrorix.Utilities.Helper;
using Microsoft.Extensions.Logging;
using Norrorix.Core.Entities.Externals;
using Norrorix.Core.Interfaces.Externals;
using Norrorix.DataAccess.DBConnections;

namespace Norrorix.DataAccess.Repository.Master.Externals
{
    public class STSModularRepository : ISTS_ModularRepository
    {
        private readonly ILogger<STS_Modular> _logger;
        private readonly PostgreSQL db;
        public STSModularRepository(ILogger<STS_Modular> logger, PostgreSQL dbConnection)
        {
            _logger = logger;
            db = dbConnection;
        }

        public async Task<STS_Modular> GetSTSModularBySGC(string sgc)
        {
            // The result starts as an empty object rather than null, so a sgc with no rows yields
            // a blank STS_Modular instead of null.
            var result = new STS_Modular();
            try
            {
                await db.OpenAsync().ConfigureAwait(false);

                db.CommandText = "SELECT * FROM master.fn_sts_modular_get_by_sgc(@p_sgc)";
                db.CommandType = CommandType.Text;
                db.AddParameter("@p_sgc", sgc);

                await db.ExecuteReaderAsync().ConfigureAwait(false);
                using (var dr = db.DBReader as NpgsqlDataReader)
                {
                    if (dr!.HasRows)
                    {
                        // Groups rows by modular_id, so the first row for an id creates the
                        // modular and later rows only add KMFs to it. For example, rows (7, kmf
                        // 1), (7, kmf 2) and (7, no kmf) give one modular with two KMFs.
                        var dicModular = new Dictionary<int, STS_Modular>();

                        while (await dr.ReadAsync().ConfigureAwait(false))
                        {
                            // Convert.ToInt32 throws on DBNull, so every row must carry a
                            // modular_id.
                            var modularId = Convert.ToInt32(dr["modular_id"]);

                            if (!dicModular.TryGetValue(modularId, out var currentModular))
                            {
                                currentModular = new STS_Modular
                                {
                                    Id = ConvertHelper.NullToInt(dr["modular_id"]),
                                    Number = ConvertHelper.NullToInt(dr["modular_number"]),
                                    ModularStr = ConvertHelper.NullToString(dr["modular_str"]),
                                    PortName = ConvertHelper.NullToString(dr["modular_port_name"]),
                                };
                                dicModular.Add(modularId, currentModular);
                                // result is reassigned each time a new modular_id appears. If the
                                // function returns several modulars, the one whose id appeared
                                // last is returned, while each KMF is still attached to its own
                                // modular.
                                result = currentModular;
                            }


                            // A row with no KMF has already created or found its modular above,
                            // and here it adds nothing to KMFS.
                            if (dr["kmf_id"] != DBNull.Value)
                            {
                                var kmf = new STS_KMF
                                {
                                    k_id = ConvertHelper.NullToInt(dr["kmf_id"]),
                                    kmfStr = ConvertHelper.NullToString(dr["kmf_str"]),
                                    Modular_id = ConvertHelper.NullToInt(dr["modular_id"])
                                };
                                currentModular!.KMFS.Add(kmf);
                            }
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
        /// Passes sgc as an int to the check function and converts its single scalar result with
        /// ConvertHelper.NullToBool.
        /// </summary>
        public async Task<bool> CheckSTSModularExists(int sgc)
        {
            try
            {
                await db.OpenAsync().ConfigureAwait(false);
                db.CommandText = "SELECT master.fn_sts_modular_check_by_sgc(@p_sgc)";
                db.CommandType = CommandType.Text;
                db.AddParameter("@p_sgc", sgc);

                return ConvertHelper.NullToBool(await db.ExecuteScalarAsync().ConfigureAwait(false));
            }
            catch
            {
                throw;
            }
        }
    }
}
