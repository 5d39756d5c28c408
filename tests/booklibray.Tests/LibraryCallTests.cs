/*
 * Runs SqlHelper against a SQLite file made by CreateDB, and runs the RSA registration helpers,
 * which need no database. Each SqlHelper test builds the helper from that file's connection string
 * in the constructor.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Sylevex.SQLHelper;
using Xunit;

namespace booklibray.Tests
{
    public class SqlHelperTests : Library
    {
        private readonly SqlHelper helper;

        public SqlHelperTests()
        {
            Db.CreateDB();
            helper = new SqlHelper(Database.getSQLiteConnstring(DbFile, null));
        }

        [Fact]
        public void StatementsChangeRowsAndQueriesReturnThem()
        {
            // RunProc returns the rows changed: 1 for each insert, then 2 for an update that
            // touches both rows.
            Assert.Equal(1, helper.RunProc("insert into books (name, filepath) values ('a', '/a')"));
            Assert.Equal(1, helper.RunProc("insert into books (name, filepath) values (@name, @path)",
                new[] { helper.MakeInParam("@name", SqlDbType.VarChar, 40, "b"), helper.MakeInParam("@path", SqlDbType.VarChar, 255, "/b") }));
            Assert.Equal(2, helper.RunProc("update books set class = 'x'"));

            Assert.Equal(new object[] { "a", "b" }, helper.RunProcReturn("select name from books order by id", "names").Tables["names"].Rows.Cast<DataRow>().Select(r => r[0]));
            // When no table name is given, the result table is named "abc".
            Assert.Equal(2, helper.RunProcReturn("select * from books").Tables["abc"].Rows.Count);
            Assert.Equal("b", helper.GetSingleObject("select name from books where filepath = '/b'"));
            Assert.True(helper.IsRecordExist("filepath", "/a", "books"));
            Assert.False(helper.IsRecordExist("filepath", "/c", "books"));
            // Comma-separated column and value lists pair up by position, and every pair must
            // match, so "b,/a" finds no row.
            Assert.True(helper.IsRecordExist("name,filepath", "a,/a", "books"));
            Assert.False(helper.IsRecordExist("name,filepath", "b,/a", "books"));
        }

        [Fact]
        public void ATransactionKeepsAllOfItsStatementsOrNone()
        {
            List<string> list = new List<string> { "insert into books (name) values ('a')", "insert into books (name) values ('b')" };
            int count;
            // On success the result is true, count holds the number of statements run, and the
            // list is emptied.
            Assert.True(helper.ExecuteSqlTran(list, out count));
            Assert.Equal(2, count);
            Assert.Empty(list);

            list.AddRange(new[] { "insert into books (name) values ('c')", "insert into nosuchtable values (1)" });
            bool committed = true;
            // The second statement fails, and the error dialog is answered OK. The call returns
            // false and still empties the list, and the count stays at 2, so the 'c' insert was
            // rolled back.
            Assert.Equal(new[] { "错误" }, Answer(DialogResult.OK, () => committed = helper.ExecuteSqlTran(list, out count)));
            Assert.False(committed);
            Assert.Empty(list);
            Assert.Equal(2L, helper.GetSingleObject("select count(*) from books"));
        }
    }

    public class RSATests
    {
        [Fact]
        public void ARegistrationCodeChecksOnlyWithItsMachineCode()
        {
            string publicKey, privateKey;
            RSA.GetRsaPairKey(out publicKey, out privateKey);
            string code = RSA.CalRegKeyCode(privateKey, "D12345678");

            Assert.True(RSA.CheckKey(publicKey, "D12345678", code));
            Assert.False(RSA.CheckKey(publicKey, "D12345679", code));
            // Swaps the first character for 'A' or 'B', whichever differs, so the code is certain
            // to change.
            Assert.False(RSA.CheckKey(publicKey, "D12345678", (code[0] == 'A' ? "B" : "A") + code.Substring(1)));
            Assert.False(RSA.CheckKey(publicKey, "D12345678", "not Base64!"));
            // A key element with no values gives an empty code instead of throwing.
            Assert.Equal("", RSA.CalRegKeyCode("<RSAKeyValue/>", "D12345678"));
        }

        [Fact]
        public void EveryDiskSerialReaderFailsUnderMonoSoTheCodeIsError()
        {
            // On the platform these tests run on, the result is the fixed text "ERROR".
            Assert.Equal("ERROR", RSA.GetEncyptHardDiskSerialNumber());
        }
    }
}
