/*
 * Runs the CHARGER_GED_DOCUMENT_PHOTOS stored procedure and maps every returned row into a list
 * through DbManager.ExecuteReader, wrapped in an SPResult whose Retour stays unset.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Collections.Generic;
using DrawLogo.Library;

namespace DrawLogo.Data
{
    public class Dao : IDisposable
    {
        public SPResult<IList<CHARGER_GED_DOCUMENT_PHOTOS_Data>> CHARGER_GED_DOCUMENT_PHOTOS()
        {
            SPResult<IList<CHARGER_GED_DOCUMENT_PHOTOS_Data>> result = new SPResult<IList<CHARGER_GED_DOCUMENT_PHOTOS_Data>>();
            // Needs a DbConnectionScope open on this thread; otherwise Current is null and this
            // call throws.
            SqlConnection conn = DbConnectionScope.Current.GetScopedConnection();
           
            SqlCommand cmd = new SqlCommand("CHARGER_GED_DOCUMENT_PHOTOS", conn);
            cmd.CommandType = CommandType.StoredProcedure;

            result.Data = cmd.ExecuteReader<CHARGER_GED_DOCUMENT_PHOTOS_Data>();
            return result;
        }

        public void Dispose()
        {
        }
    }
}
