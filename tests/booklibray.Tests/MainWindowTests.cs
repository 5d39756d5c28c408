/*
 * Opens the main form over the SQLite file and checks what it builds. It checks the tables it
 * creates, the nesting of the category tree, and the book list shown for a selected category. The
 * last test calls SQLiteHelper directly to see how it reports failing statements.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Sylevex.SQLHelper;
using Xunit;

namespace booklibray.Tests
{
    public class MainWindowTests : Library
    {
        [Fact]
        public void StartCreatesBothTablesAndKeepsAnExistingFile()
        {
            Open();
            // The first Open on a new file creates exactly these two tables.
            Assert.Equal(new[] { "books", "treenodes" }, Rows("select name from sqlite_master order by name").Cast<System.Data.DataRow>().Select(r => r[0]).ToArray());
            Db.InsertOneNode("g1", "Kept", "root", 1, "normal");

            // A second Open keeps the existing file, so the row added between the two Opens still
            // shows.
            Open();
            Assert.Equal("Kept", Frm.treeView.Nodes.Cast<TreeNode>().Single().Text);
        }

        [Fact]
        public void TreeNestsCategoriesInDepthOrder()
        {
            Db.CreateDB();
            // The grandchild's row comes first, so only the order by depth puts its parent in place.
            Db.InsertOneNode("c", "Grandchild", "b", 3, "normal");
            Db.InsertOneNode("b", "Child", "a", 2, "normal");
            Db.InsertOneNode("a", "Top", "root", 1, "important");
            Open();

            TreeNode top = Frm.treeView.Nodes.Cast<TreeNode>().Single();
            Assert.Equal(new[] { "Top", "Child", "Grandchild" }, new[] { top.Text, top.Nodes[0].Text, top.Nodes[0].Nodes[0].Text });
            // An important node gets image 3, and normal nodes get 0.
            Assert.Equal(new[] { 3, 0, 0 }, new[] { top.ImageIndex, top.Nodes[0].ImageIndex, top.Nodes[0].Nodes[0].ImageIndex });
            Assert.Equal(Color.Red, top.ForeColor);
        }

        [Fact]
        public void SelectingACategoryListsItsBooks()
        {
            Db.CreateDB();
            Db.InsertOneNode("a", "Top", "root", 1, "normal");
            // 2048 bytes is what shows as "2 Kb" below: 2048 / 1024 = 2.
            string report = NewFile("report.pdf", 2048);
            string folder = Directory.CreateDirectory(Path.Combine(Dir, "papers")).FullName;
            // This file is never created, so its row points at a missing path.
            string lost = Path.Combine(Dir, "gone.txt");
            foreach (string path in new[] { report, folder, lost })
            {
                Db.InsertOneBooks("a", Path.GetFileName(path), path);
            }
            Db.UpdateBookPropertyByFullName("important", "a", report);
            Db.UpdateBookPropertyByFullName("favorite", "a", folder);
            Open();
            Select("Top");

            // Sorting by the full path gives a fixed order, gone.txt, papers, report.pdf, whatever
            // order the list uses.
            ListViewItem[] items = Frm.listView.Items.Cast<ListViewItem>().OrderBy(i => i.ToolTipText).ToArray();
            Assert.Equal(new[] { lost, folder, report }, items.Select(i => i.ToolTipText));
            // A missing file shows its name without extension, its extension, "-- lost --" as
            // size, and its folder. The favourite folder gets a "☆ " prefix, "dir" and "--", and
            // only the important report is red.
            Assert.Equal(new[] { "gone", ".txt", "-- lost --", Dir }, items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
            Assert.Equal(new[] { "☆ papers", "dir", "--", Dir }, items[1].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
            Assert.Equal(new[] { "report", ".pdf", "2 Kb", Dir }, items[2].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
            Assert.Equal(new[] { Color.Black, Color.Black, Color.Red }, items.Select(i => i.ForeColor));

            // A folder's listing keeps each file's path for opening it.
            Frm.listView.ShowFiles(Dir);
            // The folder listing shows report.pdf but not the papers subfolder.
            Assert.Equal(new[] { report }, Frm.listView.Items.Cast<ListViewItem>().Select(i => i.ToolTipText));
        }

        [Fact]
        public void SQLiteHelperShowsAnErrorAndAnswersMinusOneOrNull()
        {
            Db.CreateDB();
            SQLiteHelper helper = new SQLiteHelper(Database.getSQLiteConnstring(DbFile, null));
            int changed = 0;
            System.Data.DataSet ds = new System.Data.DataSet();

            var captions = Answer(DialogResult.OK, () =>
            {
                // Both statements fail on the missing table, and each shows an error dialog
                // answered OK. Execute then gives -1 and GetDs gives null.
                changed = helper.Execute("update nosuchtable set x = 1");
                ds = helper.GetDs("select * from nosuchtable", "t");
            });

            Assert.Equal(-1, changed);
            Assert.Null(ds);
            Assert.Equal(new[] { "错误", "错误" }, captions);
        }
    }
}
