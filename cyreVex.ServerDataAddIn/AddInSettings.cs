/*
 * Edits and saves two application settings, the data refresh interval and the error log path, in a
 * modal Options dialog. Load copies both values from Settings.Default into text boxes. OK checks
 * the interval, writes both values back, saves and closes. Cancel closes without saving, and
 * Browse fills the log path from a folder dialog. Errors in the load and button handlers are
 * logged to the saved log path and reported in a message box instead of being thrown further.
 */
using System;
using System.Windows.Forms;
using cyreVex.ServerDataAddIn.Properties;
using cyreVex.ExceptionHandler;

namespace cyreVex.ServerDataAddIn
{
    public partial class AddInSettings : Form
    {
        /// <summary>
        /// Class label passed to AddTrace and to the vaCustomException constructor, so log entries
        /// from this form name it.
        /// </summary>
        private string mClassName = "AddInSettings";
        public AddInSettings()
        {
            InitializeComponent();
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            try
            {
                // The dialog result is not checked, so the text box takes SelectedPath as it
                // stands after the dialog closes, whichever button closed it.
                fbBrowseFolder.ShowDialog();
                txtErrorLogPath.Text = fbBrowseFolder.SelectedPath;
            }
            catch (vaCustomException vEx)
            {
                // Event handlers are the top of the call chain here, so errors are logged and
                // shown rather than rethrown.
                vEx.AddTrace(mClassName, "btnBrowse_Click");
                // Logs to the log path already saved in settings, not the text box value, so a
                // path that was typed but not confirmed does not change where this error is
                // written.
                vEx.WriteToLog(cyreVex.ServerDataAddIn.Properties.Settings.Default.ApplicationLogFilePath, true, true);
                MessageBox.Show("An error has occurred. Please refer the log file", "Options",
                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
            catch (Exception ex)
            {
                vaCustomException vEx = new vaCustomException(ex, mClassName, "Options");
                vEx.WriteToLog(cyreVex.ServerDataAddIn.Properties.Settings.Default.ApplicationLogFilePath, true, true);
                MessageBox.Show("An error has occurred. Please refer the log file", "Options",
                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
 
        }

        private void AddInSettings_Load(object sender, EventArgs e)
        {
            try
            {
                // Puts the caret in the interval box first, and its Enter handler then selects the
                // whole value.
                txtRefreshInterval.Focus();
                // The stored value is shown as is; no unit conversion happens between the setting
                // and the text box.
                if (cyreVex.ServerDataAddIn.Properties.Settings.Default.TimerIntervalInSeconds.ToString() != null)
                    txtRefreshInterval.Text = cyreVex.ServerDataAddIn.Properties.Settings.Default.TimerIntervalInSeconds.ToString();

                // A null setting leaves the text box with its designer value, and nothing is
                // written back here.
                if (cyreVex.ServerDataAddIn.Properties.Settings.Default.ApplicationLogFilePath != null)
                    txtErrorLogPath.Text = cyreVex.ServerDataAddIn.Properties.Settings.Default.ApplicationLogFilePath;

            }
            catch (vaCustomException vEx)
            {
                vEx.AddTrace(mClassName, "AddInSettings_Load");
                vEx.WriteToLog(cyreVex.ServerDataAddIn.Properties.Settings.Default.ApplicationLogFilePath, true, true);
                MessageBox.Show("An error has occurred. Please refer the log file", "Options",
                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
            catch (Exception ex)
            {
                vaCustomException vEx = new vaCustomException(ex, mClassName, "Options");
                vEx.WriteToLog(cyreVex.ServerDataAddIn.Properties.Settings.Default.ApplicationLogFilePath, true, true);
                MessageBox.Show("An error has occurred. Please refer the log file", "Options",
                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
            
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                // Close is the only step, so any setting edits made in the text boxes are
                // discarded because Save is never reached.
                this.Close();
            }
            catch (vaCustomException vEx)
            {
                vEx.AddTrace(mClassName, "btnCancel_Click");
                vEx.WriteToLog(cyreVex.ServerDataAddIn.Properties.Settings.Default.ApplicationLogFilePath, true, true);
                MessageBox.Show("An error has occurred. Please refer the log file", "Options",
                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
            catch (Exception ex)
            {
                vaCustomException vEx = new vaCustomException(ex, mClassName, "Options");
                vEx.WriteToLog(cyreVex.ServerDataAddIn.Properties.Settings.Default.ApplicationLogFilePath, true, true);
                MessageBox.Show("An error has occurred. Please refer the log file", "Options",
                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // The text is parsed again for each check rather than once. For example, "45" passes
            // the range test, is not below 3, and is stored as 45.
            try
            {
                // Accepts 1 to 2147483 here; together with the check below, only 3 to 2147483 is
                // saved. Text beyond Int32 range throws OverflowException, handled below with the
                // same message.
                if (Convert.ToInt32(txtRefreshInterval.Text) > 0 && Convert.ToInt32(txtRefreshInterval.Text) <  2147484 )
                {
                     if (txtRefreshInterval.Text != null)
                     {
                        // Returns without saving or closing, so the user can correct the value.
                        if (Convert.ToInt32(txtRefreshInterval.Text) < 3)
                        {
                            MessageBox.Show("Auto refresh interval cannot be less than 3 minutes", "Options",
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                            return;
                        }
                        // Stored as the whole number typed, with no scaling, which matches how
                        // Load displays it.
                        cyreVex.ServerDataAddIn.Properties.Settings.Default.TimerIntervalInSeconds = Convert.ToInt32(txtRefreshInterval.Text);
                     }
                     if (txtErrorLogPath.Text != null)
                     {
                         // Stored as typed. An empty string is kept as is, and later error logging
                         // uses this value.
                         cyreVex.ServerDataAddIn.Properties.Settings.Default.ApplicationLogFilePath = txtErrorLogPath.Text;
                     }
                     // Persists both settings together; Cancel never reaches this, so nothing
                     // changes on cancel.
                     cyreVex.ServerDataAddIn.Properties.Settings.Default.Save();
                     // Reached only after Save succeeds. If Save throws, the dialog stays open and
                     // the generic handler reports the error.
                     this.Close();
               }
                else
                {
                    // Reached for 0 and for values from 2147484 up to Int32.MaxValue, which parse
                    // but fall outside the accepted range.
                    MessageBox.Show("Please enter a valid time interval in seconds. Data Refresh Interval should be between 3 to 2147483 minutes", "Options",
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                }                
            }
            catch(OverflowException)
            {
                // Same message as the out-of-range branch, so too-large input looks the same to
                // the user whichever check rejects it.
                MessageBox.Show("Please enter a valid time interval in seconds. Data Refresh Interval should be between 3 to 2147483 minutes", "Options",
                MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);

            }
            catch(vaCustomException vEx)
            {
                // Exceptions already wrapped gain this handler's name as a trace entry and are
                // then logged the same way as the generic case.
                vEx.AddTrace(mClassName, "btnOk_Click");
                vEx.WriteToLog(cyreVex.ServerDataAddIn.Properties.Settings.Default.ApplicationLogFilePath, true, true);
                MessageBox.Show("An error has occurred. Please refer the log file", "Options",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                // An empty box lands here, because Convert.ToInt32 throws FormatException for "".
                // It is therefore logged and reported as an error, not shown as the range message.
                vaCustomException vEx = new vaCustomException(ex, mClassName, "Options");
                vEx.WriteToLog(cyreVex.ServerDataAddIn.Properties.Settings.Default.ApplicationLogFilePath, true, true);
                MessageBox.Show("An error has occurred. Please refer the log file", "Options",
                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Together with the OK checks, this keeps typed input to digits, so most rejected values
        /// come from an empty box or from numbers too large for the range.
        /// </summary>
        private void txtRefreshInterval_KeyPress_1(object sender, KeyPressEventArgs e)
        {
            // Only digits and backspace are let through typing; anything else is swallowed.
            if (!((e.KeyChar >= '0') && (e.KeyChar <= '9') || (e.KeyChar == (char)Keys.Back)))
            {
                // Marking the key handled stops the character from reaching the text box.
                // Backspace is let through so that digits can still be deleted.
                e.Handled = true;
            }
        }

        private void txtRefreshInterval_Enter(object sender, EventArgs e)
        {
            // Selecting all on entry lets a typed value replace the old one rather than append to
            // it.
            this.txtRefreshInterval.SelectAll();
        }
    }
}
