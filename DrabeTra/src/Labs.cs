/*
 * Loads the plug-in's icon from an image embedded in the assembly.
 */
using System.Drawing;

namespace DrabeTra
{
    /// <summary>
    /// 插件的图片资源
    /// </summary>
    internal class Labs
    {
        internal static Image _69
        {
            // Each read builds a new Bitmap, which the caller owns.
            get { return new Bitmap(typeof(Labs).Assembly.GetManifestResourceStream("DrabeTra.Labs._69.png")); }
        }
    }
}
