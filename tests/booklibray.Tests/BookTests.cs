/*
 * Checks the document list from end to end on a fresh database. Each test adds categories or
 * books, drives the window through menus, clicks, drags and reflected event methods, and compares
 * the names in the list with the rows in the books table. The constructor opens the window and
 * adds two top categories, Top with guid a and Other with guid d. It also writes a 10-byte
 * report.pdf and a 5-byte notes.txt.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace booklibray.Tests
{
    public class BookTests : Library
    {
        private readonly string report, notes;

        public BookTests()
        {
            Open();
            Db.InsertOneNode("a", "Top", "root", 1, "normal");
            Db.InsertOneNode("d", "Other", "root", 1, "normal");
            // The window was opened before these rows existed, so the tree is built again to show
            // them.
            Frm.treeView.BuildTreeFromDatabase();
            report = NewFile("report.pdf", 10);
            notes = NewFile("notes.txt", 5);
        }

        private void Add(string guid, params string[] paths)
        {
            foreach (string path in paths)
            {
                Db.InsertOneBooks(guid, Path.GetFileName(path), path);
            }
        }

        private string[] Stored()
        {
            // Gives one "nodeguid|name|class" string per stored book, in insertion order.
            return Rows("select * from books order by id").Cast<System.Data.DataRow>().Select(r => r["nodeguid"] + "|" + r["name"] + "|" + r["class"]).ToArray();
        }

        private List<string> DropFiles(params string[] paths)
        {
            // Answers each dialog the drop raises with OK and returns their captions.
            return Answer(DialogResult.OK, () => Drag("OnDragDrop", Frm.listView, new DataObject(DataFormats.FileDrop, paths), new Point(10, 10)));
        }

        [Fact]
        public void DroppedFilesAndFoldersAreAddedToTheSelectedCategory()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Dir, "papers")).FullName;
            // A 41-character stem plus ".pdf" is 45 characters and is stored as 37 characters plus
            // "...", 40 in all. The 36-character stem plus ".pdf" is exactly 40 and stays whole.
            string longName = NewFile(new string('x', 41) + ".pdf", 1);
            string name40 = NewFile(new string('y', 36) + ".pdf", 1);
            // With no category selected, the drop shows only the prompt dialog and stores nothing.
            Assert.Equal(new[] { "提示" }, DropFiles(report));

            Select("Top");
            // The second report is refused with a message.
            Assert.Single(DropFiles(report, folder, longName, name40, report));

            Assert.Equal(new[] { "a|report.pdf|none", "a|papers|none", "a|" + new string('x', 37) + "...|none", "a|" + new string('y', 36) + ".pdf|none" }, Stored());
            // The list shows names without extensions and the long name in full, while the table
            // keeps the shortened stored names.
            Assert.Equal(new[] { "papers", "report", new string('x', 41), new string('y', 36) }, Listed().OrderBy(s => s));
        }

        [Fact]
        public void RemovingTakesTheSelectedBooksOutOfTheCategory()
        {
            Add("a", report, notes);
            Select("Top", "report");
            Click("文档", "从目录中移除");

            Assert.Equal(new[] { "notes" }, Listed());
            Assert.Equal(new[] { "a|notes.txt|none" }, Stored());
        }

        [Fact]
        public void MarksAreSetAndTakenOff()
        {
            Add("a", report, notes);
            // Each command reloads the list, so the books are selected again before the next
            // command.
            Select("Top", "report", "notes");
            Click("文档", "标为重要");
            Select("Top", "report", "notes");
            Click("文档", "收藏");
            // A favourite book is listed with a "☆ " prefix.
            Select("Top", "☆ notes");
            Click("文档", "取消重要");
            Select("Top", "☆ notes");
            Click("文档", "取消收藏");

            // report keeps both marks and stores 3; notes lost both and stores 0.
            Assert.Equal(new[] { "a|report.pdf|3", "a|notes.txt|0" }, Stored());
            ListViewItem marked = Frm.listView.Items.Cast<ListViewItem>().Single(i => i.Text == "☆ report");
            Assert.Equal(Color.Red, marked.ForeColor);
        }

        [Fact]
        public void DraggingBooksOntoAnotherCategoryMovesThem()
        {
            Add("a", report, notes);
            Select("Top", "report");
            // Builds the data the same way listView_ItemDrag does.
            DataObject data = new DataObject("SelListViewItems", Frm.listView.SelectedItems.Cast<ListViewItem>().ToArray());
            // Passing over Top first and then Other moves the drop highlight off the selected
            // category.
            Drag("OnDragOver", Frm.treeView, data, Middle(Node("Top")));
            Drag("OnDragOver", Frm.treeView, data, Middle(Node("Other")));
            // The selected category goes back to the green that marks it while the tree has no focus.
            Assert.Equal(Color.Green, Node("Top").BackColor);
            Drag("OnDragDrop", Frm.treeView, data, Middle(Node("Other")));

            // The drop selects the target category, so the list now shows Other's books.
            Assert.Same(Node("Other"), Frm.treeView.SelectedNode);
            Assert.Equal(new[] { "report" }, Listed());
            Assert.Equal(new[] { "d|report.pdf|none", "a|notes.txt|none" }, Stored());
        }

        [Fact]
        public void FavouriteAndImportantViewsListMarkedBooksOfEveryCategory()
        {
            Add("a", report);
            Add("d", notes);
            // Sets the marks directly in the database, on books in different categories.
            Db.UpdateBookPropertyByFullName("favorite", "a", report);
            Db.UpdateBookPropertyByFullName("important", "d", notes);

            Click("查看", "收藏的文档");
            Assert.Equal(new[] { "report" }, Listed());
            Click("查看", "重要的文档");
            Assert.Equal(new[] { "notes" }, Listed());
            Assert.Equal(Color.Black, Frm.listView.Items[0].ForeColor);
        }

        [Fact]
        public void SearchFindsBooksByName()
        {
            Add("a", report);
            Add("d", notes);
            Frm.searchBox.Text = "port";
            Frm.searchButton.PerformClick();
            Assert.Equal(new[] { "report" }, Listed());

            Frm.searchBox.Text = "nothing";
            Frm.searchButton.PerformClick();
            Assert.Empty(Listed());
        }

        [Fact]
        public void ClickingTheSelectedCategoryAfterASearchListsItsBooksAgain()
        {
            Add("a", report, notes);
            Select("Top");
            Frm.searchBox.Text = "port";
            Frm.searchButton.PerformClick();
            Assert.Equal(new[] { "report" }, Listed());

            TreeNode top = Node("Top");
            TreeNodeMouseClickEventArgs click = new TreeNodeMouseClickEventArgs(top, MouseButtons.Left, 1, Middle(top).X, Middle(top).Y);
            // Raised through the protected method because the node is already selected. No
            // AfterSelect follows, so only the NodeMouseClick handler can reload the category.
            typeof(TreeView).GetMethod("OnNodeMouseClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Frm.treeView, new object[] { click });
            // Sorted, because the order of the listed books is not what this test checks.
            Assert.Equal(new[] { "notes", "report" }, Listed().OrderBy(n => n).ToArray());
        }

        [Fact]
        public void BackupHoldsTheSameRows()
        {
            Add("a", report, notes);
            // The backup command opens exactly one dialog, which is answered OK.
            Assert.Single(Click("文件", "备份数据库"));

            // The copy sits next to the database with ".bck" appended and is read as a database of
            // its own.
            var backup = new Database(DbFile + ".bck").Execute("select * from books order by id", "t").Tables[0].Rows;
            Assert.Equal(new object[] { report, notes }, backup.Cast<System.Data.DataRow>().Select(r => r["filepath"]));
        }

        [Fact]
        public void AColumnHeaderSortsTheListOneWayThenTheOther()
        {
            Add("a", report, notes);
            Select("Top");
            // Column 2 holds the sizes.
            MethodInfo columnClick = typeof(ListView).GetMethod("OnColumnClick", BindingFlags.NonPublic | BindingFlags.Instance);

            // Sizes compare as text: "10 b" before "5 b".
            columnClick.Invoke(Frm.listView, new object[] { new ColumnClickEventArgs(2) });
            Assert.Equal(new[] { "report", "notes" }, Listed());
            // A second click on the same header reverses the order.
            columnClick.Invoke(Frm.listView, new object[] { new ColumnClickEventArgs(2) });
            Assert.Equal(new[] { "notes", "report" }, Listed());
        }
    }
}
