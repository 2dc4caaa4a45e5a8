/*
 * Shows the export settings in one scrolling top-down form and copies them both ways with the
 * shared CommonSettings.getSettings object: the constructor fills every control from it, and the
 * OK button's Click handler writes every control back. Only OK has a handler, so Cancel, Escape or
 * closing the window leave the settings as they were. The dialog closes with the DialogResult of
 * the button used.
 */
using System;
using System.Windows.Forms;
using ProductSettings;
using ZenroVex;

namespace UserInterface
{
    /// <summary>
    /// The export settings shown before an export: each setting the export reads, filled from
    /// CommonSettings. OK writes them back and closes with OK; Cancel changes nothing.
    /// </summary>
    public class ProductSettingsDialog : Form
    {
        /// <summary>
        /// AutoScroll adds a scroll bar when the controls run past the 520-pixel height.
        /// </summary>
        private readonly FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoScroll = true };
        private readonly ComboBox unit = new ComboBox { Name = "Unit", Width = 160 };
        /// <summary>
        /// 0 to 15 is also the range Math.Round takes for its digits, and the geometry export
        /// rounds each vertex coordinate to this value.
        /// </summary>
        private readonly NumericUpDown accuracy = new NumericUpDown { Name = "Accuracy", Minimum = 0, Maximum = 15 };
        private readonly NumericUpDown lod = new NumericUpDown { Name = "lod", Minimum = 1, Maximum = 15 };
        private readonly CheckBox flip = new CheckBox { Name = "Y_Z_Flip", Text = "Y axis up (swap Y and Z)", AutoSize = true };
        private readonly CheckBox normals = new CheckBox { Name = "Normals", Text = "Export normals", AutoSize = true };
        private readonly CheckBox texture = new CheckBox { Name = "Texture", Text = "Export textures", AutoSize = true };
        private readonly CheckBox separate = new CheckBox { Name = "SeparateOBJs", Text = "Split into several OBJ files", AutoSize = true };
        private readonly NumericUpDown chunkSize = new NumericUpDown { Name = "SeparateObjChunkSize", Minimum = 0, Maximum = 100000, DecimalPlaces = 2 };
        private readonly CheckBox csv = new CheckBox { Name = "PropCSVExport", Text = "Export properties to a CSV file", AutoSize = true };
        private readonly CheckBox dontShow = new CheckBox { Name = "CheckBoxDontShowAtConvert", Text = "Do not show this dialog at export", AutoSize = true };

        public ProductSettingsDialog()
        {
            CommonSettings settings = CommonSettings.getSettings;
            Text = "Export settings";
            Width = 360;
            Height = 520;
            // The list offers the AppUnits names, but the default DropDown style takes any text,
            // so a stored unit outside them still shows.
            unit.Items.AddRange(Enum.GetNames(typeof(AppUnits)));
            unit.Text = settings.Unit;
            accuracy.Value = settings.Accuracy;
            // Clamped first because NumericUpDown throws ArgumentOutOfRangeException for a value
            // outside its range: a stored lod of 0 shows as 1, one of 20 as 15.
            lod.Value = Math.Max(lod.Minimum, Math.Min(lod.Maximum, settings.lod));
            flip.Checked = settings.Y_Z_Flip;
            normals.Checked = settings.Normals;
            texture.Checked = settings.Texture;
            separate.Checked = settings.SeparateOBJs;
            chunkSize.Value = (decimal)settings.SeparateObjChunkSize;
            csv.Checked = settings.PropCSVExport;
            dontShow.Checked = settings.CheckBoxDontShowAtConvert;

            Button ok = new Button { Name = "OK", Text = "OK", DialogResult = DialogResult.OK };
            Button cancel = new Button { Name = "Cancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
            // Enter reaches this handler too, since AcceptButton clicks OK.
            ok.Click += (sender, e) => WriteSettings();
            AcceptButton = ok;
            CancelButton = cancel;

            // Each label goes just before its control, because the panel lays them out top to
            // bottom in this order.
            panel.Controls.AddRange(new Control[] {
                new Label { Text = "Unit", AutoSize = true }, unit,
                new Label { Text = "Accuracy (decimals)", AutoSize = true }, accuracy,
                new Label { Text = "Level of detail (1 to 15)", AutoSize = true }, lod,
                flip, normals, texture, separate,
                new Label { Text = "Split size (MB)", AutoSize = true }, chunkSize,
                csv, dontShow, ok, cancel });
            Controls.Add(panel);
        }

        /// <summary>
        /// Writes onto the same shared settings object the constructor read; the casts to int drop
        /// any fraction from the numeric boxes.
        /// </summary>
        private void WriteSettings()
        {
            CommonSettings settings = CommonSettings.getSettings;
            settings.Unit = unit.Text;
            settings.Accuracy = (int)accuracy.Value;
            settings.lod = (int)lod.Value;
            settings.Y_Z_Flip = flip.Checked;
            settings.Normals = normals.Checked;
            settings.Texture = texture.Checked;
            settings.SeparateOBJs = separate.Checked;
            settings.SeparateObjChunkSize = (double)chunkSize.Value;
            settings.PropCSVExport = csv.Checked;
            settings.CheckBoxDontShowAtConvert = dontShow.Checked;
        }
    }
}
