/*
 * A details-mode ListView that lists files either from database rows or from a directory on disk,
 * and opens the selected entry's path when it is activated. The constructor wires a
 * ListViewColumnSorter to ColumnClick, so clicking a header re-sorts by that column. The DataSet
 * overload reads filepath and class from each row, styles rows from class bits when viewstatus is
 * node, and fills the type, size and folder columns. Each item's ToolTipText carries its full
 * path, which OnItemActivate passes to Process.Start.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Data;

namespace booklibray
{
    class FileListView : ListView
    {
        private System.String strDirectory;
        private ListViewColumnSorter lvwColumnSorter;
        /// <summary>
        /// Set once the system image list is attached, so repeated calls to LoadListViewSysIcons do
        /// nothing.
        /// </summary>
        private bool bLoadSysIcon = false;
        /// <summary>
        /// Only in node status does ShowFiles(DataSet) apply the important and favourite styling
        /// from the class column.
        /// </summary>
        public viewStatus viewstatus = viewStatus.node;

        public FileListView()
        {
            this.View = System.Windows.Forms.View.Details;

            // The sorter starts with order None, whose Compare returns 0, so items keep insertion
            // order until a header is clicked.
            lvwColumnSorter = new ListViewColumnSorter();
            this.ListViewItemSorter = lvwColumnSorter;
            this.ColumnClick += new ColumnClickEventHandler(listView_ColumnClick);

            this.FullRowSelect = true;
            this.Columns.Add("Name", 150, HorizontalAlignment.Left);
            this.Columns.Add("type", 50, HorizontalAlignment.Left);
            this.Columns.Add("Size", 70, HorizontalAlignment.Left);
            this.Columns.Add("Path", 300, HorizontalAlignment.Left);
        }

        public void LoadListViewSysIcons()
        {
            if (!bLoadSysIcon)
            {
                IconFileHelper.ListViewSysImages(this);
                bLoadSysIcon = true;
            }
        }

        private void listView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Clicking the same column toggles direction, and a new column always starts
            // ascending. Example: clicking Name, Name, Size gives Name ascending, Name descending,
            // then Size ascending.
            if (e.Column == lvwColumnSorter.SortColumn)
            {
                // 如果单击的列号等于用于排序的列号，则取反ColumnSorter中的排序方式
                if (lvwColumnSorter.Order == SortOrder.Ascending)
                {
                    lvwColumnSorter.Order = SortOrder.Descending;
                }
                else
                {
                    lvwColumnSorter.Order = SortOrder.Ascending;
                }
            }
            else
            {
                // 如果单击的列号和用于排序的列号不同
                lvwColumnSorter.SortColumn = e.Column;
                lvwColumnSorter.Order = SortOrder.Ascending;
            }

            // 重新排序
            this.Sort();

        }

        public void ShowFiles(DataSet ds)
        {
            this.Items.Clear();

            // Clears first, so a null or empty result leaves the view blank instead of showing the
            // previous list; only the first table is read.
            if(ds == null || ds.Tables[0].Rows.Count == 0)
            {
                return;
            }

            string sFullFileName;
            FileInfo fileInfo;
            string sFileName;
            ListViewItem listViewItem;
            int nClass;

            foreach (DataRow row in ds.Tables[0].Rows)
            {
                sFullFileName = row["filepath"].ToString().Trim();
                fileInfo = new FileInfo(sFullFileName);
                // Strips the extension from the displayed name, e.g. report.pdf shows as report;
                // the extension goes to the type column instead.
                sFileName = fileInfo.Name.Substring(0, fileInfo.Name.Length - fileInfo.Extension.Length);

                listViewItem = new ListViewItem(sFileName);
                listViewItem.ImageIndex = IconFileHelper.FileIconIndex(sFullFileName);

                nClass = 0;
                // A missing, blank or non-numeric class value falls back to 0, meaning no flags
                // set.
                try
                {
                    nClass = Convert.ToInt32(row["class"].ToString().Trim());
                }
                catch
                {
                    nClass = 0;
                }

                listViewItem.ForeColor = System.Drawing.Color.Black;
                if (viewstatus == viewStatus.node)
                {                   
                    // class is treated as a bit set. Any overlap with the important flag gives red
                    // bold text, and the favourite flag adds a star prefix.
                    if ((nClass & DBOperate.uImportant) > 0)
                    {
                        listViewItem.ForeColor = System.Drawing.Color.Red;
                        listViewItem.Font = new Font(listViewItem.Font, listViewItem.Font.Style | FontStyle.Bold);
                    }

                    if ((nClass & DBOperate.uFavorite) > 0)
                    {
                        listViewItem.Text = "☆ " + sFileName;
                    }
                    
                }
                

                // FileInfo.Exists is false for folders, so the Directory.Exists test keeps
                // existing folders from being shown as lost. Missing paths still show their
                // extension, with a lost marker in the size column.
                if (!fileInfo.Exists && !Directory.Exists(sFullFileName))
                {
                    listViewItem.SubItems.Add(fileInfo.Extension.ToLower());
                    listViewItem.SubItems.Add("-- lost --");
                }
                else
                {
                    if ((fileInfo.Attributes & FileAttributes.Directory) != 0)
                    {
                        listViewItem.SubItems.Add("dir");
                        listViewItem.SubItems.Add("--");
                    }
                    else
                    {
                        listViewItem.SubItems.Add(fileInfo.Extension.ToLower());
                        listViewItem.SubItems.Add(FormatSize(fileInfo.Length));
                    }
                }
                
                // The Path column holds the containing folder, while the tooltip keeps the full
                // path used by OnItemActivate.
                listViewItem.SubItems.Add(fileInfo.DirectoryName);
                listViewItem.ToolTipText = sFullFileName;

                this.Items.Add(listViewItem);
            }
        }

        /// <summary>
        /// Integer division truncates, so 1536 bytes shows as 1 Kb and 1048575 as 1023 Kb. The
        /// first three limits fit in int; the terabyte limit needs the long literal to avoid
        /// overflow.
        /// </summary>
        private string FormatSize(long n)
        {
           if(n < 1024)
            {
                return n + " b";
            }
            else if( n < 1024 * 1024)
            {
                return (n / 1024) + " Kb";
            }
            else if( n < 1024 * 1024 * 1024)
            {
                return (n / 1024 / 1024) + " Mb";
            }
            else if( n < 1024L * 1024 * 1024 * 1024)
            {
                return (n / 1024 / 1024 / 1024) + " Gb";
            }
            else
            {
                return (n / 1024 / 1024 / 1024 / 1024) + " Tb";
            }
        }
        /// <summary>
        /// Fills the view straight from a folder on disk. Its subitems are byte length, last write
        /// time and attribute letters.
        /// </summary>
        public void ShowFiles(string strDirectory)
        {
            this.strDirectory = strDirectory;
            this.Items.Clear();
           
           //获取strDirectory目录下的文件信息
           DirectoryInfo Dir = new DirectoryInfo(strDirectory);
           FileInfo[] Files;
           try
           {
               Files = Dir.GetFiles();
           }
           catch
           {
               // If the folder cannot be read, the view stays empty because Items was already
               // cleared.
               return;
           }
           foreach (FileInfo Info in Files)
           {
               ListViewItem Item = new ListViewItem(Info.Name);
               // Image 0 is the default and image 1 marks .EXE files. The extension is upper-cased
               // first, so letter case does not matter.
               Item.ImageIndex = 0;
               string sExt = Path.GetExtension(Info.Name).ToUpper();
               switch(sExt)
               {
                   case ".EXE":
                       Item.ImageIndex = 1;
                       break;
               }

               Item.SubItems.Add(Info.Length.ToString());
               Item.SubItems.Add(Info.LastWriteTime.ToString());
               // Attribute letters are appended in a fixed order, e.g. an archived read-only file
               // gives AR.
               string s = "";
               if ((Info.Attributes & FileAttributes.Archive) != 0)
               {
                   s += "A";
               }
               if ((Info.Attributes & FileAttributes.Hidden) != 0)
               {
                   s += "H";
               }
               if ((Info.Attributes & FileAttributes.ReadOnly) != 0)
               {
                   s += "R";
               }
               if ((Info.Attributes & FileAttributes.System) != 0)
               {
                   s += "S";
               }
               Item.SubItems.Add(s);
               // OnItemActivate opens the path held here.
               Item.ToolTipText = Info.FullName;

               this.Items.Add(Item);
           }

        }

        protected override void OnItemActivate(EventArgs e)
        {
            base.OnItemActivate(e);
            // Each selected item is started separately; a failure on one path is swallowed, so the
            // rest still open.
            foreach(ListViewItem item in this.SelectedItems)
            {
                try
                {
                    System.Diagnostics.Process.Start(item.ToolTipText);
                }
                catch
                {

                }
            }
        }

    }
}
