/*
 * Stores a book library in a SQLite file next to the executable, using two tables. The treenodes
 * table holds a folder tree: each row is keyed by a guid string and stores its parent's guid and
 * its depth. The books table holds book rows that point at their node through nodeGuid. The
 * constructor fixes the file path and a shared Database wrapper, and CreateDB must run to create
 * the file and both tables when the file is missing. Every query is built by joining values into
 * SQL text, with SqlText doubling single quotes in each string value, and each book's class column
 * holds a number whose bits mark it important or favorite.
 */
using System;
using System.IO;
using System.Data;
using System.Windows.Forms;
using System.Data.SQLite;

namespace booklibray
{
    public class DBOperate
    {


        /// <summary>
        /// Shared wrapper used by the query methods; created once in the constructor for the path
        /// in strDBName.
        /// </summary>
        private Database myDatabase = null;
        private string strDBName = null;

        //默认数据库文件,如果没有，则创建一个
        public DBOperate(string dbName)
        {
            // The path is the executable's folder plus a backslash plus dbName, so "booklib.db3"
            // with a startup path of C:\app gives C:\app\booklib.db3.
            strDBName = Application.StartupPath + "\\" + dbName;

            myDatabase = new Database(strDBName);

        }

        /// <summary>
        /// 转义SQL字符串常量中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SqlText(string value)
        {
            // Doubling keeps a quote inside the SQL literal: O'Neil becomes O''Neil, which SQLite
            // reads back as O'Neil. A null passes through, and joining null into a C# string adds
            // nothing, so a null value is compared against ''.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 创建数据库文件,文件名为booklib.db3
        /// </summary>
        public void CreateDB()
        {
            //如果不存在，就创建一个新的
            if (!File.Exists(strDBName))
            {

                // Runs only when the file is absent; for an existing file no table is checked or
                // created.
                SQLiteConnection.CreateFile(strDBName);
                //创建对应的数据表treenodes,books

                if (CreateTableNodes() < 0)
                {
                    MessageBox.Show("创建树形目录数据表失败！");
                }

                // A negative Execute result is treated as failure. A failed treenodes table only
                // shows a message, and the books table is still attempted.
                if (CreateTableBooks() < 0)
                {
                    MessageBox.Show("创建文件目录数据表失败！");
                }

            }

        }


        /// <summary>
        /// 创建树形结构数据表treenodes
        /// </summary>
        /// <returns></returns>
        private int CreateTableNodes()
        {

            //注： depth表示深度，addition存储附加属性
            string sql = "create table treenodes (id integer PRIMARY KEY,nodeGuid char(40),Content char(50),ParentID char(40),Depth int,Addition varchar(80))";

            // Uses its own Database instance on the same path rather than the shared field.
            Database myDatabase = new Database(strDBName);
            return myDatabase.Execute(sql);
        }

        /// <summary>
        /// 创建文件库数据表books
        /// </summary>
        /// <returns></returns>
        private int CreateTableBooks()
        {
            //nodeGuid为图书所在节点的guid
            string sql = "create table books (id integer PRIMARY KEY ,nodeGuid char(40), name char(40),filepath char(255),class varchar(20))";

            Database myDatabase = new Database(strDBName);
            return myDatabase.Execute(sql);
        }

        /// <summary>
        /// 备份数据文
        /// </summary>
        public void BackupDB()
        {
            try
            {
                // The overwrite flag replaces the previous .bck copy on each backup. Only
                // IOException is caught; other exceptions from File.Copy reach the caller.
                System.IO.File.Copy(strDBName, strDBName + ".bck", true);
                MessageBox.Show("文件备份成功！");
            }
            catch (System.IO.IOException IOe)
            {
                MessageBox.Show("文件备份失败！\r\n原因：\r\n" + IOe.ToString());
            }
        }

        /// <summary>
        /// 清除数据表中的行数据
        /// </summary>
        /// <param name="tableName">要清除数据的表名</param>
        public int ClearTableRecords(string tableName)
        {
            // The table name is quoted as an SQL identifier with embedded double quotes doubled.
            // This deletes all rows but keeps the table itself.
            string SQL = "delete from \"" + (tableName == null ? null : tableName.Replace("\"", "\"\"")) + "\"";
            return myDatabase.Execute(SQL);
        }

        /// <summary>
        /// 在给定节点guid下，获取books
        /// </summary>
        /// <param name="nodeguid"></param>
        /// <returns>nodeData 表名为books</returns>
        public DataSet GetBooksByNodeGuid(string nodeguid)
        {
            // Rows are sorted by the stored name, which is the possibly shortened one written by
            // InsertOneBooks.
            string SQL = "select * from books where nodeguid = '" + SqlText(nodeguid) + "' order by name";
            DataSet nodeData = myDatabase.Execute(SQL, "books");
            return nodeData;
        }

        /// <summary>
        /// 删除书籍 filepath='" + FullFileName + "' 同时节点guid为当前节点sGuid，
        /// </summary>
        /// <param name="sGuid"></param>
        /// <param name="FullFileName"></param>
        /// <returns></returns>
        public int DeleteBooksByFullName(string sGuid,string FullFileName)
        {
            
            // Both filepath and nodeguid must match, so the same file listed under other nodes
            // stays in place.
            string SQL = "delete from books where filepath='" + SqlText(FullFileName) + "'" + "and nodeguid ='" + SqlText(sGuid) + "'";
            int backValue = myDatabase.Execute(SQL);
            return backValue;
        }

        /// <summary>
        /// 删除该guid下的所有books
        /// </summary>
        /// <param name="sGuid"></param>
        /// <returns></returns>
        public int DeleteBooksByNodeGuid(string sGuid)
        {
            string SQL = "delete from books where nodeguid='" + SqlText(sGuid) + "'";
            int backValue = myDatabase.Execute(SQL);
            return backValue;
        }

        /// <summary>
        /// 删除节点，guid为给定的当前的guid
        /// </summary>
        /// <param name="sGuid"></param>
        /// <returns></returns>
        public int DeleteNodeByNodeGuid(string sGuid)
        {
            // Removes only this node's row; its books are removed separately through
            // DeleteBooksByNodeGuid, and child node rows are not touched here.
            string SQL = "delete from treenodes where nodeguid='" + SqlText(sGuid) + "'";
            int backValue = myDatabase.Execute(SQL);
            return backValue;
        }

        /// <summary>
        /// 获取该书的class属性，按sValue进行位操作后返回新值
        /// </summary>
        /// <param name="sValue"></param>
        /// <param name="sGuid"></param>
        /// <param name="FullFileName"></param>
        /// <returns></returns>
        private int GetBookPropertyByFullName(string sValue, string sGuid, string FullFileName)
        {
            // Returned unchanged when no matching book is found, and the update that follows then
            // matches no row either.
            int intvalue=0;

            //先获取该书该值
            string SQL1 = "select class from books where filepath='" + SqlText(FullFileName) + "'" + "and nodeguid ='" + SqlText(sGuid) + "'";
            DataSet ds = myDatabase.Execute(SQL1, "books");
            if (ds == null || ds.Tables[0].Rows.Count == 0)
            {
                return intvalue;
            }
            try
            {
                string StrValue = ds.Tables[0].Rows[0]["class"].ToString().Trim();
                // New books store "none" in class, which fails to parse and lands in the catch as
                // 0. Negative values or values above 65535 also throw and reset to 0.
                intvalue = Convert.ToUInt16(StrValue);
            }
            catch (Exception)
            {
                intvalue = 0;
            }

            // Worked example: "none" parses to 0, "important" gives 0|1 = 1, a later "favorite"
            // gives 1|2 = 3, and "unimportant" then gives 3 & ~1 = 2. Any other sValue (matching
            // is case-sensitive) returns the parsed value unchanged.
            switch (sValue)
            {
                case "important":
                    intvalue |= uImportant;  //添加uImportant
                    break;
                case "unimportant":
                    intvalue = intvalue & ~uImportant; //去掉uImportant
                    break;
                case "favorite":
                    intvalue |= uFavorite;  //添加uFavorite
                    break;
                case "unfavorite":
                    intvalue = intvalue & ~uFavorite; //去掉uFavorite
                    break;
            }
            return intvalue;

        }

        /// <summary>
        /// 更新书籍属性,根据 filepath更新，且节点guid 为当前节点guid
        /// 先获取该书该属性，并进行位操作，然后更新属性，最后返回backValue;
        /// </summary>
        /// <param name="sValue"></param>
        /// <param name="sGuid"></param>
        /// <param name="FullFileName"></param>
        /// <returns></returns>
        public int UpdateBookPropertyByFullName(string sValue, string sGuid, string FullFileName)
        {
            //先获取该书该属性，是否要进行位操作
            int propertiesValue = GetBookPropertyByFullName(sValue, sGuid, FullFileName);

            // The new number is written as text into class and replaces "none". With an
            // unrecognized sValue the same value, or "0", is written back.
            string SQL = "update  books set class='" + propertiesValue.ToString() + "' where filepath='" + SqlText(FullFileName)
                + "'" + "and nodeguid ='" + SqlText(sGuid) + "'";


            int backValue = myDatabase.Execute(SQL);
            return backValue;
        }

        /// <summary>
        /// 更新文件的父节点(父guid)(旧guid替换新旧guid) 
        /// </summary>
        /// <param name="sOldGuid"></param>
        /// <param name="sNewGuid"></param>
        /// <param name="FullFileName"></param>
        /// <returns></returns>
        public int UpdateBookNodeGuidByFullName(string sOldGuid, string sNewGuid, string FullFileName)
        {
            // The old guid is part of the where clause, so only the row under sOldGuid moves; rows
            // for the same file under other nodes stay where they are.
            string SQL = "update  books set nodeguid='" + SqlText(sNewGuid) + "' where filepath='" + SqlText(FullFileName)
                + "' " + "and nodeguid ='" + SqlText(sOldGuid) + "'";
            int backValue = myDatabase.Execute(SQL);
            return backValue;
        }

        /// <summary>
        ///更新节点父节点（当节点移动时）
        /// </summary>
        /// <param name="sParentGuid">新父节点guid</param>
        /// <param name="guid">当前节点guid</param>
        /// <returns></returns>
        public int UpdateParentNodeGuid(string sParentGuid, string guid)
        {
            // Changes only the parent link. Depth is updated separately through UpdateNodeDepth,
            // and descendants of the moved node are not touched here.
            string SQL = "update  treenodes set parentid='" + SqlText(sParentGuid) + "' where nodeguid='" + SqlText(guid) + "'";
            int backValue = myDatabase.Execute(SQL);
            return backValue;
        }


        /// <summary>
        /// 更新节点深度（当节点移动时）
        /// </summary>
        /// <param name="depth"></param>
        /// <param name="guid"></param>
        /// <returns></returns>
        public int UpdateNodeDepth(int depth, string guid)
        {
            // depth is an int, so it goes into the SQL unquoted and needs no escaping.
            string SQL = "update  treenodes set depth=" + depth + " where nodeguid='" + SqlText(guid) + "'";
            int backValue = myDatabase.Execute(SQL);
            return backValue;
        }


        /// <summary>
        /// 更新节点标签（节点名），这种树结构，文件名不能与节点名(同级)相同
        /// </summary>
        /// <param name="sValue"></param>
        /// <param name="guid"></param>
        /// <returns></returns>
        public int UpdateNodeLable(string sValue, string guid)
        {
            string SQL = "update  treenodes set content='" + SqlText(sValue) + "' where nodeguid='" + SqlText(guid) + "'";
            int backValue = myDatabase.Execute(SQL);
            return backValue;
        }

        /// <summary>
        /// 更新节点附加属性，指定guid对应的行的额外属性
        /// </summary>
        /// <param name="sValue">额外属性</param>
        /// <param name="guid">要更新的节点guid</param>
        /// <returns></returns>
        public int UpdateNodeProperty(string sValue, string guid)
        {
            string SQL = "update  treenodes set Addition='" + SqlText(sValue) + "' where nodeguid='" + SqlText(guid) + "'";
            int backValue = myDatabase.Execute(SQL);
            return backValue;
        }



        /// <summary>
        /// 判断到操作的图书是否在该节点中已经存在
        /// </summary>
        /// <param name="nodeGuid">当前节点guid</param>
        /// <param name="filepath">图书全名</param>
        /// <returns></returns>
        private bool IsRepeatBook(string nodeGuid, string filepath)
        {
            // Both columns must match exactly; the same file under a different node does not count
            // as a repeat.
            string SQL = "select * from books where nodeguid='" + SqlText(nodeGuid) + "' and filepath='" + SqlText(filepath) + "'";
            DataSet ds = myDatabase.Execute(SQL, "books");
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 将文件加入到数据表books
        /// </summary>
        /// <param name="nodeGuid">当前选择目录的Guid</param>
        /// <param name="name">所要插入的文件名</param>
        /// <param name="filepath">所要插入的文件的绝对路径</param> 
        /// <returns>成功返回插入sql的返回值，失败返回负值</returns>
        public int InsertOneBooks(string nodeGuid, string name, string filepath)
        {
            // On a duplicate the method shows a message and returns 0 without touching the table.
            if (IsRepeatBook(nodeGuid, filepath))
            {
                MessageBox.Show("该书已添加："+filepath);
                return 0;
            }


            string temp = name;
            // The name column is char(40): longer names become 37 characters plus "...", 40 in
            // all, so a 45-character name keeps its first 37.
            if (name.Length > 40)
            {
                temp = name.Substring(0, 37) + "...";
            }

            // class starts as "none", which the bit-handling methods read as 0, meaning no marks.
            string SQL = "insert into books (nodeGuid,name,filepath,class) values ('" + SqlText(nodeGuid) + "','" + SqlText(temp) + "','" + SqlText(filepath) + "','" + "none" + "')";
            return myDatabase.Execute(SQL);
        }

        /// <summary>
        ///向表TreeNodes中插入一条树节点
        /// </summary>
        /// <param name="nodeGuid">树节点的id主键</param>
        /// <param name="value">树节点的值</param>
        /// <param name="parentID">父节点的id</param>
        /// <param name="depth">树的深度</param>
        /// <returns>成功返回插入sql的返回值，失败返回负值</returns>
        public int InsertOneNode(string nodeGuid, string value, string parentID, int depth,string Addition)
        {
            // depth is written as a quoted value. Because the Depth column is declared int,
            // SQLite's integer affinity stores '2' as the integer 2, so ordering by depth stays
            // numeric.
            string SQL = "insert into treenodes (nodeGuid,Content,ParentID,depth,Addition) values ('" + SqlText(nodeGuid) + "','" + SqlText(value) + "','" + SqlText(parentID) + "','" + depth + "','"+SqlText(Addition)+"')";
            return myDatabase.Execute(SQL);
        }
        /// <summary>
        /// The flags combine as bits, so a class value of 3 means both important and favorite.
        /// </summary>
        public static readonly int uImportant = 0x01;  //采用位操作，分别为重要，
        public static readonly int uFavorite = 0x02;  //每个标记占一位

        
        /// <summary>
        /// 查询指定类型的图书集
        /// </summary>
        /// <param name="catalog">指定类型</param>
        /// <returns>是books表ds</returns>
        public DataSet GetBooksbyClass(string catalog)
        {
            string sql = "select * from books";
            int bit=0;
            // An unrecognized catalog leaves bit at 0, so the test below is never true and the
            // result is an empty table.
            switch (catalog)
            {
                case "favorite":
                    bit = uFavorite;
                    break;
                case "important":
                    bit = uImportant;
                    break;
            }
            // Every book row is loaded, and the filtering happens here in memory rather than in
            // the query.
            DataSet ds = myDatabase.Execute(sql, "books");
            if (ds!= null)
            {
                // Clone copies only the columns, giving an empty table of the same shape that
                // ImportRow fills with copies of the matching rows.
                DataTable dt = ds.Tables[0].Clone();
                foreach(DataRow dr in ds.Tables[0].Rows)
                {
                    int iValue = 0;
                    try
                    {
                        //获取图书记录的class属性值
                        string strValue = dr["class"].ToString().Trim();
                        // Unlike GetBookPropertyByFullName, this parses as Int32. Unparsable
                        // values such as "none" count as 0 and never match.
                        iValue = Convert.ToInt32(strValue);

                    }
                    catch
                    {
                        iValue = 0;
                    }
                    //按位与 位不同为0，同为非0
                    if ((iValue & bit) > 0)
                    {
                        dt.ImportRow(dr);
                    }

                }

                DataSet new_ds = new DataSet();
                new_ds.Tables.Add(dt);
                return new_ds;

            }
            // Returned when the query produced no DataSet.
            return null;
        }

        
        /// <summary>
        /// Ordering by depth puts every node of depth n before any node of depth n+1, so a parent
        /// with a smaller depth comes before its children. Ties within a depth are ordered by id.
        /// </summary>
        public DataSet GetTreeNodesOrderByDepth()
        {
            string sql = "select * from treenodes order by depth,id";
            return myDatabase.Execute(sql, "treenodes");
        }
        
        /// <summary>
        /// 查询关键词的图书集
        /// </summary>
        /// <param name="bookname">关键词</param>
        /// <returns>是books表ds</returns>
        public DataSet SearchBooksByName(string bookname)
        {
            // % and _ inside bookname are not escaped, so they act as wildcards, and an empty
            // string matches every book. SQLite's LIKE ignores case only for ASCII letters by
            // default.
            string sql = "select * from books where name like '%" + SqlText(bookname) + "%'";
            return  myDatabase.Execute(sql, "books");
           
        }
    }
}
