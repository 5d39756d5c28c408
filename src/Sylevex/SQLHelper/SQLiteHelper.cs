/*
 * Runs SQL text against one SQLite database whose connection string is fixed at construction. Each
 * call builds its own connection and its own command or adapter, runs one statement, and disposes
 * them before it returns. No connection stays open between calls, and none is shared between them.
 */
using System.Data;
using System.Data.SQLite;
using System.Windows.Forms;

namespace Sylevex.SQLHelper
{
    /// <summary>
    /// Runs statements on the SQLite database named by the connection string. A SQLiteException
    /// is shown in a message box; Execute then returns -1, GetDs and ExecuteScalar return null.
    /// </summary>
    public class SQLiteHelper
    {
        private string conString;

        public SQLiteHelper(string connString)
        {
            conString = connString;
        }

        /// <summary>
        /// 查询，结果放入数据集中名为tableName的表
        /// </summary>
        public DataSet GetDs(string sql, string tableName)
        {
            try
            {
                // No Open call is needed here: the adapter's Fill opens the closed connection
                // itself and closes it again.
                using (SQLiteConnection conn = new SQLiteConnection(conString))
                using (SQLiteDataAdapter da = new SQLiteDataAdapter(sql, conn))
                {
                    DataSet ds = new DataSet();
                    da.Fill(ds, tableName);
                    return ds;
                }
            }
            catch (SQLiteException e)
            {
                ShowSQLErroInfo(e);
                return null;
            }
        }

        public int Execute(string sql)
        {
            // Passes null, which the overload below treats as no parameters.
            return Execute(sql, null);
        }

        /// <summary>
        /// 执行SQL语句，返回受影响的行数
        /// </summary>
        public int Execute(string sql, SQLiteParameter[] prams)
        {
            // Only SQLiteException is caught; any other exception from the connection string or
            // the command reaches the caller.
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(conString))
                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    if (prams != null)
                    {
                        cmd.Parameters.AddRange(prams);
                    }
                    conn.Open();
                    return cmd.ExecuteNonQuery();
                }
            }
            catch (SQLiteException e)
            {
                ShowSQLErroInfo(e);
                // This -1 can be told apart from a statement that changed 0 rows.
                return -1;
            }
        }

        /// <summary>
        /// 返回查询结果的第一行第一列
        /// </summary>
        public object ExecuteScalar(string sql)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(conString))
                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    conn.Open();
                    // ExecuteScalar also returns null for a query with no rows, so a null result
                    // alone does not show that an error occurred.
                    return cmd.ExecuteScalar();
                }
            }
            catch (SQLiteException e)
            {
                ShowSQLErroInfo(e);
                return null;
            }
        }

        public static void ShowSQLErroInfo(SQLiteException e)
        {
            MessageBox.Show("数据库执行错误: \n" + e.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
