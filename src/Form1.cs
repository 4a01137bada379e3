/*
 * Shows the tools from the config file as a checked list and, when Start is pressed, runs the
 * checked ones in list order through a Helper. Load creates the Helper. It either stops with a
 * message when the file is absent, or reads the file and fills the list box from the same list
 * kept in toolList, so list box item i is tool i. Exit kills the last started process, then quits.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace InstallerWrapper
{
	public class Form1 : System.Windows.Forms.Form
	{
		private Helper m_helper;
		private System.Windows.Forms.GroupBox productGroupBox;
		private System.Windows.Forms.Button Cancel;
		private System.Windows.Forms.Button Install;
		private System.Windows.Forms.CheckedListBox productListBox;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.ComponentModel.Container components = null;
		private System.Collections.ArrayList toolList;
		public Form1()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Cleans up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form1));
			this.productGroupBox = new System.Windows.Forms.GroupBox();
			this.productListBox = new System.Windows.Forms.CheckedListBox();
			this.Cancel = new System.Windows.Forms.Button();
			this.Install = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.productGroupBox.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// productGroupBox
			// 
			this.productGroupBox.Controls.Add(this.productListBox);
			this.productGroupBox.Location = new System.Drawing.Point(24, 24);
			this.productGroupBox.Name = "productGroupBox";
			this.productGroupBox.Size = new System.Drawing.Size(360, 208);
			this.productGroupBox.TabIndex = 0;
			this.productGroupBox.TabStop = false;
			this.productGroupBox.Text = "List of Products to be installed / uninstalled";
			// 
			// productListBox
			// 
			this.productListBox.BackColor = System.Drawing.SystemColors.Menu;
			this.productListBox.Location = new System.Drawing.Point(16, 24);
			this.productListBox.Name = "productListBox";
			this.productListBox.Size = new System.Drawing.Size(328, 169);
			this.productListBox.TabIndex = 0;
			this.productListBox.ThreeDCheckBoxes = true;
			// 
			// Cancel
			// 
			this.Cancel.Location = new System.Drawing.Point(96, 16);
			this.Cancel.Name = "Cancel";
			this.Cancel.TabIndex = 1;
			this.Cancel.Text = "Exit";
			this.Cancel.Click += new System.EventHandler(this.Cancel_Click);
			// 
			// Install
			// 
			this.Install.Location = new System.Drawing.Point(120, 256);
			this.Install.Name = "Install";
			this.Install.TabIndex = 2;
			this.Install.Text = "Start";
			this.Install.Click += new System.EventHandler(this.Install_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.Cancel);
			this.groupBox1.Location = new System.Drawing.Point(104, 240);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(192, 48);
			this.groupBox1.TabIndex = 3;
			this.groupBox1.TabStop = false;
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(408, 301);
			this.ControlBox = false;
			this.Controls.Add(this.Install);
			this.Controls.Add(this.productGroupBox);
			this.Controls.Add(this.groupBox1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Form1";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "DalneTia Installer Utility";
			this.Load += new System.EventHandler(this.Form1_Load);
			this.productGroupBox.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
		
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		private static void Main()
		{
			Application.Run(new Form1());
		}

		void Form1_Load(object sender, System.EventArgs e)
		{
			m_helper = new Helper();
			if (!System.IO.File.Exists(Helper.TOOL_CONFIG_FILE))
			{
				MessageBox.Show(this, Helper.TOOL_CONFIG_FILE + " not found", "Confguration file missing", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
				// Start stays disabled, so Install_Click never runs while toolList is still null.
				Install.Enabled = false;
				return;
			}
			// A config mistake makes ReadConfig throw, so Start is enabled only once the tools are
			// listed.
			Install.Enabled = false;
			m_helper.ReadConfig();
			toolList = m_helper.GetToolList();
			populateProductList(toolList);
			Install.Enabled = true;
		}
		    
		void Install_Click(object sender, System.EventArgs e)
		{
			// Index i serves both toolList and productListBox, which hold one entry per tool in
			// the same order.
			for(int i=0;i<toolList.Count;i++)
			{
				if(productListBox.GetItemCheckState(i)==CheckState.Checked)
				{
					// Selecting and repainting first marks the tool about to run, since runCommand
					// may wait on it for up to its wait period.
					productListBox.SelectedIndex = i;
					this.Refresh();
					ToolsInfo.tool toolEntry = (ToolsInfo.tool) toolList[i];
					m_helper.runCommand(toolEntry);
				}
			}
 		}
		
 		void Cancel_Click(object sender, System.EventArgs e)
		{
 			m_helper.killRunningProcess();
			Application.Exit();
		}
 		
 		void populateProductList(System.Collections.ArrayList toolList)
		{
			for(int i=0;i<toolList.Count;i++)
			{
				ToolsInfo.tool toolEntry = (ToolsInfo.tool) toolList[i];
				// Each tool starts out checked, so pressing Start right away runs all of them.
				productListBox.Items.Add(toolEntry.name,true);
			}
		}
	}//class
}//namespace
