/*
 * Turns a filter XML document into a tree of check boxes, keeps the ticks consistent while the
 * user changes them, and on Finish writes the tree back out as four DataSet tables. The
 * constructor picks the source document and FillTree builds nodes tagged with their kind.
 * AfterCheck then pushes ticks down and up. btnFinish_Click converts the tree through XMLHelper
 * into two filter documents held on cyreVexHelper and stores the wizard one in the active drawing.
 * FillTree and AfterCheck share mUpdating, so ticks set in code never cascade.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using cyreVex.ExceptionHandler;
using Vis = Microsoft.Office.Interop.Visio;

namespace cyreVex.ServerDataAddIn
{
    /// <summary>
    /// Shows the server types, servers, fields and filter attributes as a tree of check boxes. On
    /// Finish the ticks become the wizard filter (IsFinal false, saved in the document) and the
    /// final filter used to fetch data. Built in code, no designer.
    /// </summary>
    public class FilterXMLWizard : Form
    {
        private const string mClassName = "FilterXMLWizard";
        private const string mCaption = "Visio Add-In for System Center";
        // Node tags, named as the tables XMLHelper.CreateXmlDocument reads.
        private const string TypeNode = "va-servertype";
        private const string ServerNode = "va-servers";
        private const string FieldNode = "va-field";
        private const string AttributeNode = "va-filterattribute";

        /// <summary>
        /// Used both to read the filter persisted in the drawing and to write the new one back on
        /// Finish.
        /// </summary>
        private cyreVexHelper mHelper;
        private Vis.Application vsoApplication;
        private TreeView tvFilter;
        private Button btnFinish;
        private Button btnCancel;
        // Set while ticks are changed in code, so AfterCheck does not run again for them.
        private bool mUpdating;

        /// <summary>
        /// A new filter shows filterXml (the server default filter) with nothing ticked. Changing a
        /// filter shows the one saved in the document with its ticks; an attribute counts as ticked
        /// when its field is, as in XMLHelper.GetFilterFromPersistedXML. After Configure saved the
        /// server list, the server default filter is shown instead, as for a new filter.
        /// </summary>
        public FilterXMLWizard(XmlDocument filterXml, cyreVexHelper helper, Vis.Application vsoApplication, bool isChangeFilter)
        {
            try
            {
                mHelper = helper;
                this.vsoApplication = vsoApplication;
                InitializeComponent();
                XmlDocument source = filterXml;
                bool isPersisted = false;
                if (isChangeFilter)
                {
                    // When frmServerInfo's Save has set ServerListChanged, the drawing's filter is
                    // not read at all. The flag stays set until Finish here clears it.
                    source = cyreVexHelper.ServerListChanged ? null : helper.GetPersistedFilter();
                    // isPersisted is true only for a filter read from the drawing. The
                    // default-filter fallback keeps it false, so nodes without IsSelected stay
                    // unticked.
                    isPersisted = source != null;
                    if (source == null)
                    {
                        source = Utilities.GetServerDefaultXMLFilter();
                    }
                }
                // A null source, e.g. a new filter with no filterXml, leaves the tree empty.
                // Finish then shows SelectFilter.
                if (source != null)
                {
                    FillTree(source, isPersisted);
                }
            }
            catch (vaCustomException vEx)
            {
                // Failures reach the caller of the constructor, so the form is never shown. Other
                // exceptions are wrapped below with this class and method name.
                vEx.AddTrace(mClassName, "FilterXMLWizard");
                throw vEx;
            }
            catch (Exception ex)
            {
                throw new vaCustomException(ex, mClassName, "FilterXMLWizard");
            }
        }

        /// <summary>
        /// Fixed positions only: the caller shows this form with its layout suspended.
        /// </summary>
        private void InitializeComponent()
        {
            Label lblInfo = new Label();
            lblInfo.Text = "Tick the server types, servers, fields and filter attributes to retrieve:";
            lblInfo.Location = new Point(12, 9);
            lblInfo.Size = new Size(400, 20);

            tvFilter = new TreeView();
            tvFilter.Name = "tvFilter";
            tvFilter.CheckBoxes = true;
            tvFilter.Location = new Point(12, 32);
            tvFilter.Size = new Size(400, 340);
            tvFilter.AfterCheck += new TreeViewEventHandler(tvFilter_AfterCheck);

            btnFinish = new Button();
            btnFinish.Name = "btnFinish";
            btnFinish.Text = "&Finish";
            btnFinish.Location = new Point(256, 382);
            btnFinish.Size = new Size(75, 23);
            btnFinish.Click += new EventHandler(btnFinish_Click);

            btnCancel = new Button();
            btnCancel.Name = "btnCancel";
            btnCancel.Text = "&Cancel";
            btnCancel.Location = new Point(337, 382);
            btnCancel.Size = new Size(75, 23);
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Click += new EventHandler(btnCancel_Click);

            this.Controls.AddRange(new Control[] { lblInfo, tvFilter, btnFinish, btnCancel });
            this.Text = "Select Data";
            this.ClientSize = new Size(424, 417);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.CancelButton = btnCancel;
        }

        /// <summary>
        /// One node per server type; under it one per server and one per field, and under each
        /// field one per filter attribute.
        /// </summary>
        private void FillTree(XmlDocument filter, bool isPersisted)
        {
            // AddNode's Checked assignments raise AfterCheck. mUpdating makes those calls return,
            // so loaded ticks stay exactly as stored, even a ticked server under an unticked type.
            mUpdating = true;
            try
            {
                // BeginUpdate is paired with EndUpdate in finally, so the tree repaints even if a
                // node lacks an expected attribute.
                tvFilter.BeginUpdate();
                // Clearing first means a second call replaces the tree instead of appending to it.
                tvFilter.Nodes.Clear();
                // Only va-servertype elements that have a type attribute and sit directly under a
                // cyreVex root are read. All other elements are ignored.
                foreach (XmlNode typeXml in filter.SelectNodes("/cyreVex/va-servertype[@type]"))
                {
                    TreeNode typeNode = AddNode(tvFilter.Nodes, typeXml.Attributes["type"].Value, TypeNode, IsTicked(typeXml, isPersisted));
                    // Servers are added before fields under each type. BuildFilterData tells them
                    // apart by Tag, not by position.
                    foreach (XmlNode serverXml in typeXml.SelectNodes("va-servers[@id]"))
                    {
                        AddNode(typeNode.Nodes, serverXml.Attributes["id"].Value, ServerNode, IsTicked(serverXml, isPersisted));
                    }
                    // Fields are read from a va-filter element under the type, not directly from
                    // the type.
                    foreach (XmlNode fieldXml in typeXml.SelectNodes("va-filter/va-field[@fieldname]"))
                    {
                        bool fieldTicked = IsTicked(fieldXml, isPersisted);
                        TreeNode fieldNode = AddNode(typeNode.Nodes, fieldXml.Attributes["fieldname"].Value, FieldNode, fieldTicked);
                        foreach (XmlNode attributeXml in fieldXml.SelectNodes("va-filterattribute[@filtername]"))
                        {
                            // For a persisted filter, take a field with IsSelected="true" whose
                            // attribute has no IsSelected: the attribute comes out ticked. Under a
                            // field with IsSelected="false" the same attribute comes out unticked.
                            AddNode(fieldNode.Nodes, attributeXml.Attributes["filtername"].Value, AttributeNode, IsTicked(attributeXml, isPersisted && fieldTicked));
                        }
                    }
                }
                // Everything is expanded, so every check box is visible without clicking.
                tvFilter.ExpandAll();
            }
            finally
            {
                tvFilter.EndUpdate();
                mUpdating = false;
            }
        }

        private static TreeNode AddNode(TreeNodeCollection nodes, string text, string kind, bool isTicked)
        {
            TreeNode node = nodes.Add(text);
            // The kind constant stored in Tag is what BuildFilterData compares to decide which
            // table a child goes to.
            node.Tag = kind;
            node.Checked = isTicked;
            return node;
        }

        /// <summary>
        /// The IsSelected attribute when present, otherwise defaultTick.
        /// </summary>
        private static bool IsTicked(XmlNode node, bool defaultTick)
        {
            XmlAttribute isSelected = node.Attributes["IsSelected"];
            bool ticked;
            // bool.TryParse accepts "true" or "False" in any letter case. Values such as "1" or
            // "yes" fail and fall back to defaultTick.
            if (isSelected != null && bool.TryParse(isSelected.Value, out ticked))
            {
                return ticked;
            }
            return defaultTick;
        }

        /// <summary>
        /// A tick or untick goes down to all children; a tick also goes up to the parents, so a
        /// ticked server or field is never left under an unticked type.
        /// </summary>
        private void tvFilter_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // The Checked changes made below raise AfterCheck again, and those nested calls return
            // here.
            if (mUpdating)
            {
                return;
            }
            mUpdating = true;
            try
            {
                // Unticking a type unticks all of its servers, fields and attributes; ticking a
                // field ticks all of its attributes.
                SetChildren(e.Node, e.Node.Checked);
                // An untick never goes upward: unticking the last ticked field leaves its type
                // ticked. Ticking an attribute ticks its field and type but no sibling.
                if (e.Node.Checked)
                {
                    for (TreeNode parent = e.Node.Parent; parent != null; parent = parent.Parent)
                    {
                        parent.Checked = true;
                    }
                }
            }
            finally
            {
                mUpdating = false;
            }
        }

        /// <summary>
        /// Depth-first recursion. Each Checked assignment raises AfterCheck, which returns at once
        /// because the caller holds mUpdating.
        /// </summary>
        private static void SetChildren(TreeNode node, bool isTicked)
        {
            foreach (TreeNode child in node.Nodes)
            {
                child.Checked = isTicked;
                SetChildren(child, isTicked);
            }
        }

        /// <summary>
        /// The four tables XMLHelper.CreateXmlDocument reads, one row per node, ticked or not.
        /// </summary>
        private DataSet BuildFilterData()
        {
            DataSet filterData = new DataSet("cyreVex");
            DataTable types = AddTable(filterData, TypeNode, "type");
            DataTable servers = AddTable(filterData, ServerNode, "id");
            DataTable fields = AddTable(filterData, FieldNode, "fieldname");
            DataTable attributes = AddTable(filterData, AttributeNode, "filtername");
            // Attribute rows carry their field's name in this extra column. Every row links to its
            // type only through the ServerType value, which is the type node's text.
            attributes.Columns.Add("field", typeof(string));

            foreach (TreeNode typeNode in tvFilter.Nodes)
            {
                string serverType = typeNode.Text;
                // Values follow the column order of name, IsSelected, ServerType; a type row
                // repeats its own name as its ServerType.
                types.Rows.Add(serverType, typeNode.Checked, serverType);
                foreach (TreeNode child in typeNode.Nodes)
                {
                    // Any child whose Tag is not ServerNode is treated as a field.
                    if ((string)child.Tag == ServerNode)
                    {
                        // Servers have no child nodes, so nothing below them needs visiting.
                        servers.Rows.Add(child.Text, child.Checked, serverType);
                        continue;
                    }
                    fields.Rows.Add(child.Text, child.Checked, serverType);
                    foreach (TreeNode attributeNode in child.Nodes)
                    {
                        // The fourth value fills the extra field column, tying the attribute to
                        // the field it sits under.
                        attributes.Rows.Add(attributeNode.Text, attributeNode.Checked, serverType, child.Text);
                    }
                }
            }
            return filterData;
        }

        private static DataTable AddTable(DataSet filterData, string tableName, string nameColumn)
        {
            DataTable table = filterData.Tables.Add(tableName);
            table.Columns.Add(nameColumn, typeof(string));
            table.Columns.Add("IsSelected", typeof(bool));
            table.Columns.Add("ServerType", typeof(string));
            return table;
        }

        /// <summary>
        /// Recursion is needed because a loaded tree can hold a ticked node under unticked parents,
        /// which AfterCheck would never produce.
        /// </summary>
        private bool IsAnyTicked(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Checked || IsAnyTicked(node.Nodes))
                {
                    return true;
                }
            }
            return false;
        }

        private void btnFinish_Click(object sender, EventArgs e)
        {
            try
            {
                // With nothing ticked, or an empty tree, this shows SelectFilter and leaves the
                // form open.
                if (!IsAnyTicked(tvFilter.Nodes))
                {
                    MessageBox.Show(Properties.Settings.Default.SelectFilter, mCaption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    return;
                }
                DataSet filterData = BuildFilterData();
                XMLHelper xmlHelper = new XMLHelper();
                // Both documents are built from the same DataSet, so the saved wizard filter and
                // the fetch filter always match.
                cyreVexHelper.WizardFilterXML = xmlHelper.CreateXmlDocument(filterData, false);
                cyreVexHelper.FilterXML = xmlHelper.CreateXmlDocument(filterData, true);
                // Only the wizard filter is stored in the drawing; it is what GetPersistedFilter
                // returns for a later Change Filter.
                mHelper.SetDocumentXml(vsoApplication.ActiveDocument, cyreVexHelper.WizardFilterXML);
                // Clearing the flag makes the next Change Filter read this saved filter again
                // instead of the server default.
                cyreVexHelper.ServerListChanged = false;
                MessageBox.Show(Properties.Settings.Default.ServerFilterSet, mCaption, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            catch (vaCustomException vEx)
            {
                // After a failure the error is logged to file and shown, and the form stays open
                // with no result, so the user can retry or cancel.
                vEx.AddTrace(mClassName, "btnFinish_Click");
                ErrorLog.AddLogEntry(vEx, vaLogLocationEnum.File, true);
                MessageBox.Show(vEx.CustomMessage, mCaption, MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
            }
            catch (Exception ex)
            {
                vaCustomException vEx = new vaCustomException(ex, mClassName, "btnFinish_Click");
                ErrorLog.AddLogEntry(vEx, vaLogLocationEnum.File, true);
                MessageBox.Show(vEx.CustomMessage, mCaption, MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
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
