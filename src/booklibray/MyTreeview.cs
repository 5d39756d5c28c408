/*
 * A TreeView of categories that mirrors the treenodes table reached through DBOperate, where each
 * node's Tag holds its GUID string and top-level rows have the parent ID "root".
 * BuildTreeFromDatabase loads the rows in depth order and attaches each one under the node whose
 * Tag matches its parent ID. Creating, renaming, deleting and drag-moving nodes write to the
 * database straight away, and a node move rebuilds the whole control from the table. Depth counts
 * from 1 at the top level in both the control helpers and the stored rows. The MyDatabase property
 * must be set before any method that reaches the database runs.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace booklibray
{
	/// <summary>
	/// 类说明：
	/// 利用数据库treenodes表生成树形目录结构，并允许用户进行相应的若干树形目录操作
	/// </summary>
	public class MyTreeview:TreeView
	{
        /// <summary>
        /// Dereferenced without a null check by every database-backed method, so it must be
        /// assigned through MyDatabase first.
        /// </summary>
        private DBOperate myDBOperate = null;

		/// <summary>
		/// Leave and BeforeSelect keep a green marker on the selection while focus is elsewhere;
		/// the label-edit handlers write renames to the database.
		/// </summary>
		public MyTreeview():base()
		{
			Leave +=new EventHandler(OnTreeviewLeave);
			BeforeSelect +=new TreeViewCancelEventHandler(OnTreeviewBeforeSelect);
			BeforeLabelEdit +=new NodeLabelEditEventHandler(OnNodeEditBegin);
			AfterLabelEdit +=new NodeLabelEditEventHandler(OnNodeEditEnd);
		}
        /// <summary>
        /// 类设置属性：
        /// 设置该类操作的数据库名称
        /// </summary>
        public DBOperate MyDatabase
        {
            set
            {
                myDBOperate = value;
            }
        }

        /// <summary>
        /// 利用数据库treenodes表创建树形结构
        /// </summary>
         public void BuildTreeFromDatabase()
         {
             BuildTreeFromDatabase(this);
         }
        /// <summary>
        /// 添加树形节点
        /// 首先清空原有的所有节点，
        /// 先查询出按节点深度排序的所有节点
        /// 建立根节点
        /// 再建立子节点
        /// 设置树的重要性
        /// 为节点设置图表
        /// </summary>
        /// <param name="tv"></param>
        public void BuildTreeFromDatabase(TreeView tv)
        {
            tv.Nodes.Clear();
            // Rows come ordered by depth so each parent is already in the control when its
            // children are reached; a null DataSet leaves the tree empty.
            System.Data.DataSet ds = myDBOperate.GetTreeNodesOrderByDepth();
            if (ds == null)
            {
                return;
            }
            foreach(System.Data.DataRow dr in ds.Tables[0].Rows)
            {
                // Top-level rows use images 3 and 4 (selected), sub-levels 0 and 2, the same pairs
                // NewRootNode and NewSubNode use.
                if (dr["parentID"].ToString().Trim() == "root")
                {
                    TreeNode tnn = new TreeNode();
                    tnn.Text = dr["content"].ToString().Trim();
                    tnn.Tag = dr["nodeguid"].ToString().Trim();
                    tnn.ImageIndex = 3;
                    tnn.SelectedImageIndex = 4;
                    string s2 = dr["addition"].ToString().Trim();
                    // "important" anywhere in the trimmed addition column makes the node bold and
                    // red.
                    SetNodeImportant(tnn,s2.Contains("important"));
                    tv.Nodes.Add(tnn);
                }
                else
                {
                    TreeNode tnn = new TreeNode();
                    tnn.Text = dr["content"].ToString().Trim();
                    tnn.Tag = dr["nodeguid"].ToString().Trim();
                    tnn.ImageIndex = 0;
                    tnn.SelectedImageIndex = 2;
                    string s2 = dr["addition"].ToString().Trim();
                    SetNodeImportant(tnn,s2.Contains("important"));
                    // The parent is found by a full search of the tree for every row; a row whose
                    // parent is not found is not added.
                    TreeNode t = getNodeByTag(tv,dr["parentID"].ToString().Trim());
                    if (t != null)
                    {
                        t.Nodes.Add(tnn);
                    }
                }
            }
        }
        /// <summary>
        /// 判断节点是否需要重点，如果需要则字体加粗并显示为红色
        /// </summary>
        /// <param name="tn"></param>
        /// <param name="bImportant"></param>
        public void SetNodeImportant(TreeNode tn,bool bImportant)
        {
            // A null node is ignored.
            if (tn == null)
            {
                return;
            }
            if (bImportant)
            {
                tn.ForeColor = Color.Red;
                // The new font derives from the control's font, so only the Bold flag changes: an
                // Italic control font gives Bold|Italic here and stays Italic in the else branch.
                tn.NodeFont = new Font(this.Font,FontStyle.Bold|this.Font.Style);
            }
            else
            {
                tn.ForeColor = Color.Black;
                tn.NodeFont = new Font(this.Font,this.Font.Style & ~FontStyle.Bold);
            }
        }
	
        /// <summary>
        /// 查询树形节点
        /// 查询出树的根节点
        /// 并查询根节点的所有节点，最终返回查询到的节点对象
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        private TreeNode getNodeByTag(TreeView tv,string tag)
        {
            // Stays null when no node matches, and also when tag is "root", because the search's
            // starting point (no node) carries that tag.
            TreeNode tn=null;
            SearchNodeByTag(tv,null,tag,ref tn);
            return tn;
        }
        /// <summary>
        /// 递归查找节点
        /// 在指定节点及其所有子节点中查找Tag标签与给定值相同的节点。
        /// </summary>
        /// <param name="tv"></param>
        /// <param name="tn"></param>
        /// <param name="tagg"></param>
        /// <param name="tnFind"></param>
        private void SearchNodeByTag(TreeView tv,TreeNode tn,string tagg,ref TreeNode tnFind)
        {
            // Depth-first search over tv; tn == null stands for the control's top level.
            string tagTemp;
            TreeNodeCollection tnc;
            if (tn == null)
            {
                tnc = tv.Nodes;
                tagTemp = "root";
            }
            else
            {
                tnc = tn.Nodes;
                tagTemp = tn.Tag.ToString();
            }
            // Descent stops below a match, but sibling branches are still searched, so with
            // duplicate tags the last match visited is kept in tnFind.
            if (tagTemp == tagg)
            {
                tnFind = tn;
                return;
            }
            foreach(TreeNode  t in tnc)
            {
                SearchNodeByTag(tv,t,tagg,ref tnFind);
            }
        }
        /// <summary>
        /// 保存树形到数据
        /// 如果节点是根节点则设置父节点为root，
        /// 如果不是，则使用该节点的Tag标签作为子节点的父节点标识
        /// 为当前的每一个节点创建数据库对象
        /// 再设置当前节点的深度
        /// 最后设置节点的类型为普通节点类型，会在addition属性中设置类型。
        /// </summary>
        /// <param name="tn"></param>
        /// <param name="nDepth"></param>
        private void saveTreeNode(TreeNode tn,int nDepth)
        {
            // Incrementing before the loop gives children of the level being walked depth
            // nDepth+1, so saveTreeNode(null,0) writes top-level nodes as 1 and their children as
            // 2.
            nDepth++;
            TreeNodeCollection tnc;
            string parentNodeTag;
            if (tn == null)
            {
                tnc= this.Nodes;
                parentNodeTag = "root";
            }
            else
            {
                tnc = tn.Nodes;
                parentNodeTag = tn.Tag.ToString();
            }
            foreach(TreeNode  t in tnc)
            {
                // Each node's row is inserted before its children's, and every row gets the
                // addition value "normal".
                myDBOperate.InsertOneNode(t.Tag.ToString(),t.Text,parentNodeTag,nDepth,"normal");
                saveTreeNode(t,nDepth);
            }
        }
        /// <summary>
        /// 树形保存到数据库表的调用方法
        /// 清空原有的树形节点，并重新创建树形节点
        /// </summary>
        private void SaveTreeToDatabase()
        {
            // The whole table is emptied first, then rewritten from the nodes currently in the
            // control.
            myDBOperate.ClearTableRecords("treenodes");
            saveTreeNode(null,0);
        }
        /// <summary>
        /// 取得节点的深度
        /// </summary>
        /// <param name="tn"></param>
        /// <returns></returns>
        private int getNodeDepth(TreeNode tn)
        {
            // Counts the node itself plus each ancestor: a top-level node gives 1, its child 2. tn
            // must not be null.
            int nDepth=0;
            do
            {
                tn = tn.Parent;
                nDepth++;
            }while(tn!=null);            
            return nDepth;
        }
        /// <summary>
        /// 根据Tag标签找到节点，确保其可见并展开，
        /// 并将TreeView控件的SelectedNode 属性设置为该节点
        /// </summary>
        /// <param name="sTag"></param>
        public void ExpandNodeByTag(TreeView tv, string sTag)
        {
            // sTag must match a node in tv, because the result is used without a null check.
            TreeNode tn = getNodeByTag(tv, sTag);

            tn.EnsureVisible();
            tn.Expand();
            tv.SelectedNode = tn;
        }
        /// <summary>
        /// 将TreeView a对象移动到树的节点B位置
        /// 节点B为空时移动到根节点下
        /// </summary>
        /// <param name="tnA"></param>
        /// <param name="tnB"></param>
        public void MoveTnA2TnB(TreeNode tnA,TreeNode tnB)
        {
            // Only the database changes here; the control keeps its old layout until the caller
            // rebuilds it. Depths are read from the nodes' current positions.
            if (tnB != null)
            {
                string guidA = tnA.Tag.ToString().Trim();
                string guidB = tnB.Tag.ToString().Trim();
                int depthA = getNodeDepth(tnA);
                int depthB = getNodeDepth(tnB);

                myDBOperate.UpdateParentNodeGuid(guidB, guidA);
                // Already one level below B means the depth of A and its sub-tree stays valid, so
                // only the parent GUID is written.
                if (depthA == depthB + 1)
                {
                    return;
                }
                else
                {
                    // Example: A at depth 3 dropped on B at depth 1 becomes 2, its children 3 and
                    // grandchildren 4.
                    depthA = depthB + 1;
                    myDBOperate.UpdateNodeDepth(depthA, guidA);
                    UpdateSubNodesDepth(tnA, depthA);
                }
            }
            else
            {
                // A null target makes A a top-level row at depth 1.
                string guidA = tnA.Tag.ToString().Trim();
                myDBOperate.UpdateParentNodeGuid("root", guidA);
                int depthA = 1;
                myDBOperate.UpdateNodeDepth(depthA, guidA);
                UpdateSubNodesDepth(tnA, depthA);
            }
        }
        /// <summary>
        /// 更新节点深度，
        /// 遍历所有节点并执行myDBOperate.UpdateNodeDepth(nDepth,sTag)方法更新深度
        /// </summary>
        /// <param name="tn"></param>
        /// <param name="nDepth"></param>
        private void UpdateSubNodesDepth(TreeNode tn, int nDepth)
        {
            string sTag;
            // Incremented before the loop so direct children get the parent's depth plus one.
            nDepth++;
            foreach (TreeNode t in tn.Nodes)
            {
                sTag = t.Tag.ToString().Trim();
                myDBOperate.UpdateNodeDepth(nDepth, sTag);
                UpdateSubNodesDepth(t, nDepth);
            }
        }
        /// <summary>
        /// 新建一个根节点
        /// 创建一个新的TREENODE节点对象，文本为文档大类。
        /// 生成该对象的唯一标识号，作为节点的tag标签。
        /// 将节点的图片等信息挂接
        /// 将新建的节点添加到TreeView控件的Node集表中
        /// 使其处于可编辑的状态。beginEdit设置该节点为可编辑状态。
        /// 最后将该节点添加到数据库中，此处就可以在下次打开文档管理对话框时，将原有的节点加载出来了。
        /// </summary>
        public void NewRootNode()
        {
            TreeNode tn = new TreeNode();
            tn.Text = "文档大类";
         
            // "D" format gives 32 hex digits with hyphens; this string is the node's key in every
            // database call.
            tn.Tag = System.Guid.NewGuid().ToString("D");
            tn.ImageIndex = 3;
            tn.SelectedImageIndex = 4;
            this.Nodes.Add(tn);
            // Label editing is switched on just for this edit and switched off again in
            // OnNodeEditEnd.
            LabelEdit = true;
            tn.BeginEdit();
            // BeginEdit returns before the user finishes typing, so the row is stored with the
            // default text and the final name arrives through OnNodeEditEnd.
            myDBOperate.InsertOneNode(tn.Tag.ToString(),tn.Text,"root",1,"normal");
        }
        /// <summary>
        /// 新建同辈节点：
        /// 如果当前选中节点有父节点，则在父节点下新建子节点，
        /// 否则新建一个根节点。
        /// </summary>
        public void NewBrotherNode()
        {
            // With nothing selected, or a top-level node selected, the new node becomes a
            // top-level category.
            if (this.SelectedNode != null && this.SelectedNode.Parent != null)
            {
                NewSubNode(this.SelectedNode.Parent);
            }
            else
            {
                NewRootNode();
            }
        }
        /// <summary>
        /// 在当前选中节点下新建子节点
        /// </summary>
        public void NewSubNode()
        {
            NewSubNode(this.SelectedNode);
        }
        /// <summary>
        /// 统一创建新的子节点处理，创建节点对象TreeNode
        /// 为该节点创建图标
        /// 为该节点创建唯一的标识，这个标识是节点唯一号码
        /// 将该节点添加到父节点t的节点集中
        /// 设置属性为可编辑
        /// 将节点对象创建到数据库文件里面
        /// </summary>
        /// <param name="t"></param>
        public void NewSubNode(TreeNode t)
        {
        
            // A null parent creates nothing and only prompts the user to pick a parent.
            if (t != null)
            {
                TreeNode tn = new TreeNode();
                tn.Text = "文档子类";
                tn.Tag = System.Guid.NewGuid().ToString("D");
                tn.ImageIndex = 0;
                tn.SelectedImageIndex = 2;
                t.Nodes.Add(tn);
                tn.EnsureVisible();
                LabelEdit = true;
                tn.BeginEdit();
               
                // The depth is read after the node has been added under t, so it is t's depth plus
                // one.
                myDBOperate.InsertOneNode(tn.Tag.ToString(), tn.Text, t.Tag.ToString(), getNodeDepth(tn), "normal");
            }
            else
            {
                MessageBox.Show("请在左边树形结构选择要添加目录的父目录！","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// 将选定的目录树形节点移走，并删除该节点
        /// 获取树节点选择的节点信息，确认后将当前选择的节点移除，
        /// 清空数据库里面的节点数据
        /// </summary>
        public void RemoveNode()
        {
            TreeNode tn = this.SelectedNode;
            if (tn == null)
            {
                MessageBox.Show("未选择要删除的目录！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                // Nothing is deleted unless the user confirms with OK.
                if (MessageBox.Show("确定要删除该目录【"+tn.Text+"】？ \r\n\r\n该目录下面所有内容将会被删除，内容不可恢复！","警告",MessageBoxButtons.OKCancel,MessageBoxIcon.Warning) == DialogResult.OK)
                {
                    if (tn != null)
                    {
                        // The node's rows and its descendants' rows are deleted before the node
                        // leaves the control.
                        this.DeleteNodeInDatabase(tn);
                        tn.Remove();
                    }
                }
            }         
        }
        /// <summary>
        /// 从数据库中移除树形节点
        /// 获取TreeNode对象
        /// 将节点下面的book文档移除
        /// 将节点从数据库中移除
        /// 递归将对象所有节点都删除
        /// </summary>
        /// <param name="tn"></param>
        private void DeleteNodeInDatabase(TreeNode tn)
        {
            if (tn == null)
            {
                return;
            }
            // Pre-order: books filed under this node, then the node's own row, then each child the
            // same way.
            string sNodeTag = tn.Tag.ToString().Trim();
            myDBOperate.DeleteBooksByNodeGuid(sNodeTag);
            myDBOperate.DeleteNodeByNodeGuid(sNodeTag);
            foreach (TreeNode t in tn.Nodes)
            {
                this.DeleteNodeInDatabase(t);
            }
        }

        /// <summary>
        /// 开始编辑节点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnNodeEditBegin(object sender,NodeLabelEditEventArgs e)
        {
            ;
        }
        /// <summary>
        /// 编辑节点结束
        /// 首先判断输入的名称是否为空，如果为空则取消编辑状态，
        /// 如果不为空，则获取用户输入的新名称
        /// 并将新名称保存到数据库中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnNodeEditEnd(object sender,NodeLabelEditEventArgs e)
        {
            // Editing is switched off whatever the outcome, so a later click on a label does not
            // start an edit until LabelEdit is enabled again.
            LabelEdit = false;
            // WinForms passes a null Label when the text was not changed or the edit was
            // cancelled, so nothing is saved.
            if (e.Label == null)
            {
                return;
            }
            // An empty name is refused and the node keeps its previous text.
            if(e.Label == "")
            {
                e.CancelEdit = true;
                return;
            }
            e.Node.Text = e.Label;
            // The stored label is keyed by the node's trimmed GUID tag.
            myDBOperate.UpdateNodeLable(e.Label,e.Node.Tag.ToString().Trim());
        }
        /// <summary>
        /// 离开当前的目录编辑树
        /// 判断选中的节点是否为空，如果不为空则设置其背景色为绿色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTreeviewLeave(object sender,EventArgs e)
        {
            // Green marks the selected node while the tree lacks focus; OnTreeviewBeforeSelect
            // clears it when the selection moves.
            if (this.SelectedNode != null)
            {
                this.SelectedNode.BackColor = Color.Green;
            }
        }
        /// <summary>
        /// 树形节点在选择前的状态控制
        /// 如果当前选中节点不为空
        /// 则将节点的背景色设置为空
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTreeviewBeforeSelect(object sender,TreeViewCancelEventArgs e)
        {
            if (this.SelectedNode != null)
            {  
                this.SelectedNode.BackColor = Color.Empty;                        
            }
        }

        /// <summary>
        /// Node currently highlighted yellow during a drag, so treeView_DragOver can restore its
        /// colour once the pointer leaves it.
        /// </summary>
        private TreeNode tnLastDest =null;
        /// <summary>
        /// 启动允许鼠标拖动节点的方法
        /// </summary>
        public void EnableDragNode()
        {
            // Each call adds another subscription to the four drag events, so repeated calls
            // without DisableDragNode make every handler run more than once.
            this.AllowDrop=true;
            this.DragEnter+= new DragEventHandler(treeView_DragEnter);
            this.DragDrop+= new DragEventHandler(treeView_DragDrop);
            this.DragOver+=new DragEventHandler(treeView_DragOver);
            this.ItemDrag+=new ItemDragEventHandler(treeView_ItemDrag);
        }
        /// <summary>
        /// 停止允许鼠标拖动节点的方法
        /// </summary>
        public void DisableDragNode()
        {
            // Removing with new delegate instances works because delegates compare equal when
            // target and method match.
            this.AllowDrop = false;
            this.DragEnter -= new DragEventHandler(treeView_DragEnter);
            this.DragDrop -= new DragEventHandler(treeView_DragDrop);
            this.DragOver -= new DragEventHandler(treeView_DragOver);
            this.ItemDrag -= new ItemDragEventHandler(treeView_ItemDrag);
        }
        /// <summary>
        /// 允许鼠标拖动树形节点
        /// 如果用户点击鼠标的左键，则允许从一个节点拖动到另外一个节点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeView_ItemDrag(object sender,ItemDragEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                TreeView tr = (TreeView)sender;
                // The private format name "TreeNodeABC" is how DragEnter and DragDrop tell a
                // dragged tree node from dragged list items; only Move is offered as an allowed
                // effect.
                DataObject da = new System.Windows.Forms.DataObject("TreeNodeABC",e.Item);
                tr.DoDragDrop(da,DragDropEffects.Move);
            }
        }
        /// <summary>
        /// 拖动进入时的方法
        /// 拖动的数据为树形节点(TreeNodeABC)或文档列表项(SelListViewItems)时，
        /// 按住Ctrl键为复制，否则为移动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeView_DragEnter(Object sender,DragEventArgs e)
        {

            if ( e.Data.GetDataPresent("TreeNodeABC") )
            {
                // Bit 8 of KeyState is the Ctrl key, which selects Copy instead of Move.
                if  ( (e.KeyState & 8)!=0 )
                {
                    e.Effect = DragDropEffects.Copy;
                }
                else
                {
                    e.Effect = DragDropEffects.Move;
                }
            }
            else if ( e.Data.GetDataPresent("SelListViewItems") )
            {
                if ( (e.KeyState & 8)!=0 )
                {
                    e.Effect = DragDropEffects.Copy;
                }
                else
                {
                    e.Effect = DragDropEffects.Move;
                }
            }
        }
        /// <summary>
        /// 文档拖动的统一处理方法，分两种情况，
        /// 第一种是节点的移动处理方法
        /// 第二种是文档的移动处理方法
        /// 对于节点的移动，将鼠标停靠的节点获取出来，
        /// 排除目标为自身或原父节点的情况。
        /// 然后将移动结果保存到数据库中
        /// 然后调用 BuildTreeFromDatabase() 重新构造树形结构
        /// ExpandNodeByTag 展开并选中该节点。
        /// 对于文档的移动，对于每一个选择的文档，都要调用UpdateBookNodeGuidByFullName方法移动一遍，
        /// 然后展开并选中目标节点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeView_DragDrop(object sender,DragEventArgs e)
        {
            if (e.Data.GetDataPresent("TreeNodeABC"))
            {
                //移动节点时的处理
                TreeNode tn = (TreeNode)e.Data.GetData("TreeNodeABC");
                TreeView t = (TreeView)sender;
                // Drop coordinates are in screen space and must be converted before hit-testing
                // the node under the pointer.
                Point reletivePoint = t.PointToClient(new Point(e.X,e.Y));
                TreeNode dest = t.GetNodeAt(reletivePoint);
                // Dropping onto the node itself or onto its current parent changes nothing. The
                // same holds for dropping onto empty space with a node already at top level, and
                // onto one of the node's own sub-categories, which would make a cycle.
                for (TreeNode p = dest; p != null; p = p.Parent)
                {
                    if (p == tn)
                    {
                        return;
                    }
                }
                if(dest == null && tn.Parent ==null)
                {
                    return;
                }
                if (dest == tn.Parent)
                {
                    return;
                }
                // The move is written to the database, then the control is rebuilt because
                // MoveTnA2TnB leaves it unchanged.
                this.MoveTnA2TnB(tn,dest);
                BuildTreeFromDatabase();
                // The rebuild creates new TreeNode objects, so the moved node is found again by
                // its GUID; tn still holds the same Tag.
                ExpandNodeByTag(this, tn.Tag.ToString().Trim());
            }
            else if (e.Data.GetDataPresent("SelListViewItems"))
            {
                //移动文档时的处理
                TreeView t = (TreeView)sender;
                Point reletivePoint = t.PointToClient(new Point(e.X,e.Y));
                TreeNode dest = t.GetNodeAt(reletivePoint);
                // The books are taken to belong to the currently selected node, whose GUID is
                // passed as the source for every item.
                TreeNode tnSrc = this.SelectedNode;
                if (dest == null || tnSrc == null)
                {
                    return;
                }
                string srcNodeGuid = tnSrc.Tag.ToString().Trim();
                string destNodeGuid = dest.Tag.ToString().Trim();
                ListViewItem[] lvi =  (ListViewItem[])e.Data.GetData("SelListViewItems");
                foreach(ListViewItem tlvi in lvi)
                {
                    // Each item's ToolTipText is passed as the full-name argument that identifies
                    // the book row.
                    myDBOperate.UpdateBookNodeGuidByFullName(srcNodeGuid,destNodeGuid,tlvi.ToolTipText);
                }
                dest.Expand();
                this.SelectedNode = dest;
            }
        }
        /// <summary>
        /// 节点Hover移动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeView_DragOver(Object sender,DragEventArgs e)
        {

            TreeView t = (TreeView)sender;
            Point reletivePoint = t.PointToClient(new Point(e.X,e.Y));
            TreeNode dest = t.GetNodeAt(reletivePoint);
            // The pointer is still over the same node, so nothing is repainted on this mouse move.
            if (dest == tnLastDest)
            {
                return;
            }
            if (tnLastDest != null)
            {
                // The previous target goes back to green if it is the selected node, the colour
                // OnTreeviewLeave gives it, otherwise to the default colour.
                if (tnLastDest == SelectedNode)
                {
                    // The previous target goes back to green when it is the selected node;
                    // otherwise its colour is cleared.
                    tnLastDest.BackColor = Color.Green;
                }
                else
                {
                    tnLastDest.BackColor = Color.Empty;
                }
            }
            // Over empty space no node is highlighted and tracking is reset.
            if (dest == null)
            {
                tnLastDest = null;
                return;
            }
            dest.BackColor = Color.Yellow;
            tnLastDest = dest;
            // The hovered node opens so its children can be reached as drop targets.
            dest.Expand();       
        }
	}
}
