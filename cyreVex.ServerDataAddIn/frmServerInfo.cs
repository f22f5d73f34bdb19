/*
 * Edits the list of server types and their server names. The constructor builds the controls and
 * then loads the file into the list box. Add and Remove change only the in-memory entries, and
 * Save writes the whole list back and sets cyreVexHelper.ServerListChanged. Selecting an entry
 * copies it into the type and names boxes for editing, and mUpdating stops selection changes made
 * in code from doing that. Button errors are logged and shown; a load error in the constructor
 * reaches the caller.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using cyreVex.ExceptionHandler;
using Vis = Microsoft.Office.Interop.Visio;

namespace cyreVex.ServerDataAddIn
{
    /// <summary>
    /// Edits the server list file named by the ServerListPath app setting under the add-in folder:
    /// one va-servertype per server type, one va-servers per server name. Built in code, no designer.
    /// </summary>
    public class frmServerInfo : Form
    {
        private const string mClassName = "frmServerInfo";
        private const string mCaption = "Visio Add-In for System Center";

        /// <summary>
        /// Kept only; the server list does not depend on the document.
        /// </summary>
        private Vis.Document vsoDocument;
        private ComboBox cmbServerType;
        private TextBox txtServerNames;
        private ListBox lstServerTypes;
        private Button btnAdd;
        private Button btnRemove;
        private Button btnSave;
        private Button btnCancel;
        // Set while the list is changed in code, so the selection handler does not reload the boxes.
        private bool mUpdating;

        /// <summary>
        /// One configured server type; ToString is what the list box shows.
        /// </summary>
        private class ServerTypeEntry
        {
            /// <summary>
            /// The type exactly as typed after trimming, e.g. "scom" stays lower case.
            /// </summary>
            public string ServerType;
            /// <summary>
            /// The names from GetServerNames, or from the file's id attributes when loaded.
            /// </summary>
            public List<string> Servers;
            public override string ToString()
            {
                // For example, type SCOM with servers a and b shows as "SCOM: a, b"; a type with
                // no servers shows as "SCOM: ".
                return ServerType + ": " + string.Join(", ", Servers.ToArray());
            }
        }

        /// <summary>
        /// Chains to the other constructor with no document.
        /// </summary>
        public frmServerInfo() : this(null)
        {
        }

        public frmServerInfo(Vis.Document document)
        {
            vsoDocument = document;
            // The controls must exist before LoadServerList fills lstServerTypes, so this order is
            // required.
            InitializeComponent();
            LoadServerList();
        }

        /// <summary>
        /// The server list file, relative to the add-in folder, as ConfigReader reads it.
        /// </summary>
        public static string ServerListFile
        {
            // Plain string concatenation inserts no separator between the add-in folder and the
            // setting's value.
            get { return AppDomain.CurrentDomain.BaseDirectory + ConfigurationManager.AppSettings["ServerListPath"]; }
        }

        /// <summary>
        /// Every control gets fixed pixel bounds. btnCancel is both DialogResult.Cancel and the
        /// form's CancelButton, so Escape closes with Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            Label lblType = new Label();
            lblType.Text = "Server type:";
            lblType.Location = new Point(12, 15);
            lblType.Size = new Size(120, 20);

            cmbServerType = new ComboBox();
            cmbServerType.Name = "cmbServerType";
            cmbServerType.DropDownStyle = ComboBoxStyle.DropDown;
            cmbServerType.Items.AddRange(new object[] { "SCOM", "SCCM", "RETAIL" });
            cmbServerType.Location = new Point(140, 12);
            cmbServerType.Size = new Size(150, 21);

            Label lblNames = new Label();
            lblNames.Text = "Server names (one per line):";
            lblNames.Location = new Point(12, 45);
            lblNames.Size = new Size(380, 20);

            txtServerNames = new TextBox();
            txtServerNames.Name = "txtServerNames";
            txtServerNames.Multiline = true;
            txtServerNames.AcceptsReturn = true;
            txtServerNames.ScrollBars = ScrollBars.Vertical;
            txtServerNames.Location = new Point(12, 68);
            txtServerNames.Size = new Size(380, 70);

            btnAdd = NewButton("btnAdd", "&Add", new Point(236, 146));
            btnAdd.Click += new EventHandler(btnAdd_Click);
            btnRemove = NewButton("btnRemove", "&Remove", new Point(317, 146));
            btnRemove.Click += new EventHandler(btnRemove_Click);

            Label lblList = new Label();
            lblList.Text = "Configured server types:";
            lblList.Location = new Point(12, 176);
            lblList.Size = new Size(380, 20);

            lstServerTypes = new ListBox();
            lstServerTypes.Name = "lstServerTypes";
            lstServerTypes.Location = new Point(12, 198);
            lstServerTypes.Size = new Size(380, 110);
            lstServerTypes.SelectedIndexChanged += new EventHandler(lstServerTypes_SelectedIndexChanged);

            btnSave = NewButton("btnSave", "&Save", new Point(236, 318));
            btnSave.Click += new EventHandler(btnSave_Click);
            btnCancel = NewButton("btnCancel", "&Cancel", new Point(317, 318));
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Click += new EventHandler(btnCancel_Click);

            this.Controls.AddRange(new Control[] { lblType, cmbServerType, lblNames, txtServerNames, btnAdd, btnRemove,
                lblList, lstServerTypes, btnSave, btnCancel });
            this.Text = "Server Configuration";
            this.ClientSize = new Size(404, 352);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.CancelButton = btnCancel;
        }

        /// <summary>
        /// All four buttons share the 75 by 23 size, so only the name, caption and position differ.
        /// </summary>
        private static Button NewButton(string name, string text, Point location)
        {
            Button button = new Button();
            button.Name = name;
            button.Text = text;
            button.Location = location;
            button.Size = new Size(75, 23);
            return button;
        }

        /// <summary>
        /// Reads /cyreVex/va-servertype[@type]/va-servers[@id] from the server list file. A missing
        /// file gives an empty list.
        /// </summary>
        private void LoadServerList()
        {
            try
            {
                // The list is cleared first, so it shows only what the file holds.
                lstServerTypes.Items.Clear();
                // A missing file is not an error; the list starts empty, and Save creates the
                // file.
                if (!File.Exists(ServerListFile))
                {
                    return;
                }
                XmlDocument serverList = new XmlDocument();
                // With no resolver set, loading never fetches an external DTD or entity.
                serverList.XmlResolver = null;
                serverList.Load(ServerListFile);
                // Only va-servertype elements with a type attribute directly under a cyreVex root
                // are read. A type without va-servers children still gets an entry, with an empty
                // server list.
                foreach (XmlNode typeNode in serverList.SelectNodes("/cyreVex/va-servertype[@type]"))
                {
                    ServerTypeEntry entry = new ServerTypeEntry();
                    entry.ServerType = typeNode.Attributes["type"].Value;
                    entry.Servers = new List<string>();
                    foreach (XmlNode serverNode in typeNode.SelectNodes("va-servers[@id]"))
                    {
                        entry.Servers.Add(serverNode.Attributes["id"].Value);
                    }
                    lstServerTypes.Items.Add(entry);
                }
            }
            catch (vaCustomException vEx)
            {
                // Adds this method to the trace and rethrows; any other exception is wrapped with
                // the class and method name.
                vEx.AddTrace(mClassName, "LoadServerList");
                throw vEx;
            }
            catch (Exception ex)
            {
                throw new vaCustomException(ex, mClassName, "LoadServerList");
            }
        }

        /// <summary>
        /// Writes every listed type with its servers, replacing the file.
        /// </summary>
        private void SaveServerList()
        {
            try
            {
                // Builds a fresh document rather than editing the loaded one, so anything in the
                // file besides types and servers is not kept.
                XmlDocument serverList = XMLHelper.CreateXmlDocument("cyreVex");
                // The list box order becomes the element order in the file.
                foreach (ServerTypeEntry entry in lstServerTypes.Items)
                {
                    XmlElement typeElement = serverList.CreateElement("va-servertype");
                    typeElement.SetAttribute("type", entry.ServerType);
                    foreach (string server in entry.Servers)
                    {
                        XmlElement serverElement = serverList.CreateElement("va-servers");
                        serverElement.SetAttribute("id", server);
                        typeElement.AppendChild(serverElement);
                    }
                    serverList.DocumentElement.AppendChild(typeElement);
                }
                // Save overwrites the whole file, and an empty list writes a root with no
                // children.
                serverList.Save(ServerListFile);
            }
            catch (vaCustomException vEx)
            {
                vEx.AddTrace(mClassName, "SaveServerList");
                throw vEx;
            }
            catch (Exception ex)
            {
                throw new vaCustomException(ex, mClassName, "SaveServerList");
            }
        }

        /// <summary>
        /// Server names one per line (a name such as "localhost,14330" holds a comma), trimmed; blanks and
        /// repeats dropped.
        /// </summary>
        private List<string> GetServerNames()
        {
            List<string> servers = new List<string>();
            // Splitting on both '\r' and '\n' leaves an empty string between the two characters of
            // each line break, and the length check drops it.
            foreach (string name in txtServerNames.Text.Split(new char[] { '\r', '\n' }))
            {
                string server = name.Trim();
                // For example, "a\r\nA\r\n b " yields "a" and "b": "A" repeats "a" when case is
                // ignored, and the first spelling is kept.
                if (server.Length > 0 && !servers.Exists(s => string.Equals(s, server, StringComparison.OrdinalIgnoreCase)))
                {
                    servers.Add(server);
                }
            }
            return servers;
        }

        private int IndexOfServerType(string serverType)
        {
            for (int i = 0; i < lstServerTypes.Items.Count; i++)
            {
                // The match ignores case, so "scom" finds an entry stored as "SCOM".
                if (string.Equals(((ServerTypeEntry)lstServerTypes.Items[i]).ServerType, serverType, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Adds the type in the boxes to the list, or updates it when it is the selected entry. Shows
        /// NullError for an empty type or no server names, ErrorMessage for a type already listed.
        /// Returns false when nothing was added.
        /// </summary>
        private bool AddServerType()
        {
            string serverType = cmbServerType.Text.Trim();
            List<string> servers = GetServerNames();
            // Trimming first means a type of only spaces counts as empty.
            if (serverType.Length == 0 || servers.Count == 0)
            {
                MessageBox.Show(Properties.Settings.Default.NullError, mCaption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                return false;
            }
            int index = IndexOfServerType(serverType);
            // Take SCOM at index 0 and selected, with "scom" typed: index 0 equals the selection,
            // so the entry is replaced and stored as "scom". With nothing selected, the same input
            // shows ErrorMessage. A type not yet listed is added as a new entry, and any selected
            // entry stays as it is.
            if (index >= 0 && index != lstServerTypes.SelectedIndex)
            {
                MessageBox.Show(Properties.Settings.Default.ErrorMessage, mCaption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                return false;
            }
            ServerTypeEntry entry = new ServerTypeEntry();
            entry.ServerType = serverType;
            entry.Servers = servers;
            // Replacing the item and ClearSelected both change the selection. mUpdating stops the
            // handler from refilling the boxes before ClearInput empties them.
            mUpdating = true;
            try
            {
                if (index >= 0)
                {
                    lstServerTypes.Items[index] = entry;
                }
                else
                {
                    lstServerTypes.Items.Add(entry);
                }
                // With the selection cleared, adding a listed type again counts as a duplicate
                // until that entry is selected.
                lstServerTypes.ClearSelected();
                ClearInput();
            }
            finally
            {
                mUpdating = false;
            }
            return true;
        }

        private void ClearInput()
        {
            cmbServerType.Text = string.Empty;
            txtServerNames.Text = string.Empty;
        }

        private void ShowError(vaCustomException vEx)
        {
            // Every error goes first to the log file and then to a message box using the
            // exception's CustomMessage.
            ErrorLog.AddLogEntry(vEx, vaLogLocationEnum.File, true);
            MessageBox.Show(vEx.CustomMessage, mCaption, MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
        }

        private void lstServerTypes_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                ServerTypeEntry entry = lstServerTypes.SelectedItem as ServerTypeEntry;
                // A null entry means the selection was cleared, and the boxes keep their text.
                if (mUpdating || entry == null)
                {
                    return;
                }
                cmbServerType.Text = entry.ServerType;
                // One name per line is exactly the format GetServerNames reads back.
                txtServerNames.Text = string.Join(Environment.NewLine, entry.Servers.ToArray());
            }
            catch (Exception ex)
            {
                ShowError(new vaCustomException(ex, mClassName, "lstServerTypes_SelectedIndexChanged"));
            }
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            try
            {
                // The false result needs no handling here, because AddServerType has already shown
                // its message.
                AddServerType();
            }
            catch (Exception ex)
            {
                ShowError(new vaCustomException(ex, mClassName, "btnAdd_Click"));
            }
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            try
            {
                // Remove acts only on the selected entry, and with no selection nothing happens.
                int index = lstServerTypes.SelectedIndex;
                if (index < 0)
                {
                    return;
                }
                // Removing the selected item changes the selection and raises
                // SelectedIndexChanged, which must not refill the boxes. The finally block resets
                // the flag on every path, including the early return.
                mUpdating = true;
                lstServerTypes.Items.RemoveAt(index);
                ClearInput();
            }
            catch (Exception ex)
            {
                ShowError(new vaCustomException(ex, mClassName, "btnRemove_Click"));
            }
            finally
            {
                mUpdating = false;
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // Only the list entries are written; text typed in the boxes but not yet added is
                // not saved.
                SaveServerList();
                // The flag is set only after a successful write. FilterXMLWizard reads it to show
                // the server default filter instead of the drawing's filter, and clears it on
                // Finish.
                cyreVexHelper.ServerListChanged = true;
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            catch (vaCustomException vEx)
            {
                vEx.AddTrace(mClassName, "btnSave_Click");
                ShowError(vEx);
            }
            catch (Exception ex)
            {
                ShowError(new vaCustomException(ex, mClassName, "btnSave_Click"));
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Gives the same result as Escape, which reaches this button through CancelButton.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}
