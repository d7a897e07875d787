using System.Windows.Forms.Design;
using System.Windows.Forms;

namespace Experiments
{
    /// <summary>
    /// Custom editor for the FileName property that limits the file types to VRML files.
    /// </summary>
    public class FileNameEditorVRML : FileNameEditor
    {
        /// <summary>
        /// Sets the filter for the open file dialog.
        /// </summary>
        /// <param name="openFileDialog"></param>
        protected override void InitializeDialog(OpenFileDialog openFileDialog)
        {
            // Two entries: VRML files are shown by default, with an all-files fallback for other
            // extensions.
            openFileDialog.Filter ="VRML files (*.wrl)|*.wrl|All files (*.*)|*.*";

        }
    }


}
