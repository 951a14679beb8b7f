namespace dBadgeFirmwareUpgrade
{
    partial class MainForm
    {
        //**************************************************************************
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        //**************************************************************************
        private System.ComponentModel.IContainer components = null;

        //**************************************************************************
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        //**************************************************************************
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        //**************************************************************************
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        //**************************************************************************
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.mainRibbon = new DevExpress.XtraBars.Ribbon.RibbonControl();
            this.exitItem = new DevExpress.XtraBars.BarButtonItem();
            this.aboutItem = new DevExpress.XtraBars.BarButtonItem();
            this.statusBarProgress = new DevExpress.XtraBars.BarEditItem();
            this.statusBarProgressBar = new DevExpress.XtraEditors.Repository.RepositoryItemProgressBar();
            this.communicationItem = new DevExpress.XtraBars.BarButtonItem();
            this.statusCancelItem = new DevExpress.XtraBars.BarButtonItem();
            this.applicationPage = new DevExpress.XtraBars.Ribbon.RibbonPage();
            this.fileGroup = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.helpGroup = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.instrumentPage = new DevExpress.XtraBars.Ribbon.RibbonPage();
            this.optionsGroup = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.ribbonStatusBar = new DevExpress.XtraBars.Ribbon.RibbonStatusBar();
            this.clientPanel = new DevExpress.XtraEditors.PanelControl();
            this.statusGroup = new DevExpress.XtraEditors.GroupControl();
            this.statusHistory = new DevExpress.XtraEditors.MemoEdit();
            this.firmwareGroup = new DevExpress.XtraEditors.GroupControl();
            this.performUpgrade = new DevExpress.XtraEditors.SimpleButton();
            this.browseImageFilePath = new DevExpress.XtraEditors.SimpleButton();
            this.imageFilePath = new DevExpress.XtraEditors.TextEdit();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.mainRibbon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarProgressBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.clientPanel)).BeginInit();
            this.clientPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.statusGroup)).BeginInit();
            this.statusGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.statusHistory.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.firmwareGroup)).BeginInit();
            this.firmwareGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imageFilePath.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // mainRibbon
            // 
            this.mainRibbon.ApplicationIcon = null;
            this.mainRibbon.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.exitItem,
            this.aboutItem,
            this.statusBarProgress,
            this.communicationItem,
            this.statusCancelItem});
            this.mainRibbon.Location = new System.Drawing.Point(0, 0);
            this.mainRibbon.MaxItemId = 6;
            this.mainRibbon.Name = "mainRibbon";
            this.mainRibbon.Pages.AddRange(new DevExpress.XtraBars.Ribbon.RibbonPage[] {
            this.applicationPage,
            this.instrumentPage});
            this.mainRibbon.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.statusBarProgressBar});
            this.mainRibbon.SelectedPage = this.applicationPage;
            this.mainRibbon.Size = new System.Drawing.Size(442, 143);
            this.mainRibbon.StatusBar = this.ribbonStatusBar;
            // 
            // exitItem
            // 
            this.exitItem.Caption = "Exit";
            this.exitItem.Id = 0;
            this.exitItem.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("exitItem.LargeGlyph")));
            this.exitItem.Name = "exitItem";
            this.exitItem.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            this.exitItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.exitItem_ItemClick);
            // 
            // aboutItem
            // 
            this.aboutItem.Caption = "About";
            this.aboutItem.Id = 1;
            this.aboutItem.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("aboutItem.LargeGlyph")));
            this.aboutItem.Name = "aboutItem";
            this.aboutItem.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            this.aboutItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.aboutItem_ItemClick);
            // 
            // statusBarProgress
            // 
            this.statusBarProgress.Edit = this.statusBarProgressBar;
            this.statusBarProgress.Id = 3;
            this.statusBarProgress.Name = "statusBarProgress";
            this.statusBarProgress.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            this.statusBarProgress.Width = 200;
            // 
            // statusBarProgressBar
            // 
            this.statusBarProgressBar.DisplayFormat.FormatString = "0\\%";
            this.statusBarProgressBar.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Custom;
            this.statusBarProgressBar.Name = "statusBarProgressBar";
            this.statusBarProgressBar.ShowTitle = true;
            // 
            // communicationItem
            // 
            this.communicationItem.Caption = "Communication";
            this.communicationItem.Id = 4;
            this.communicationItem.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("communicationItem.LargeGlyph")));
            this.communicationItem.Name = "communicationItem";
            this.communicationItem.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            this.communicationItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.communicationItem_ItemClick);
            // 
            // statusCancelItem
            // 
            this.statusCancelItem.Caption = "Cancel";
            this.statusCancelItem.Id = 5;
            this.statusCancelItem.Name = "statusCancelItem";
            this.statusCancelItem.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            this.statusCancelItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.statusCancelItem_ItemClick);
            // 
            // applicationPage
            // 
            this.applicationPage.Groups.AddRange(new DevExpress.XtraBars.Ribbon.RibbonPageGroup[] {
            this.fileGroup,
            this.helpGroup});
            this.applicationPage.Name = "applicationPage";
            this.applicationPage.Text = "Application";
            // 
            // fileGroup
            // 
            this.fileGroup.ItemLinks.Add(this.exitItem);
            this.fileGroup.Name = "fileGroup";
            this.fileGroup.Text = "File";
            // 
            // helpGroup
            // 
            this.helpGroup.ItemLinks.Add(this.aboutItem);
            this.helpGroup.Name = "helpGroup";
            this.helpGroup.Text = "Help";
            // 
            // instrumentPage
            // 
            this.instrumentPage.Groups.AddRange(new DevExpress.XtraBars.Ribbon.RibbonPageGroup[] {
            this.optionsGroup});
            this.instrumentPage.Name = "instrumentPage";
            this.instrumentPage.Text = "Instrument";
            // 
            // optionsGroup
            // 
            this.optionsGroup.ItemLinks.Add(this.communicationItem);
            this.optionsGroup.Name = "optionsGroup";
            this.optionsGroup.Text = "Options";
            // 
            // ribbonStatusBar
            // 
            this.ribbonStatusBar.ItemLinks.Add(this.statusBarProgress);
            this.ribbonStatusBar.ItemLinks.Add(this.statusCancelItem);
            this.ribbonStatusBar.Location = new System.Drawing.Point(0, 397);
            this.ribbonStatusBar.Name = "ribbonStatusBar";
            this.ribbonStatusBar.Ribbon = this.mainRibbon;
            this.ribbonStatusBar.Size = new System.Drawing.Size(442, 25);
            // 
            // clientPanel
            // 
            this.clientPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.clientPanel.Controls.Add(this.statusGroup);
            this.clientPanel.Controls.Add(this.firmwareGroup);
            this.clientPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.clientPanel.Location = new System.Drawing.Point(0, 143);
            this.clientPanel.Name = "clientPanel";
            this.clientPanel.Size = new System.Drawing.Size(442, 254);
            this.clientPanel.TabIndex = 2;
            // 
            // statusGroup
            // 
            this.statusGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.statusGroup.Controls.Add(this.statusHistory);
            this.statusGroup.Location = new System.Drawing.Point(12, 106);
            this.statusGroup.Name = "statusGroup";
            this.statusGroup.Size = new System.Drawing.Size(418, 142);
            this.statusGroup.TabIndex = 1;
            this.statusGroup.Text = "Status/History";
            // 
            // statusHistory
            // 
            this.statusHistory.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.statusHistory.Location = new System.Drawing.Point(5, 23);
            this.statusHistory.Name = "statusHistory";
            this.statusHistory.Size = new System.Drawing.Size(408, 114);
            this.statusHistory.TabIndex = 1;
            // 
            // firmwareGroup
            // 
            this.firmwareGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.firmwareGroup.Controls.Add(this.performUpgrade);
            this.firmwareGroup.Controls.Add(this.browseImageFilePath);
            this.firmwareGroup.Controls.Add(this.imageFilePath);
            this.firmwareGroup.Controls.Add(this.labelControl1);
            this.firmwareGroup.Location = new System.Drawing.Point(12, 6);
            this.firmwareGroup.Name = "firmwareGroup";
            this.firmwareGroup.Size = new System.Drawing.Size(418, 94);
            this.firmwareGroup.TabIndex = 0;
            this.firmwareGroup.Text = "Firmware image";
            // 
            // performUpgrade
            // 
            this.performUpgrade.Location = new System.Drawing.Point(31, 49);
            this.performUpgrade.Name = "performUpgrade";
            this.performUpgrade.Size = new System.Drawing.Size(111, 23);
            this.performUpgrade.TabIndex = 3;
            this.performUpgrade.Text = "Perform upgrade";
            this.performUpgrade.Click += new System.EventHandler(this.performUpgrade_Click);
            // 
            // browseImageFilePath
            // 
            this.browseImageFilePath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browseImageFilePath.Location = new System.Drawing.Point(388, 23);
            this.browseImageFilePath.Name = "browseImageFilePath";
            this.browseImageFilePath.Size = new System.Drawing.Size(25, 23);
            this.browseImageFilePath.TabIndex = 2;
            this.browseImageFilePath.Text = "...";
            this.browseImageFilePath.Click += new System.EventHandler(this.browseImageFilePath_Click);
            // 
            // imageFilePath
            // 
            this.imageFilePath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.imageFilePath.Location = new System.Drawing.Point(31, 23);
            this.imageFilePath.Name = "imageFilePath";
            this.imageFilePath.Properties.ReadOnly = true;
            this.imageFilePath.Size = new System.Drawing.Size(351, 20);
            this.imageFilePath.TabIndex = 1;
            // 
            // labelControl1
            // 
            this.labelControl1.Location = new System.Drawing.Point(5, 26);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(20, 13);
            this.labelControl1.TabIndex = 0;
            this.labelControl1.Text = "File:";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(442, 422);
            this.Controls.Add(this.clientPanel);
            this.Controls.Add(this.ribbonStatusBar);
            this.Controls.Add(this.mainRibbon);
            this.Name = "MainForm";
            this.Ribbon = this.mainRibbon;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.StatusBar = this.ribbonStatusBar;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.mainRibbon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarProgressBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.clientPanel)).EndInit();
            this.clientPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.statusGroup)).EndInit();
            this.statusGroup.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.statusHistory.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.firmwareGroup)).EndInit();
            this.firmwareGroup.ResumeLayout(false);
            this.firmwareGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imageFilePath.Properties)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private DevExpress.XtraBars.Ribbon.RibbonControl mainRibbon;
        private DevExpress.XtraBars.Ribbon.RibbonPage applicationPage;
        private DevExpress.XtraBars.Ribbon.RibbonPageGroup fileGroup;
        private DevExpress.XtraBars.Ribbon.RibbonStatusBar ribbonStatusBar;
        private DevExpress.XtraEditors.PanelControl clientPanel;
        private DevExpress.XtraBars.BarButtonItem exitItem;
        private DevExpress.XtraBars.BarButtonItem aboutItem;
        private DevExpress.XtraBars.Ribbon.RibbonPageGroup helpGroup;
        private DevExpress.XtraBars.BarEditItem statusBarProgress;
        private DevExpress.XtraEditors.GroupControl firmwareGroup;
        private DevExpress.XtraEditors.SimpleButton browseImageFilePath;
        private DevExpress.XtraEditors.TextEdit imageFilePath;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.GroupControl statusGroup;
        private DevExpress.XtraEditors.SimpleButton performUpgrade;
        private DevExpress.XtraBars.BarButtonItem communicationItem;
        private DevExpress.XtraBars.Ribbon.RibbonPage instrumentPage;
        private DevExpress.XtraBars.Ribbon.RibbonPageGroup optionsGroup;
        private DevExpress.XtraEditors.MemoEdit statusHistory;
        private DevExpress.XtraEditors.Repository.RepositoryItemProgressBar statusBarProgressBar;
        private DevExpress.XtraBars.BarButtonItem statusCancelItem;

    }
}
