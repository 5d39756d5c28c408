/*
 * Wraps a single SQLite data source. The constructor builds an unencrypted connection string from
 * a database path. Each Execute call then creates a fresh SqlHelper on that string and returns
 * either an integer result or a DataSet filled under the given table name. GetSQLErroInfoString
 * formats an exception's source and message for display.
 */
using System;
using System.Data;

using Sylevex.SQLHelper;

namespace booklibray
{
   
    class Database
    {
       private string strDBName;
       private string sqlConn;

       //SQLite
        public static string getSQLiteConnstring(string dbFullPath, string password)//获取SQLite的数据源连接
        {
            string connectionString = "";
            if (password != null)
            {//加密             
                connectionString = String.Format("Data Source={0};password={1}", dbFullPath, password);
            }
            else
            {//不加密              
                connectionString = String.Format("Data Source={0}", dbFullPath);//数据源路径    
            }
            return connectionString;

        }
       public Database(string sDbName)
       {
            strDBName = sDbName;
            // Passing null selects the no-password branch, so the string holds only the Data
            // Source.
            sqlConn = getSQLiteConnstring(strDBName, null);
       }
       public int Execute(string strSQL)
        {
            SqlHelper helper = new SqlHelper(sqlConn);
            return helper.RunProc(strSQL);

        }
        public DataSet Execute(string strSQL, string tableName)
        {
            SqlHelper helper = new SqlHelper(sqlConn);
            return helper.RunProcReturn(strSQL, tableName);
        }
       public static string GetSQLErroInfoString(Exception ex)
       {
           string strError = "\n数据库执行错误: ";
           strError = strError + "\n错误提供程序名称: " + ex.Source;
           strError = strError + "\n详细信息: " + ex.Message;
           return strError;
       }
    }
 }
