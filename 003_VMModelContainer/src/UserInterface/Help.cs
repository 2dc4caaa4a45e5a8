/*
 * Builds a fixed window of four export steps: a top-down panel holds one label of set size and a
 * Close button.
 */
using System.Windows.Forms;

namespace UserInterface
{
    /// <summary>
    /// How to use the commands, with a close button.
    /// </summary>
    public class Help : Form
    {
        public Help(bool offerSetting)
        {
            Text = "OBJ export: instructions";
            Width = 480;
            Height = 320;
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            // With AutoSize off, the 440 by 170 label wraps its text to that width; text past the
            // height is cut off, not scrolled.
            panel.Controls.Add(new Label
            {
                Width = 440,
                Height = 170,
                Text = "1. Open the 3D view to export, or select the elements to export.\n" +
                       "2. Run the OBJ export command.\n" +
                       "3. Check the export settings (unit, accuracy, level of detail, normals, textures, " +
                       "split files, property CSV) and press OK.\n" +
                       "4. Choose the name of the OBJ file. The material library (.mtl) and, when asked, " +
                       "the property table (.csv) are written beside it."
            });
            // Close is both AcceptButton and CancelButton, so a click, Enter or Escape all close
            // the form with OK.
            Button close = new Button { Name = "Close", Text = "Close", DialogResult = DialogResult.OK };
            AcceptButton = close;
            CancelButton = close;
            panel.Controls.Add(close);
            Controls.Add(panel);
        }
    }
}
