using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace Sylevex.SQLHelper
{
    public class SqlHelper
    {
        public SqlHelper()
        {

        }
        /// <summary>
        /// Static, so every instance shares one connection string and constructing any SqlHelper
        /// with a string changes it for all others.
        /// </summary>
        public static string conString = "";
        public SqlHelper(string connString)
        {
            conString = connString;
        }
        public DataSet RunProcReturn(string procName, string tbName)
        {
            SQLiteHelper _conMySql = new SQLiteHelper(conString);
            DataSet custDs = _conMySql.GetDs(procName, tbName);
            return custDs;
        }
        public DataSet RunProcReturn(string procName)
        {
            // Uses "abc" as the table name in the returned data set.
            return RunProcReturn(procName, "abc");
        }

        public int RunProc(string procName)
        {
            SQLiteHelper _conMySql = new SQLiteHelper(conString);

            return _conMySql.Execute(procName);

        }
        public int RunProc(string procName, SQLiteParameter[] prams)
        {
            SQLiteHelper _conMySql = new SQLiteHelper(conString);

            return _conMySql.Execute(procName, prams);
        }
        /// <summary>
        /// 生成参数对象
        /// </summary>
        /// <param name="ParamName">参数名</param>
        /// <param name="DbType">参数类型</param>
        /// <param name="Size">大小</param>
        /// <param name="Value">值</param>
        public SQLiteParameter MakeInParam(string ParamName, SqlDbType DbType, int Size, Object Value)
        {
            // Only the name and value are used; the type and size arguments are ignored.
            return new SQLiteParameter(ParamName, Value);
        }
        public object GetSingleObject(string SQLString)
        {
            SQLiteHelper _conMySql = new SQLiteHelper(conString);

            return _conMySql.ExecuteScalar(SQLString);
        }

        /// <summary>
        /// Judge whether the record exists
        /// </summary>
        /// <param name="uniqueKey">The only field of table ,if have more fields ,link with "," (Example.ID)</param>
        /// <param name="table">The table name which is queried</param>
        /// <param name="keyValue">The only value of unique key; for more fields, their values linked with "," in the same order</param>
        /// <returns>True if the record exists in database, otherwise false</returns>
        public bool IsRecordExist(string uniqueKey, string keyValue, string table)
        {
            // Only the key value is bound as a parameter; the column and table names are joined
            // into the statement text as given. Several fields are compared as their values linked
            // with ",".
            string sqlSelect = "select  " + uniqueKey + " from " + table + " where " + uniqueKey.Replace(",", " || ',' || ") + " = @keyValue";
            object ob;
            using (SQLiteConnection conn = new SQLiteConnection(conString))
            using (SQLiteCommand cmd = new SQLiteCommand(sqlSelect, conn))
            {
                // A null key value is sent as an empty string rather than as a database null.
                cmd.Parameters.AddWithValue("@keyValue", (object)keyValue ?? "");
                conn.Open();
                ob = cmd.ExecuteScalar();
            }

            // A row whose key column holds null reads the same as no row, so it counts as not
            // existing.
            if (object.Equals(ob, null) || object.Equals(ob, System.DBNull.Value))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 带事务  
        /// 执行多条SQL语句，实现数据库事务。
        /// </summary>
        /// <param name="lstSQL">多条SQL语句</param>		
        public bool ExecuteSqlTran(List<string> lstSQL, out int count)
        {
            SQLiteConnection conn = new SQLiteConnection(conString);
            conn.Open();
            SQLiteTransaction tx = conn.BeginTransaction();
            // Count is the sum of rows affected; after a rollback it still holds the rows from
            // statements run before the failure.
            count = 0;
            bool result = false;
            try
            {

                foreach (string strsql in lstSQL)
                {
                    // Each command runs on the connection of the open transaction; any
                    // SQLiteException rolls back every earlier statement in the list.
                    using (SQLiteCommand cmd = new SQLiteCommand(strsql,conn))
                    {
                        count += cmd.ExecuteNonQuery();
                    }
                }
                tx.Commit();
                result = true;
            }
            catch (SQLiteException E)
            {
                tx.Rollback();
                result = false;
                SQLiteHelper.ShowSQLErroInfo(E);
            }
            finally
            {
                // The caller's list is always emptied here, on success and on failure, so it
                // cannot be reused or inspected after the call.
                lstSQL.Clear();
                conn.Close();
            }
            return result;
        }
    }
}
