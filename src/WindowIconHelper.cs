using System.Drawing;
using System.Windows.Forms;

namespace SealWebHost
{
    internal static class WindowIconHelper
    {
        /// <summary>
        /// The windows show the running executable's own icon. Null leaves the default icon when it
        /// cannot be read.
        /// </summary>
        public static Icon Load()
        {
            try
            {
                return Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            }
            catch
            {
                return null;
            }
        }
    }
}
