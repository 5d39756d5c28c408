using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using booklibray;
using Xunit;

// SqlHelper keeps its connection string in a static field, and every test uses the one booklib.db3.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace booklibray.Tests
{
    /// <summary>
    /// A fresh booklib.db3 where MainFrm puts it, the main window opened on it, and the ways a user
    /// reaches its commands.
    /// </summary>
    public class Library : IDisposable
    {
        // DBOperate joins the startup folder and the name with a backslash.
        public static readonly string DbFile = Application.StartupPath + "\\booklib.db3";
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "booklib-" + Guid.NewGuid().ToString("N"));
        public DBOperate Db = new DBOperate("booklib.db3");
        public MainFrm Frm;

        public Library()
        {
            File.Delete(DbFile);
            File.Delete(DbFile + ".bck");
            Directory.CreateDirectory(Dir);
        }

        public MainFrm Open()
        {
            if (Frm != null)
            {
                Frm.Dispose();
            }
            Frm = new MainFrm();
            Frm.Show();
            Application.DoEvents();
            return Frm;
        }

        public void Dispose()
        {
            if (Frm != null)
            {
                Frm.Dispose();
            }
            Directory.Delete(Dir, true);
            File.Delete(DbFile);
            File.Delete(DbFile + ".bck");
        }

        public DataRowCollection Rows(string sql)
        {
            return new Database(DbFile).Execute(sql, "t").Tables[0].Rows;
        }

        public string NewFile(string name, int size)
        {
            string path = Path.Combine(Dir, name);
            System.IO.File.WriteAllBytes(path, new byte[size]);
            return path;
        }

        public TreeNode Node(string text)
        {
            return Find(Frm.treeView.Nodes, text);
        }

        private static TreeNode Find(TreeNodeCollection nodes, string text)
        {
            foreach (TreeNode tn in nodes)
            {
                TreeNode found = tn.Text == text ? tn : Find(tn.Nodes, text);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Selects the category, which lists its books, and then the given books in the list.
        /// </summary>
        public void Select(string category, params string[] books)
        {
            Frm.treeView.SelectedNode = Node(category);
            foreach (ListViewItem item in Frm.listView.Items)
            {
                item.Selected = books.Contains(item.Text);
            }
        }

        public List<string> Click(string menu, string item, DialogResult answer = DialogResult.OK)
        {
            ToolStripMenuItem top = Frm.MainMenuStrip.Items.Cast<ToolStripMenuItem>().Single(m => m.Text == menu);
            return Answer(answer, () => top.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == item).PerformClick());
        }

        public string[] Listed()
        {
            return Frm.listView.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
        }

        /// <summary>
        /// Runs action and answers each dialog it opens; returns the captions of those dialogs.
        /// </summary>
        public static List<string> Answer(DialogResult answer, Action action)
        {
            List<string> captions = new List<string>();
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (f.Modal && f.DialogResult == DialogResult.None)
                    {
                        captions.Add(f.Text);
                        f.DialogResult = answer;
                    }
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Dispose();
            }
            return captions;
        }

        /// <summary>
        /// Raises OnDragOver or OnDragDrop on the control at the given client point, as a drag
        /// passing or ending there does.
        /// </summary>
        public static void Drag(string on, Control target, IDataObject data, Point at)
        {
            Point p = target.PointToScreen(at);
            DragEventArgs e = new DragEventArgs(data, 0, p.X, p.Y, DragDropEffects.All, DragDropEffects.Move);
            typeof(Control).GetMethod(on, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { e });
        }

        public static Point Middle(TreeNode tn)
        {
            return new Point(tn.Bounds.X + tn.Bounds.Width / 2, tn.Bounds.Y + tn.Bounds.Height / 2);
        }
    }
}
