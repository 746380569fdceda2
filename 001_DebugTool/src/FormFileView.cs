/*
 * Browses the save_datas folder, resolved against the current working directory, as a tree of
 * subfolders and .bmp files, and shows the selected bitmap zoomed in a picture box. Below the
 * root, each node's Text is the bare name and its Name is the full path that selection, expansion
 * and lookups match on. Expanding a node rebuilds its children from disk. A new file reported
 * through form_file_view_notify_new_file is found by walking to its folder, expanding it and
 * selecting the file node. Double-clicking the picture opens it in a reused FormImageShown, and a
 * button saves the selection as raw ONLY-Y bytes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace DebugTool
{
    public partial class FormFileView : Form
    {
        public FormFileView()
        {
            this.InitializeComponent();
        }

        // 生成路径文件
        static void save_raw(string dir_path, string file_name, byte[] by_data, int len)
        {
            // Creates save_datas and then dir_path, which may lie under it, and writes the first
            // len bytes of by_data to dir_path/file_name. Any failure, such as len beyond the
            // array length, is only reported through Commlog.LogReqStr_Do.
            try
            {
                if (!Directory.Exists("save_datas"))
                {
                    Directory.CreateDirectory("save_datas");
                }

                if (!Directory.Exists(dir_path))
                {
                    Directory.CreateDirectory(dir_path);
                }

                FileStream fs = new FileStream(dir_path + Path.DirectorySeparatorChar + file_name, FileMode.OpenOrCreate);
                BinaryWriter bw = new BinaryWriter(fs);

                bw.Write(by_data, 0, len);

                bw.Close();
                fs.Close();
            }
            catch
            {
                Commlog.LogReqStr_Do("保存RAW失败");
            }
        }

        /// <summary>
        /// Finds the node for filename inside folder path, where the folder must be a direct child
        /// of base_node, the save_datas root in every call here. The folder is matched by full
        /// path, re-found from the top of its ancestor chain, expanded if collapsed, and its
        /// children are searched for the file's full path. Returns null when either the folder or
        /// the file is not found.
        /// </summary>
        private TreeNode treeview_img_update_node(TreeNode base_node, string path, string filename)
        {
            TreeNode temp;
            TreeNode res;
            List<TreeNode> par_node_list = new List<TreeNode>();
            DirectoryInfo di = new DirectoryInfo(path);
            FileInfo fi = new FileInfo(path + Path.DirectorySeparatorChar + filename);

            if (path == null)
            {
                return null;
            }

            res = null;

            TreeNode dir_node = null;
            // Only base_node's direct children are searched, so a folder nested two levels deep is
            // never found here.
            foreach (TreeNode n in base_node.Nodes)
            {
                if (n.Name == di.FullName)
                {
                    par_node_list.Insert(0, n);
                    dir_node = n;
                    break;
                }
            }

            if (dir_node == null)
            {
                return null;
            }

            // Ancestors are inserted in front, so the list runs top-down; with the root as
            // base_node it is [root, folder].
            TreeNode temp_node = dir_node.Parent;

            while (temp_node != null)
            {
                par_node_list.Insert(0, temp_node);
                temp_node = temp_node.Parent;
            }


            if (par_node_list.Count <= 0)
            {
                return null;
            }

            temp = par_node_list[0];

            if (temp.IsExpanded == true)
            {
                temp.Expand();
            }

            // Each level is looked up by Name among the current children of the level above
            // instead of reusing the collected node objects. If nothing matches, temp stays at the
            // level above.
            for (int ii = 1; ii < par_node_list.Count; ii++)
            {
                foreach (TreeNode n in temp.Nodes)
                {
                    if (n.Name == par_node_list[ii].Name)
                    {
                        temp = n;
                        break;
                    }
                }
            }

            if (temp == null)
            {
                return null;
            }

            // Expanding fires BeforeExpand, which reloads this folder's children from disk and so
            // picks up the new file.
            if (temp.IsExpanded == false)
            {
                // Selecting the folder first makes BeforeExpand rebuild this folder itself rather
                // than an earlier selection that lies inside it.
                treeview_image_list.SelectedNode = temp;
                temp.Expand();
            }

            // A folder that was already expanded is not reloaded, so a file added since then is
            // missed and null is returned, and the caller then rebuilds the whole tree.
            foreach (TreeNode n in temp.Nodes)
            {
                if (fi.FullName == n.Name)
                {
                    res = n;
                    break;
                }
            }

            return res;
        }

        // 刷新目录数
        private TreeNode treeview_img_update_node_select(string path, string filename)
        {
            DirectoryInfo di = new DirectoryInfo(path);
            FileInfo fi = new FileInfo(path + Path.DirectorySeparatorChar + filename);

            if (path == null)
            {
                return null;
            }

            TreeNode temp;
            // The file is looked up once. On a miss, the whole tree is rebuilt from disk and the
            // lookup is tried a second time, and that result is returned even if it is still null.
            // The tree must already have its root node.
            temp = treeview_img_update_node(treeview_image_list.Nodes[0], path, filename);
            if (temp == null)
            {
                treeview_imglist_init();
                temp = treeview_img_update_node(treeview_image_list.Nodes[0], path, filename);
            }

            return temp;
        }

        // 递归生成treeview节点
        private void getSubNode(TreeNode dir_node, bool b_fill)
        {
            TreeNode oSubNode;
            // Fills the whole subtree under dir_node: subfolders first, then only *.bmp files.
            // When b_fill is false nothing is added. An error such as a missing or unreadable
            // folder is swallowed, which leaves the node partly filled.
            DirectoryInfo Pathdir = new DirectoryInfo(dir_node.Name);

            if (b_fill == false)
            {
                return;
            }
            try
            {
                DirectoryInfo[] sonPath = Pathdir.GetDirectories();
                FileInfo[] Files = Pathdir.GetFiles("*.bmp");

                foreach (DirectoryInfo DirSon in sonPath)
                {
                    // The node shows the bare name, while Name keeps the full path used by every
                    // lookup and by the image load on selection.
                    oSubNode = new TreeNode(DirSon.Name);
                    oSubNode.Name = DirSon.FullName;
                    dir_node.Nodes.Add(oSubNode);
                    // Recursing fills the folder's full depth at once, not just one level.
                    getSubNode(oSubNode, b_fill);
                }

                foreach (FileInfo FileSon in Files)
                {
                    oSubNode = new TreeNode(FileSon.Name);
                    oSubNode.Name = FileSon.FullName;
                    dir_node.Nodes.Add(oSubNode);
                }
            }
            catch
            {

            }
        }

        // 初始化
        private void treeview_imglist_init()
        {
            treeview_image_list.Nodes.Clear();

            TreeNode rootNode;
            // Unlike its children, the root's Name is the relative folder name, which getSubNode
            // resolves against the current directory. Lookups therefore start at the root's
            // children.
            rootNode = new TreeNode("save_datas");
            rootNode.Name = "save_datas";
            treeview_image_list.Nodes.Add(rootNode);
            // The whole tree under save_datas is read in one pass, and every node is left
            // collapsed.
            getSubNode(rootNode, true);
        }

        private void FormFileView_Load(object sender, EventArgs e)
        {
            treeview_imglist_init();   
        }

        /// <summary>
        /// Hidden test button. It writes 1280 * 720 = 921600 zero bytes as a timestamped file into
        /// a per-hour folder under save_datas, then refreshes and selects the node the same way
        /// on_action_add_new_file does.
        /// </summary>
        private void btn_test_add_Click(object sender, EventArgs e)
        {
            TreeNode select_node;

            DateTime now = DateTime.Now;

            // The file name carries the time down to ten-thousandths of a second, while the folder
            // name stops at the hour, so files from the same hour share one folder.
            string file_name = now.ToString("yyyy-MM-dd_HH-mm-ss_ffff");
            file_name += ".test.png"; 

            string path = "save_datas" + Path.DirectorySeparatorChar + now.ToString("yyyy-MM-dd_HH");

            save_raw(path, file_name, new byte[1280 * 720], 1280 * 720);

            // Expanding the root raises BeforeExpand when the root is collapsed. BeginUpdate and
            // EndUpdate keep the tree from redrawing during the lookup.
            treeview_image_list.Nodes[0].Expand();
            treeview_image_list.BeginUpdate();
            select_node = treeview_img_update_node_select(path, file_name);
            treeview_image_list.EndUpdate();

            label_filename.Text = file_name;
            // select_node is null when the file was not found, which clears the selection.
            treeview_image_list.SelectedNode = select_node;
 
        }

        /// <summary>
        /// Opens a .bmp chosen by the user and passes its ONLY-Y bytes, width and height to
        /// DecodeLib.DecodeOnlyY. It then builds an Imageitems holding the bitmap and a title.
        /// </summary>
        private void backup___btnDecodeImg_Click(object sender, EventArgs e)
        {
            OpenFileDialog fileDialog1 = new OpenFileDialog();

            fileDialog1.InitialDirectory = ".\\";
            fileDialog1.Filter = "bmp文件|*.bmp";
            fileDialog1.RestoreDirectory = true;
            fileDialog1.FilterIndex = 1;

            if (fileDialog1.ShowDialog() == DialogResult.OK)
            {
                Imageitems item = new Imageitems();
                Bitmap bitm = new Bitmap(fileDialog1.FileName);

                // 转灰度
                DecodeLib.DecodeOnlyY(bitmapHelper.ConvertBitmapToOnlyY(bitm), bitm.Width, bitm.Height);

                item.bm = bitm;

                // Long paths keep only their last 48 characters before "[import]" is prefixed; a
                // 60-character path drops its first 12.
                if (fileDialog1.FileName.Length > 48)
                {
                    item.title = "[import]" + fileDialog1.FileName.Substring(fileDialog1.FileName.Length - 48);
                }
                else
                {
                    item.title = "[import]" + fileDialog1.FileName;
                }
            }
         }

        private void treeview_image_list_AfterSelect(object sender, TreeViewEventArgs e)
        {
            TreeNode select_node;

            select_node = treeview_image_list.SelectedNode;

  

            if (select_node == null)
            {
                return;
            }
            else
            {
                if (select_node.Name == null)
                {
                    return;
                }
            }

            try
            {
                // Folder nodes, including the root whose Name is the relative save_datas, carry
                // the Directory attribute and are skipped without changing the picture.
                FileInfo fi = new FileInfo(select_node.Name);
                if ((fi.Attributes & FileAttributes.Directory) != 0)
                {
                    return;
                }

                // Any failure to read or decode the file goes to the catch, which clears the
                // picture and shows "no file".
                Bitmap bitm = new Bitmap(select_node.Name);

                this.bitmap_img_show.Image = bitm;
                // The label gets the path built from node texts, such as
                // save_datas\folder\file.bmp, and double-click later uses it as the viewer title.
                label_filename.Text = select_node.FullPath;
 
            }
            catch
            {
                this.bitmap_img_show.Image = null;
                label_filename.Text = "no file";
            }
        }

        private void treeview_image_list_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            TreeNode select_node;

            // This rebuilds the children of the expanded node, read fresh from disk on every expand.
            // An expand that only opens the way to the selected node (setting SelectedNode expands
            // its folders) rebuilds the selected node instead, so the node being selected stays.
            select_node = e.Node;
            // The separator is appended so a sibling with a longer name does not count as inside.
            // For example, expanding save_datas\h1 while save_datas\h10\a.bmp is selected still
            // rebuilds e.Node.
            if (treeview_image_list.SelectedNode != null
                && treeview_image_list.SelectedNode.FullPath.StartsWith(e.Node.FullPath + treeview_image_list.PathSeparator))
            {
                select_node = treeview_image_list.SelectedNode;
            }

            if (select_node == null)
            {
                return;
            }
            else
            {
                if (select_node.FullPath == null)
                {
                    return;
                }
            }

            // Clearing and refilling run between BeginUpdate and EndUpdate so the tree redraws
            // once. getSubNode refills the whole subtree, not just one level.
            treeview_image_list.BeginUpdate();

            select_node.Nodes.Clear();
            getSubNode(select_node, true);

            treeview_image_list.EndUpdate();

        }

        private void backup_saveAsOnly_Click(object sender, EventArgs e)
        {
          
        }

        private void bitmap_img_show_Click(object sender, EventArgs e)
        {

        }

        private void bitmap_img_show_DoubleClick(object sender, EventArgs e)
        {
            Image bitm = bitmap_img_show.Image;

            if (bitm == null)
            {
                return;
            }

            // One viewer is created on first use and kept. FormImageShown hides instead of
            // closing, so the same instance can be shown again with new content.
            if (dlg_img_show == null)
            {
                dlg_img_show = new FormImageShown();
            }

            // The label text becomes the viewer title and the displayed image is passed by
            // reference. Show is modeless, so this form stays usable.
            dlg_img_show.set_shown_info(label_filename.Text, (Bitmap)bitm);
            dlg_img_show.Show();

            dlg_img_show.BringToFront();
            dlg_img_show.Focus();
        }
        /// <summary>
        /// Runs on the UI thread. It expands the root, finds or reloads the new file's node and
        /// selects it, which loads the image through AfterSelect. If the file is not found, the
        /// selection is cleared while the label still names the file.
        /// </summary>
        private void on_action_add_new_file(string path, string file_name)
        {
            TreeNode select_node;

            treeview_image_list.Nodes[0].Expand();   
            select_node = treeview_img_update_node_select(path, file_name);

            label_filename.Text = file_name;
            treeview_image_list.SelectedNode = select_node;
        }
        /// <summary>
        /// May be called from any thread. BeginInvoke queues on_action_add_new_file on the form's
        /// UI thread and returns at once, which needs the form's window handle to exist already.
        /// </summary>
        public void form_file_view_notify_new_file(string path, string file_name)
        {
            Action<string, string> action_add_file = on_action_add_new_file;
            this.BeginInvoke(action_add_file, path, file_name);
        }

        private void btn_save_as_only_Click(object sender, EventArgs e)
        {

            byte[] dat;
            TreeNode select_node;

            select_node = treeview_image_list.SelectedNode;

            if (select_node == null)
            {
                return;
            }
            else
            {
                if (select_node.Name == null)
                {
                    return;
                }
            }

            try
            {
                // The selection must be a file. The bitmap is converted with
                // bitmapHelper.ConvertBitmapToOnlyY and disposed before the save dialog opens, so
                // an unreadable image fails before the user is asked for a name.
                FileInfo fi = new FileInfo(select_node.Name);
                if ((fi.Attributes & FileAttributes.Directory) != 0)
                {
                    MessageBox.Show("未选择图像文件");
                    return;
                }

                Bitmap bitm = new Bitmap(select_node.Name);

                dat = bitmapHelper.ConvertBitmapToOnlyY(bitm);
                bitm.Dispose();

                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Title = "保存ONLY-Y数据";
                dlg.InitialDirectory = ""; //注意这里写路径时要用""，不要用@""
                dlg.Filter = "OLY| *.OLY";
                // Cancelling the dialog returns with no message, while an exception in any step
                // shows the single failure message.
                if (dlg.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                // FileMode.Create replaces an existing file, and the converted bytes are written
                // exactly as returned, with no header.
                using (FileStream fs = new FileStream(dlg.FileName, FileMode.Create, FileAccess.Write))
                {
                    fs.Write(dat, 0, dat.Length);
                    MessageBox.Show("保存成功");
                }

            }
            catch
            {
                MessageBox.Show("失败"); 
            }
        }

    }
}
