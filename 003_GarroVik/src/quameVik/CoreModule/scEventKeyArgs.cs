using System.Windows.Forms;

namespace quameVik.CoreModule
{
    /// <summary>
    /// The key of a keyboard action of ActionArgs.
    /// </summary>
    public class scEventKeyArgs
    {
        public Keys KeyCode;
    }
}
