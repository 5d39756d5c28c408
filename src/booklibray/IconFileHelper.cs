using System.Drawing;
using System.Windows.Forms;

namespace booklibray
{
    /// <summary>
    /// 文档列表的小图标：每个路径的关联图标在首次使用时加入图像列表
    /// </summary>
    class IconFileHelper
    {
        private static ImageList sysImages = new ImageList();

        public static void ListViewSysImages(ListView listView)
        {
            listView.SmallImageList = sysImages;
        }

        /// <summary>
        /// Returns -1, no image, for a folder or a missing file, which have no associated icon.
        /// </summary>
        public static int FileIconIndex(string path)
        {
            if (!sysImages.Images.ContainsKey(path))
            {
                try
                {
                    sysImages.Images.Add(path, Icon.ExtractAssociatedIcon(path));
                }
                catch
                {
                    return -1;
                }
            }
            return sysImages.Images.IndexOfKey(path);
        }
    }
}
