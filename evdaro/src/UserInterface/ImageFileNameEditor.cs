/*
 * A property grid file name editor whose open dialog lists only image files.
 */
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace evdaro.UserInterface
{
    /// <summary>A file name editor that offers image files.</summary>
    public class ImageFileNameEditor : FileNameEditor
    {
        protected override void InitializeDialog(OpenFileDialog openFileDialog)
        {
            base.InitializeDialog(openFileDialog);
            // Set after the base setup, so this filter replaces the base one.
            openFileDialog.Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp;*.gif";
        }
    }
}
