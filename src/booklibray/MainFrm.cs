/*
 * Builds the main window in code, sends each user command to one DBOperate, and then redraws the
 * document list. The list's viewstatus records which of four views is shown. ShowView sets it and
 * ShowBooks reloads the matching rows, so every command that changes data ends with ShowBooks to
 * refresh the active view. Commands that act on a category get it from SelectedCategory, which
 * warns and yields null when nothing is selected. Documents enter through the open dialog or a
 * file drop, and ChangeBooks removes or marks them with one database call per selected item.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace booklibray
{
    /// <summary>
    /// 主窗口：左边是目录树，右边是文档列表
    /// </summary>
    public class MainFrm : Form
    {
        private DBOperate myDBOperate;
        internal MyTreeview treeView = new MyTreeview();
        internal FileListView listView = new FileListView();
        internal TextBox searchBox = new TextBox();
        internal Button searchButton = new Button();
        /// <summary>
        /// Holds the search box text from the moment the button was clicked. Later refreshes of the
        /// search view rerun this text even if the box has changed since.
        /// </summary>
        private string searchText = "";

        public MainFrm()
        {
            // Program.EnumWindowsProc finds a running copy by the word "文档" in this title.
            Text = "文档管理";
            Size = new Size(900, 600);

            // A relative file name; CreateDB runs on every start, before the tree is built from
            // the database.
            myDBOperate = new DBOperate("booklib.db3");
            myDBOperate.CreateDB();

            // MyTreeview uses images 0 and 2 for sub-categories, 3 and 4 for top-level ones.
            ImageList treeImages = new ImageList();
            // Adds node0.png to node4.png in order, so each image's index in the list equals its
            // number.
            for (int i = 0; i < 5; i++)
            {
                treeImages.Images.Add(ImageHelp.GetImage("booklibray.node" + i + ".png"));
            }
            treeView.ImageList = treeImages;
            treeView.Dock = DockStyle.Fill;
            // Keeps the selected category visible while the list has the focus.
            treeView.HideSelection = false;
            treeView.MyDatabase = myDBOperate;
            treeView.BuildTreeFromDatabase();
            treeView.EnableDragNode();
            // Any change of selection, including one made in code, switches the list back to the
            // category view.
            treeView.AfterSelect += delegate { ShowView(viewStatus.node); };
            // Clicking the category that is already selected raises no AfterSelect.
            treeView.NodeMouseClick += delegate (object sender, TreeNodeMouseClickEventArgs e)
            {
                // Reloads only when another view is shown, such as search results; in category
                // view, clicking the shown category does nothing.
                if (e.Node == treeView.SelectedNode && listView.viewstatus != viewStatus.node)
                {
                    ShowView(viewStatus.node);
                }
            };

            listView.Dock = DockStyle.Fill;
            listView.LoadListViewSysIcons();
            // Accepts files dropped from outside. Items dragged from the list carry
            // SelListViewItems rather than FileDrop, so the list does not take them back.
            listView.AllowDrop = true;
            listView.ItemDrag += listView_ItemDrag;
            listView.DragEnter += listView_DragEnter;
            listView.DragDrop += listView_DragDrop;

            SplitContainer split = new SplitContainer();
            split.Dock = DockStyle.Fill;
            split.Panel1.Controls.Add(treeView);
            split.Panel2.Controls.Add(listView);

            MenuStrip menu = new MenuStrip();
            menu.Items.Add(new ToolStripMenuItem("文件", null,
                new ToolStripMenuItem("添加文档…", null, AddBooksClick),
                new ToolStripMenuItem("备份数据库", null, delegate { myDBOperate.BackupDB(); })));
            menu.Items.Add(new ToolStripMenuItem("目录", null,
                new ToolStripMenuItem("新建大类", null, delegate { treeView.NewRootNode(); }),
                new ToolStripMenuItem("新建同级目录", null, delegate { treeView.NewBrotherNode(); }),
                new ToolStripMenuItem("新建子目录", null, delegate { treeView.NewSubNode(); }),
                new ToolStripMenuItem("重命名", null, RenameNodeClick),
                new ToolStripMenuItem("删除", null, delegate { treeView.RemoveNode(); ShowBooks(); }),
                new ToolStripMenuItem("标为重要", null, delegate { SetNodeImportant(true); }),
                new ToolStripMenuItem("取消重要", null, delegate { SetNodeImportant(false); })));
            // Removal and all four marks go through ChangeBooks. DeleteBooksByFullName is passed
            // as the per-item delegate and receives the category guid and the full path.
            menu.Items.Add(new ToolStripMenuItem("文档", null,
                new ToolStripMenuItem("从目录中移除", null, delegate { ChangeBooks(myDBOperate.DeleteBooksByFullName); }),
                new ToolStripMenuItem("标为重要", null, delegate { MarkBooks("important"); }),
                new ToolStripMenuItem("取消重要", null, delegate { MarkBooks("unimportant"); }),
                new ToolStripMenuItem("收藏", null, delegate { MarkBooks("favorite"); }),
                new ToolStripMenuItem("取消收藏", null, delegate { MarkBooks("unfavorite"); })));
            menu.Items.Add(new ToolStripMenuItem("查看", null,
                new ToolStripMenuItem("收藏的文档", null, delegate { ShowView(viewStatus.favorite); }),
                new ToolStripMenuItem("重要的文档", null, delegate { ShowView(viewStatus.important); })));

            Panel searchPanel = new Panel();
            searchPanel.Dock = DockStyle.Top;
            searchPanel.Height = 28;
            searchBox.SetBounds(3, 3, 200, 22);
            searchButton.SetBounds(206, 2, 60, 24);
            searchButton.Text = "搜索";
            // The box text is copied before ShowView, so ShowBooks searches for the new text.
            searchButton.Click += delegate { searchText = searchBox.Text; ShowView(viewStatus.search); };
            searchPanel.Controls.Add(searchBox);
            searchPanel.Controls.Add(searchButton);

            // Docked controls are laid out from the last one added. The menu takes the top edge,
            // the search panel goes below it, and the split fills the rest.
            Controls.Add(split);
            // Set once the split has its size, or Mono scales it with the window.
            split.SplitterDistance = 250;
            Controls.Add(searchPanel);
            Controls.Add(menu);
            MainMenuStrip = menu;
        }

        /// <summary>
        /// 选中的目录；未选择时提示用户并返回null
        /// </summary>
        private TreeNode SelectedCategory()
        {
            // The warning does not stop the method; callers still get null and must check for it.
            if (treeView.SelectedNode == null)
            {
                MessageBox.Show("请在左边树形结构选择目录！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            return treeView.SelectedNode;
        }

        private void ShowView(viewStatus status)
        {
            listView.viewstatus = status;
            ShowBooks();
        }

        /// <summary>
        /// 按当前的viewstatus重新显示文档列表
        /// </summary>
        private void ShowBooks()
        {
            DataSet ds = null;
            switch (listView.viewstatus)
            {
                case viewStatus.node:
                    if (treeView.SelectedNode != null)
                    {
                        // Each node's Tag holds its category guid as text.
                        ds = myDBOperate.GetBooksByNodeGuid(treeView.SelectedNode.Tag.ToString());
                    }
                    break;
                case viewStatus.favorite:
                    ds = myDBOperate.GetBooksbyClass("favorite");
                    break;
                case viewStatus.important:
                    ds = myDBOperate.GetBooksbyClass("important");
                    break;
                case viewStatus.search:
                    ds = myDBOperate.SearchBooksByName(searchText);
                    break;
            }
            // ds is still null here in category view when no category is selected.
            listView.ShowFiles(ds);
        }

        private void RenameNodeClick(object sender, EventArgs e)
        {
            TreeNode tn = SelectedCategory();
            if (tn != null)
            {
                // MyTreeview.OnNodeEditEnd stores the new name and switches LabelEdit off again.
                treeView.LabelEdit = true;
                tn.BeginEdit();
            }
        }

        private void SetNodeImportant(bool bImportant)
        {
            TreeNode tn = SelectedCategory();
            if (tn != null)
            {
                // The stored property changes first, then the node's look in the tree.
                myDBOperate.UpdateNodeProperty(bImportant ? "important" : "normal", tn.Tag.ToString());
                treeView.SetNodeImportant(tn, bImportant);
            }
        }

        private void AddBooksClick(object sender, EventArgs e)
        {
            // Checked before the dialog opens, so no files are picked when there is no category to
            // put them in. AddBooks checks again for the drop path.
            if (SelectedCategory() == null)
            {
                return;
            }
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Multiselect = true;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    AddBooks(dlg.FileNames);
                }
            }
        }

        /// <summary>
        /// 将文件或文件夹加入选中的目录
        /// </summary>
        private void AddBooks(string[] paths)
        {
            TreeNode tn = SelectedCategory();
            if (tn == null)
            {
                return;
            }
            foreach (string path in paths)
            {
                // The last path component is stored as the name, so a folder is stored under the
                // folder's own name.
                myDBOperate.InsertOneBooks(tn.Tag.ToString(), Path.GetFileName(path), path);
            }
            // One refresh after all inserts, not one per path.
            ShowBooks();
        }

        private void MarkBooks(string sValue)
        {
            // Wraps the mark value into ChangeBooks' per-item delegate.
            ChangeBooks((guid, path) => myDBOperate.UpdateBookPropertyByFullName(sValue, guid, path));
        }

        /// <summary>
        /// 对选中目录中每个选中的文档执行change(目录guid, 文档全名)，然后刷新列表
        /// </summary>
        private void ChangeBooks(Func<string, string, int> change)
        {
            TreeNode tn = SelectedCategory();
            if (tn == null)
            {
                return;
            }
            // Each item's ToolTipText serves as the document's full path; the delegate's return
            // value is not checked.
            foreach (ListViewItem item in listView.SelectedItems)
            {
                change(tn.Tag.ToString(), item.ToolTipText);
            }
            ShowBooks();
        }

        /// <summary>
        /// 拖动选中的文档，MyTreeview在目录上放下时读取"SelListViewItems"
        /// </summary>
        private void listView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // Copies the selection into an array, so the dragged data stays fixed even if the
            // selection changes during the drag.
            ListViewItem[] items = new ListViewItem[listView.SelectedItems.Count];
            listView.SelectedItems.CopyTo(items, 0);
            listView.DoDragDrop(new DataObject("SelListViewItems", items), DragDropEffects.Move);
        }

        private void listView_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Any other data leaves Effect at None, and the drop is refused.
                e.Effect = DragDropEffects.Copy;
            }
        }

        private void listView_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // With no category selected, AddBooks shows its warning and adds nothing.
                AddBooks((string[])e.Data.GetData(DataFormats.FileDrop));
            }
        }
    }
}
