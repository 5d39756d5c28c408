/*
 * Loads an image embedded as a manifest resource in the running assembly, returning null instead
 * of throwing when no resource matches the given name.
 */
using System.IO;
using System.Drawing;
using System.Reflection;

namespace booklibray
{
    public class ImageHelp
    {
        //name 的 格式为 命名空间.图片文件名
        public static Image GetImage(string name)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream stream = assembly.GetManifestResourceStream(name);
            if (stream != null)
            {
                return Image.FromStream(stream);
            }
            return null;
        }
    }
}
