/*
 * Builds a Visio drawing ribbon with one "System Center" tab holding four groups of buttons, all
 * created and wired in InitializeComponent, which the constructor calls. All nine controls send
 * their Click events to the one OnAction handler, so that handler has to tell them apart by
 * sender.
 */
namespace DataLinkedOrgChart
{
	public class RibbonDesign : Microsoft.Office.Tools.Ribbon.OfficeRibbon
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public RibbonDesign()
		{
			// Until this runs, every internal control field below is still null.
			InitializeComponent();
		}

		private void Ribbon1_Load(object sender, Microsoft.Office.Tools.Ribbon.RibbonUIEventArgs e)
		{
		}

		/// <summary>
		/// Receives Click from every button and the auto-refresh toggle; compare sender against a
		/// field such as btnOptions to branch.
		/// </summary>
		private void OnAction(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
		{
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// The components container is null unless something assigns it, so it is disposed only
			// when it exists and disposing is true.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.tbSystemCenter = new Microsoft.Office.Tools.Ribbon.RibbonTab();
            this.grpConfiguration = new Microsoft.Office.Tools.Ribbon.RibbonGroup();
            this.btnConfigure = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.btnSelectData = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.grpDiagramGeneration = new Microsoft.Office.Tools.Ribbon.RibbonGroup();
            this.btnAutolinkData = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.btnGenerateDiagram = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.grpRefresh = new Microsoft.Office.Tools.Ribbon.RibbonGroup();
            this.btnRefreshData = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.btnOptions = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.btnAutoRefresh = new Microsoft.Office.Tools.Ribbon.RibbonToggleButton();
            this.gpOthers = new Microsoft.Office.Tools.Ribbon.RibbonGroup();
            this.btnHelp = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.btnAbout = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.tbSystemCenter.SuspendLayout();
            this.grpConfiguration.SuspendLayout();
            this.grpDiagramGeneration.SuspendLayout();
            this.grpRefresh.SuspendLayout();
            this.gpOthers.SuspendLayout();
            this.SuspendLayout();
            // 
            // tbSystemCenter
            // 
            this.tbSystemCenter.Groups.Add(this.grpConfiguration);
            this.tbSystemCenter.Groups.Add(this.grpDiagramGeneration);
            this.tbSystemCenter.Groups.Add(this.grpRefresh);
            this.tbSystemCenter.Groups.Add(this.gpOthers);
            this.tbSystemCenter.KeyTip = "C";
            this.tbSystemCenter.Label = "System Center";
            this.tbSystemCenter.Name = "tbSystemCenter";
            // 
            // grpConfiguration
            // 
            this.grpConfiguration.Items.Add(this.btnConfigure);
            this.grpConfiguration.Items.Add(this.btnSelectData);
            this.grpConfiguration.Label = "Configuration";
            this.grpConfiguration.Name = "grpConfiguration";
            // 
            // btnConfigure
            // 
            this.btnConfigure.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnConfigure.KeyTip = "C";
            this.btnConfigure.Label = "Configure";
            this.btnConfigure.Name = "btnConfigure";
            this.btnConfigure.ScreenTip = "Configure SCOM/SCCM details";
            this.btnConfigure.ShowImage = true;
            this.btnConfigure.SuperTip = "Configure the SCOM/SCCM machine information";
            this.btnConfigure.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.OnAction);
            // 
            // btnSelectData
            // 
            this.btnSelectData.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnSelectData.KeyTip = "S";
            this.btnSelectData.Label = "Select Data";
            this.btnSelectData.Name = "btnSelectData";
            this.btnSelectData.ScreenTip = "Select the filter criteria";
            this.btnSelectData.ShowImage = true;
            this.btnSelectData.SuperTip = "Select the filter criteria for SCOM/SCCM";
            this.btnSelectData.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.OnAction);
            // 
            // grpDiagramGeneration
            // 
            this.grpDiagramGeneration.Items.Add(this.btnAutolinkData);
            this.grpDiagramGeneration.Items.Add(this.btnGenerateDiagram);
            this.grpDiagramGeneration.Label = "Diagram Generation";
            this.grpDiagramGeneration.Name = "grpDiagramGeneration";
            // 
            // btnAutolinkData
            // 
            this.btnAutolinkData.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnAutolinkData.KeyTip = "L";
            this.btnAutolinkData.Label = "AutoLink Data";
            this.btnAutolinkData.Name = "btnAutolinkData";
            this.btnAutolinkData.ScreenTip = "AutoLinks the data with the diagram";
            this.btnAutolinkData.ShowImage = true;
            this.btnAutolinkData.SuperTip = "Autolinks the selected filter criteria data with the diagrams generated";
            this.btnAutolinkData.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.OnAction);
            // 
            // btnGenerateDiagram
            // 
            this.btnGenerateDiagram.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnGenerateDiagram.KeyTip = "G";
            this.btnGenerateDiagram.Label = "Generate Diagram";
            this.btnGenerateDiagram.Name = "btnGenerateDiagram";
            this.btnGenerateDiagram.ScreenTip = "Generates the Diagram";
            this.btnGenerateDiagram.ShowImage = true;
            this.btnGenerateDiagram.SuperTip = "Generates the Diagram for the criteria choosen";
            this.btnGenerateDiagram.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.OnAction);
            // 
            // grpRefresh
            // 
            this.grpRefresh.Items.Add(this.btnRefreshData);
            this.grpRefresh.Items.Add(this.btnOptions);
            this.grpRefresh.Items.Add(this.btnAutoRefresh);
            this.grpRefresh.Label = "Refresh";
            this.grpRefresh.Name = "grpRefresh";
            // 
            // btnRefreshData
            // 
            this.btnRefreshData.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnRefreshData.KeyTip = "R";
            this.btnRefreshData.Label = "Refresh Data";
            this.btnRefreshData.Name = "btnRefreshData";
            this.btnRefreshData.ScreenTip = "Refresh the data generated.";
            this.btnRefreshData.ShowImage = true;
            this.btnRefreshData.SuperTip = "Refreshes the SCOM/SCCM filter criteria data.";
            this.btnRefreshData.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.OnAction);
            // 
            // btnOptions
            // 
            this.btnOptions.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnOptions.KeyTip = "O";
            this.btnOptions.Label = "Options";
            this.btnOptions.Name = "btnOptions";
            this.btnOptions.ScreenTip = "Auto refresh and error log path options";
            this.btnOptions.ShowImage = true;
            this.btnOptions.SuperTip = "Option to change the auto refresh interval and the error log path.";
            this.btnOptions.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.OnAction);
            // 
            // btnAutoRefresh
            // 
            this.btnAutoRefresh.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnAutoRefresh.KeyTip = "E";
            this.btnAutoRefresh.Label = "Auto Refresh";
            this.btnAutoRefresh.Name = "btnAutoRefresh";
            this.btnAutoRefresh.ScreenTip = "Autorefresh the data";
            this.btnAutoRefresh.ShowImage = true;
            this.btnAutoRefresh.SuperTip = "Automatically refresh the data";
            this.btnAutoRefresh.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.OnAction);
            // 
            // gpOthers
            // 
            this.gpOthers.Items.Add(this.btnHelp);
            this.gpOthers.Items.Add(this.btnAbout);
            this.gpOthers.Label = "Others";
            this.gpOthers.Name = "gpOthers";
            // 
            // btnHelp
            // 
            this.btnHelp.KeyTip = "H";
            this.btnHelp.Label = "Help for System Center Add-In";
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.ScreenTip = "Help";
            this.btnHelp.SuperTip = "Help for System Center Add-In";
            this.btnHelp.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.OnAction);
            // 
            // btnAbout
            // 
            this.btnAbout.KeyTip = "A";
            this.btnAbout.Label = "About System Center Add-In";
            this.btnAbout.Name = "btnAbout";
            this.btnAbout.ScreenTip = "About System Center Add-In";
            this.btnAbout.SuperTip = "About System Center Add-In";
            this.btnAbout.Click += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs>(this.OnAction);
            // 
            // RibbonDesign
            // 
            this.Name = "RibbonDesign";
            this.RibbonType = "Microsoft.Visio.Drawing";
            this.Tabs.Add(this.tbSystemCenter);
            this.Load += new System.EventHandler<Microsoft.Office.Tools.Ribbon.RibbonUIEventArgs>(this.Ribbon1_Load);
            this.tbSystemCenter.ResumeLayout(false);
            this.tbSystemCenter.PerformLayout();
            this.grpConfiguration.ResumeLayout(false);
            this.grpConfiguration.PerformLayout();
            this.grpDiagramGeneration.ResumeLayout(false);
            this.grpDiagramGeneration.PerformLayout();
            this.grpRefresh.ResumeLayout(false);
            this.grpRefresh.PerformLayout();
            this.gpOthers.ResumeLayout(false);
            this.gpOthers.PerformLayout();
            this.ResumeLayout(false);

		}

		#endregion

        /// <summary>
        /// These fields are internal, so code in the same assembly can reach the controls; they are
        /// assigned only in InitializeComponent.
        /// </summary>
        internal Microsoft.Office.Tools.Ribbon.RibbonTab tbSystemCenter;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup grpConfiguration;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup grpDiagramGeneration;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnGenerateDiagram;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup gpOthers;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnSelectData;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnHelp;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnAbout;
        /// <summary>
        /// Being a toggle, this control keeps a checked state between clicks, unlike the other
        /// buttons.
        /// </summary>
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton btnAutoRefresh;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnConfigure;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnOptions;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup grpRefresh;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnRefreshData;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnAutolinkData;
    }
}
