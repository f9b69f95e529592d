/*
 * Helpers for ADO.NET SQL Server commands: building commands and parameters, opening connections
 * on demand, and turning a reader's rows into objects. ExecuteReader opens the command's
 * connection if it is closed, then calls CreateObject once per row, which copies each column into
 * the public property of the same name, compared without case. Columns with no matching property
 * are ignored.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Reflection;
using System.Linq;
using DrawLogo.Library;

namespace DrawLogo.Data
{
    public static class DbManager
    {
        public static SqlConnection GetConnection()
        {
            return new SqlConnection(Constants.CONNECTION_STRING);
        }

        /// <summary>
        /// Defaults to a stored-procedure command, so cmdText is the procedure name unless another
        /// CommandType is passed.
        /// </summary>
        public static SqlCommand CreateCommand(this SqlConnection conn, string cmdText, CommandType cmdType = CommandType.StoredProcedure)
        {
            SqlCommand cmd = conn.CreateCommand();
            cmd.CommandType = cmdType;
            cmd.CommandText = cmdText;
            return cmd;
        }

        public static SqlParameter RegisterParameter(this SqlCommand cmd, string paramName, Object paramValue, SqlDbType dbType = SqlDbType.NVarChar, ParameterDirection direction = ParameterDirection.Input, int? size = null)
        {
            SqlParameter param = cmd.CreateParameter();
            param.ParameterName = paramName;
            param.SqlDbType = dbType;
            param.Direction = direction;
            // Output and ReturnValue parameters get no value; a null input is sent as DBNull.
            if (direction == ParameterDirection.Input || direction == ParameterDirection.InputOutput)
            {
                param.Value = paramValue == null ? DBNull.Value : paramValue;
            }

            // Size is set only when given, leaving the provider's default otherwise.
            if (size != null)
            {
                param.Size = (int)size;
            }

            cmd.Parameters.Add(param);
            return param;
        }

        public static IList<T> ExecuteReader<T>(this SqlCommand cmd) where T : new()
        {
            var items = new List<T>();
            cmd.Connection.TryOpen();
            // Each row is mapped before the next is read; the reader is closed after the last row.
            SqlDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                items.Add(CreateObject<T>(reader));
            }
            reader.Close();
            return items;
        }

        public static void TryOpen(this SqlConnection conn)
        {
            // open connection
            if (conn != null && conn.State == ConnectionState.Closed)
            {
                conn.Open();
            }
        }

        public static T CreateObject<T>(SqlDataReader curRow) where T : new()
        {
            T t = default(T);
            // For a class T the default is null, so a fresh instance is made to fill.
            if (t == null)
            {
                t = new T();
            }

            int fieldCount = curRow.FieldCount;

            for (int i = 0; i < fieldCount; i++)
            {
                string colName = curRow.GetName(i);
                PropertyInfo pi = t.GetType().GetProperties().FirstOrDefault(p => colName.Equals(p.Name, StringComparison.OrdinalIgnoreCase));
                if (pi != null)
                {
                    if (curRow.IsDBNull(i))
                    {
                        // A database NULL leaves a non-nullable value-type property at its current
                        // value, for example 0 for int, instead of failing.
                        if (IsNullableType(pi.PropertyType))
                        {
                            pi.SetValue(t, null, null);
                        }
                    }
                    else
                    {
                        try
                        {
                            // The value must already match the property type: an int column fits
                            // an int? property, but a decimal column into an int property raises
                            // ArgumentException, rethrown below with the property name.
                            pi.SetValue(t, curRow.GetValue(i), null);
                        }
                        catch (ArgumentException e)
                        {
                            throw new Exception(string.Format("Failed when fetching data to property [{0}] - [Reason]-> {1}", pi.Name, e.Message));
                        }
                    }
                }
            }
            return t;
        }

        /// <summary>
        /// Tells whether a property can hold null: string gives true, int? gives true, int gives
        /// false.
        /// </summary>
        public static bool IsNullableType(Type type)
        {
            // Reference types are always nullable
            if (!type.IsValueType)
            {
                return true;
            }

            // Value type nullable types must be Nullable<T>
            return (Nullable.GetUnderlyingType(type) != null);
        }
    }
}
