/*
 * Drives the category menu and drag-and-drop on the tree control, then checks both the tree nodes
 * and the rows stored in treenodes. Each test starts from the same four categories: Top and Other
 * at depth 1 under root, Child under Top, and Grand under Child. Stored and StoredAll turn rows
 * into content|parentid|depth|addition strings, so a whole table state can be compared in one
 * assertion.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace booklibray.Tests
{
    public class CategoryTests : Library
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets this tree; the rows go in
        /// before BuildTreeFromDatabase so the tree shows them.
        /// </summary>
        public CategoryTests()
        {
            Open();
            Db.InsertOneNode("a", "Top", "root", 1, "normal");
            Db.InsertOneNode("b", "Child", "a", 2, "normal");
            Db.InsertOneNode("c", "Grand", "b", 3, "normal");
            Db.InsertOneNode("d", "Other", "root", 1, "normal");
            Frm.treeView.BuildTreeFromDatabase();
        }

        private string Stored(string guid)
        {
            // The guid is pasted into the query text, and [0] throws if no row has that guid.
            var row = Rows("select * from treenodes where nodeguid = '" + guid + "'")[0];
            return row["content"] + "|" + row["parentid"] + "|" + row["depth"] + "|" + row["addition"];
        }

        private string[] StoredAll()
        {
            // Ordering by id keeps insertion order, so rows a test adds come after the four seed
            // rows, which the Skip(4) calls rely on.
            return Rows("select nodeguid from treenodes order by id").Cast<System.Data.DataRow>().Select(r => Stored((string)r[0])).ToArray();
        }

        [Fact]
        public void NewTopLevelCategoryAndASiblingWithNothingSelected()
        {
            // With nothing selected, both items add a depth-1 row under root, listed after the
            // seeded Top and Other.
            Click("目录", "新建大类");
            Click("目录", "新建同级目录");

            Assert.Equal(new[] { "Top", "Other", "文档大类", "文档大类" }, Frm.treeView.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal(new[] { "文档大类|root|1|normal", "文档大类|root|1|normal" }, StoredAll().Skip(4));
        }

        [Fact]
        public void NewSubCategoryAndSiblingUnderTheSelectedOne()
        {
            // With no node selected, the sub-category item adds no row and Click returns a single
            // "提示" entry.
            Assert.Equal(new[] { "提示" }, Click("目录", "新建子目录"));

            Select("Child");
            Click("目录", "新建子目录");
            Select("Child");
            Click("目录", "新建同级目录");

            // The sub-category lands under Child (b) at depth 3, and Child's sibling goes under a
            // at depth 2, shown after Child.
            Assert.Equal(new[] { "文档子类|b|3|normal", "文档子类|a|2|normal" }, StoredAll().Skip(4));
            Assert.Equal(new[] { "Child", "文档子类" }, Node("Top").Nodes.Cast<TreeNode>().Select(n => n.Text));
        }

        private void Rename(string name)
        {
            Click("目录", "重命名");
            // Types into the edit box the tree makes visible while a label is edited;
            // EndEdit(false) commits rather than cancels.
            Frm.treeView.Controls.OfType<TextBox>().Single(t => t.Visible).Text = name;
            Frm.treeView.SelectedNode.EndEdit(false);
        }

        [Fact]
        public void RenameStoresTheNewNameAndRefusesAnEmptyOne()
        {
            Select("Child");
            Rename("Papers");
            // The empty name is refused: the assertions below show that both the node text and the
            // row keep "Papers".
            Rename("");

            Assert.Equal("Papers", Frm.treeView.SelectedNode.Text);
            Assert.Equal("Papers|a|2|normal", Stored("b"));
        }

        [Fact]
        public void DeleteRemovesSubCategoriesAndTheirBooks()
        {
            // Each category gets one book whose nodeguid is that category's guid.
            foreach (string guid in new[] { "a", "b", "c", "d" })
            {
                Db.InsertOneBooks(guid, guid, "/books/" + guid);
            }
            Select("Top");

            // Deleting Top also removes Child and Grand with their books, leaving only Other and
            // book d.
            Assert.Equal(new[] { "警告" }, Click("目录", "删除"));

            Assert.Equal(new[] { "Other|root|1|normal" }, StoredAll());
            Assert.Equal("d", Rows("select nodeguid from books").Cast<System.Data.DataRow>().Single()[0]);
            Assert.Equal(new[] { "Other" }, Frm.treeView.Nodes.Cast<TreeNode>().Select(n => n.Text));
        }

        [Fact]
        public void ImportanceIsStoredAndReadBack()
        {
            Select("Child");
            Click("目录", "标为重要");
            // Rebuilding reads the addition column back, so the colour and bold checks test what
            // the stored value produces.
            Frm.treeView.BuildTreeFromDatabase();
            Assert.Equal("Child|a|2|important", Stored("b"));
            Assert.Equal(Color.Red, Node("Child").ForeColor);
            Assert.True(Node("Child").NodeFont.Bold);

            // The rebuild made new nodes, so Child is selected again before the next menu action.
            Frm.treeView.SelectedNode = Node("Child");
            Click("目录", "取消重要");
            Frm.treeView.BuildTreeFromDatabase();
            Assert.Equal("Child|a|2|normal", Stored("b"));
            Assert.Equal(Color.Black, Node("Child").ForeColor);
        }

        [Fact]
        public void MovingACategoryStoresItsParentAndTheDepthsOfItsSubtree()
        {
            // Expanding puts every node on screen so Middle can give a point inside its bounds.
            Frm.treeView.ExpandAll();
            // Dropping Top on Other makes d its parent at depth 2, and its subtree shifts by the
            // same step: Child 2→3, Grand 3→4.
            Drag("OnDragDrop", Frm.treeView, new DataObject("TreeNodeABC", Node("Top")), Middle(Node("Other")));
            Assert.Equal(new[] { "Top|d|2|normal", "Child|a|3|normal", "Grand|b|4|normal", "Other|root|1|normal" }, StoredAll());
            Assert.Same(Node("Top"), Frm.treeView.SelectedNode);
            Assert.Same(Node("Other"), Node("Top").Parent);

            // A point near the bottom of the client area lies below every node, so Child moves to
            // root at depth 1 and Grand follows from 4 to 2.
            Drag("OnDragDrop", Frm.treeView, new DataObject("TreeNodeABC", Node("Child")), new Point(5, Frm.treeView.ClientSize.Height - 5));
            Assert.Equal(new[] { "Top|d|2|normal", "Child|root|1|normal", "Grand|b|2|normal", "Other|root|1|normal" }, StoredAll());
            Assert.Null(Node("Child").Parent);

            // Onto its own sub-category: nothing changes.
            Drag("OnDragDrop", Frm.treeView, new DataObject("TreeNodeABC", Node("Child")), Middle(Node("Grand")));
            Assert.Equal(new[] { "Top|d|2|normal", "Child|root|1|normal", "Grand|b|2|normal", "Other|root|1|normal" }, StoredAll());
            Assert.Same(Node("Child"), Node("Grand").Parent);
        }
    }
}
