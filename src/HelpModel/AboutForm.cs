/*
 * Shows an About dialog. On Load it adds the product name to the title, swaps in the application
 * icon if the resource is found, and fills a two-column list with name, drawing number and version
 * rows. InitializeComponent builds the controls and hooks up the Load handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList.Data;
using DevExpress.XtraTreeList.Columns;

namespace dBadgeFirmwareUpgrade.HelpModel
{
	/// <summary>
	/// Summary description for AboutForm.
	/// </summary>
    public class AboutForm : DevExpress.XtraEditors.XtraForm
	{
		private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.SimpleButton ok;
        private DevExpress.XtraTreeList.TreeList infoList;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumn1;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumn2;

		public AboutForm()
		{
			// Required Windows Form Designer support
			InitializeComponent();
		}

        private void AboutForm_Load(object sender, System.EventArgs e)
		{
			// Text is already "About" from InitializeComponent, so the title becomes "About" plus
			// the product name.
			Text = Text + " " + Application.ProductName;
            Icon appIcon = ResourceModel.Resource.GetIcon("Icons.ApplicationIcon.ico");
            // A null lookup leaves the form's default icon in place.
            if (appIcon != null)
            {
                Icon = appIcon;
            }

			// Any exception while adding rows is swallowed, so rows added before it stay visible;
			// finally still closes the unbound load.
			try
			{
				infoList.BeginUnboundLoad();
                // Each object array fills the Item and Description columns in that order.
                infoList.AppendNode(new object[] { dBadgeFirmwareUpgrade.Strings.SRGeneral.Application, Application.ProductName }, -1);
                // The part number is the drawing number, not taken from assembly metadata.
                infoList.AppendNode(new object[] { dBadgeFirmwareUpgrade.Strings.SRGeneral.PartNumber, dBadgeFirmwareUpgrade.VersionModel.VersionClass.DRAWING_NUMBER }, -1);
                infoList.AppendNode(new object[] { dBadgeFirmwareUpgrade.Strings.SRGeneral.Version, dBadgeFirmwareUpgrade.VersionModel.VersionClass.Version }, -1);
			}
			catch (Exception)
			{
			}
			finally
			{
				infoList.EndUnboundLoad();
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// InitializeComponent never assigns components, so it can still be null here.
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.ok = new DevExpress.XtraEditors.SimpleButton();
            this.infoList = new DevExpress.XtraTreeList.TreeList();
            this.treeListColumn1 = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeListColumn2 = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            ((System.ComponentModel.ISupportInitialize)(this.infoList)).BeginInit();
            this.SuspendLayout();
            // 
            // ok
            // 
            this.ok.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.ok.Location = new System.Drawing.Point(205, 137);
            this.ok.Name = "ok";
            this.ok.Size = new System.Drawing.Size(75, 23);
            this.ok.TabIndex = 0;
            this.ok.Text = "OK";
            // 
            // infoList
            // 
            this.infoList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.infoList.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.treeListColumn1,
            this.treeListColumn2});
            this.infoList.Location = new System.Drawing.Point(12, 12);
            this.infoList.Name = "infoList";
            this.infoList.OptionsView.ShowIndicator = false;
            this.infoList.OptionsView.ShowRoot = false;
            this.infoList.Size = new System.Drawing.Size(268, 119);
            this.infoList.TabIndex = 1;
            // 
            // treeListColumn1
            // 
            this.treeListColumn1.Caption = "Item";
            this.treeListColumn1.FieldName = "Item";
            this.treeListColumn1.Name = "treeListColumn1";
            this.treeListColumn1.OptionsColumn.AllowEdit = false;
            this.treeListColumn1.OptionsColumn.AllowFocus = false;
            this.treeListColumn1.UnboundType = DevExpress.XtraTreeList.Data.UnboundColumnType.Object;
            this.treeListColumn1.Visible = true;
            this.treeListColumn1.VisibleIndex = 0;
            // 
            // treeListColumn2
            // 
            this.treeListColumn2.Caption = "Description";
            this.treeListColumn2.FieldName = "Description";
            this.treeListColumn2.Name = "treeListColumn2";
            this.treeListColumn2.OptionsColumn.AllowEdit = false;
            this.treeListColumn2.OptionsColumn.AllowFocus = false;
            this.treeListColumn2.UnboundType = DevExpress.XtraTreeList.Data.UnboundColumnType.Object;
            this.treeListColumn2.Visible = true;
            this.treeListColumn2.VisibleIndex = 1;
            // 
            // AboutForm
            // 
            this.AcceptButton = this.ok;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 172);
            this.Controls.Add(this.infoList);
            this.Controls.Add(this.ok);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About";
            this.Load += new System.EventHandler(this.AboutForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.infoList)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion
	}
}
