/*
 * Lets the signed-in user browse their own folder under Documents\User Documents beside the app
 * root. A tree shows its subfolders, a grid lists the files in the selected one, and each row has
 * download and delete commands. The root node's value UserDocument is stripped from the selected
 * node's ValuePath to rebuild a relative folder path, so the other node values must be bare folder
 * names. Grid rows are built with each file's full path first, and the row commands treat cell 0
 * as that full path.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;

public partial class User_UserDocument : System.Web.UI.Page
{
    #region 加载
    protected void Page_Load(object sender, EventArgs e)
    {
        // Without a session id the page returns without redirecting and renders an empty tree and
        // grid.
        if (Session["SelnoRexUserId"] == null)
        {
            return;
        }
        if (!IsPostBack)
        {
            LoadDir();
        }
    }
    #endregion
    #region 加载目录
    /// <summary>
    /// 加载目录
    /// </summary>
    private void LoadDir()
    {
        string path = Server.MapPath("..");
        path = Path.GetDirectoryName(path.TrimEnd('\\', '/')) + "\\Documents\\User Documents\\" + Session["SelnoRexUserId"].ToString();
        // If the user has no folder yet, neither the tree nor the grid is filled.
        if (!Directory.Exists(path))
        {
            return;
        }
        TreeNode tn = new TreeNode();
        tn.Value = "UserDocument";
        tn.Text = "个人文档";
        treeDocument.Nodes.Add(tn);
        LoadDirInfo(path, tn);
        // The root is selected before LoadFileList so the grid first shows files at the top of the
        // user's folder.
        tn.Selected = true;
        LoadFileList();
    }
    /// <summary>
    /// 加载所有子目录
    /// </summary>
    /// <param name="paths"></param>
    /// <param name="Tn"></param>
    private void LoadDirInfo(string paths, TreeNode Tn)
    {
        // AllDirectories returns every descendant. Each path is split relative to the root and
        // walked, creating missing nodes on the way, so A\B builds A and then B under it,
        // whichever of A or A\B is listed first.
        string[] tempPaths = Directory.GetDirectories(paths, "*.*", SearchOption.AllDirectories);
        foreach (string p in tempPaths)
        {
            string tempDir = p.Substring(paths.Length + 1);
            string[] list = tempDir.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            TreeNode node = FindTreeNode(Tn, list[0]);
            if (node == null)
            {
                node = new TreeNode();
                node.Text = list[0];
                node.Value = list[0];
                Tn.ChildNodes.Add(node);
            }
            // Index 0 was handled above; each later part is found or added under the current node,
            // which then moves down one level.
            for (int i = 0; i < list.Length; i++)
            {
                if (i != 0)
                {
                    TreeNode tn = FindTreeNode(node, list[i]);
                    if (tn == null)
                    {
                        tn = new TreeNode();
                        tn.Text = list[i];
                        tn.Value = list[i];
                        node.ChildNodes.Add(tn);
                    }
                    node = tn;
                }
            }
        }

    }
    /// <summary>
    /// 查找节点
    /// </summary>
    /// <param name="tn"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    private TreeNode FindTreeNode(TreeNode tn, string key)
    {
        // Only direct children are searched, and the first node whose value matches is returned.
        foreach (TreeNode ptn in tn.ChildNodes)
        {
            if (ptn.Value == key)
            {
                return ptn;
            }
        }
        return null;
    }
    #endregion
    #region 加载文件目录
    private void LoadFile(string dir)
    {
        string path = Server.MapPath("..");
        // dir is empty for the root or starts with a separator, such as \A\B, so plain
        // concatenation yields the right folder.
        path = Path.GetDirectoryName(path.TrimEnd('\\', '/')) + "\\Documents\\User Documents\\" + Session["SelnoRexUserId"].ToString() + dir;
        string[] files = Directory.GetFiles(path, "*.*", SearchOption.TopDirectoryOnly);
        System.Data.DataTable dt = new DataTable("FileList");
        dt.Columns.Add("FilePath");
        dt.Columns.Add("FileName");
        dt.Columns.Add("FileDate");
        dt.Columns.Add("FileSize");
        foreach (string file in files)
        {
            FileInfo fileinfo = new FileInfo(file);
            DataRow dr = dt.NewRow();
            dr["FilePath"] = file;
            dr["FileName"] = Path.GetFileName(file);
            dr["FileDate"] = fileinfo.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss");
            // Integer division rounds down, so 1500 bytes shows "1(KB)" and anything under 1024
            // bytes shows "0(KB)".
            dr["FileSize"] = (fileinfo.Length / 1024).ToString() + "(KB)";
            dt.Rows.Add(dr);
        }
        grid_fileList.DataSource = dt;
        grid_fileList.DataBind();
        
    }
    /// <summary>
    /// 加载文件列表
    /// </summary>
    private void LoadFileList()
    {
        if (treeDocument.SelectedNode == null)
        {
            return;
        }
        // With the default "/" separator, node B under A gives the ValuePath "UserDocument/A/B",
        // which becomes "\A\B" after the prefix is cut and the slashes are swapped.
        string dirname = treeDocument.SelectedNode.ValuePath.Substring("UserDocument".Length).Replace("/", "\\");
        lab_dirname.Text = dirname;
        LoadFile(dirname);
    }
    #endregion
    #region 选择节点改变
    protected void treeDocument_SelectedNodeChanged(object sender, EventArgs e)
    {
        LoadFileList();
    } 
    #endregion
    #region 列表方法
    protected void grid_fileList_ItemCommand(object source, DataGridCommandEventArgs e)
    {
        // Both commands take the full path from cell 0 of the clicked row.
        switch (e.CommandName)
        {
            case "Download" :   
                FileDownload(e.Item.Cells[0].Text);
                break;
            case "Delfile":
                FileDel(e.Item.Cells[0].Text);
                break;
        }
    }
    /// <summary>
    /// 删除文件
    /// </summary>
    /// <param name="FullFileName"></param>
    private void FileDel(string FullFileName)
    {
        try
        {
            // After a delete the grid is reloaded for the selected folder; if the delete fails,
            // the grid is left as it was.
            File.Delete(FullFileName);
            LoadFileList();
        }
        catch
        {
        }
    }
    /// <summary>
    /// 文件下载
    /// </summary>
    /// <param name="FullFileName"></param>
    private void FileDownload(string FullFileName)
    {
        try
        {
            if (FullFileName == null)
                return;
            System.IO.FileInfo DownloadFile = new System.IO.FileInfo(FullFileName);

            // Output and headers are cleared so only the file bytes and the headers set below are
            // sent.
            Response.Clear();       //清除输出流数据和缓存
            Response.ClearHeaders();
            Response.Buffer = false;
            Response.ContentEncoding = System.Text.Encoding.GetEncoding("UTF-8");
            Response.ContentType = "application/octet-stream";
            Response.AppendHeader("Content-Disposition",
             "attachment;filename=" + HttpUtility.UrlEncode(DownloadFile.Name, System.Text.Encoding.UTF8));
            Response.AppendHeader("Content-Length", DownloadFile.Length.ToString());//输出流数据长度
            Response.WriteFile(DownloadFile.FullName);
            Response.Flush();           //输出流数据
            // Ending the response stops the page from rendering its markup after the file bytes.
            Response.End();             //将Buffer里的数据全部显示并且停止这网页
        }
        catch
        {
        }
    }
    #endregion

    protected void grid_fileList_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        if (e.Item.ItemType == ListItemType.Header)
        {
            return;
        }
        try
        {
            // Rows get the same hover background as the home page's user grid.
            e.Item.Attributes.Add("onmouseover", "this.style.backgroundImage='url(../HomeImage/dategrid_background.jpg)',this.style.fontWeight='';");
            e.Item.Attributes.Add("onmouseout", "this.style.backgroundImage='',this.style.fontWeight='';");
        }
        catch
        {
        }
    }
}
