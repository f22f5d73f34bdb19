/*
 * Builds a fixed-size dialog centred on the screen, with two labels and one button, entirely in
 * the constructor. Closing it with the button, Enter or Escape always ends with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace cyreVex.ServerDataAddIn
{
    /// <summary>
    /// Shows the add-in name and the assembly version. Built in code, no designer.
    /// </summary>
    public class AboutForm : Form
    {
        private const string mClassName = "AboutForm";
        private Button btnOk;

        public AboutForm()
        {
            Label lblName = new Label();
            lblName.Name = "lblName";
            lblName.Text = "Visio Add-In for System Center";
            // Derives a bold copy of the form's own font, so only the name label stands out.
            lblName.Font = new Font(this.Font, FontStyle.Bold);
            lblName.Location = new Point(12, 15);
            lblName.Size = new Size(300, 20);

            Label lblVersion = new Label();
            lblVersion.Name = "lblVersion";
            lblVersion.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
            lblVersion.Location = new Point(12, 40);
            lblVersion.Size = new Size(300, 20);

            btnOk = new Button();
            btnOk.Name = "btnOk";
            btnOk.Text = "OK";
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Location = new Point(237, 72);
            btnOk.Size = new Size(75, 23);
            btnOk.Click += new EventHandler(btnOk_Click);

            this.Controls.AddRange(new Control[] { lblName, lblVersion, btnOk });
            this.Text = "About Visio Add-In for System Center";
            this.ClientSize = new Size(324, 107);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.AcceptButton = btnOk;
            // Escape also clicks OK, so only the title bar's close box leaves a Cancel result.
            this.CancelButton = btnOk;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Setting DialogResult is what a ShowDialog caller reads back.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
