/*
 * Dialog that edits the main form's serial port settings, which travel as a two-element array: the
 * port name, then "Y" or "N" for automatic detection. Load fills the port list from the system
 * ports and shows the current values. FormClosed writes a new array back only when the dialog
 * closes with OK. Ticking automatic detection disables the manual port choice. Without a main
 * form, nothing is read or written.
 */
using System;
using System.Drawing;
using System.Collections.Specialized;
using System.Windows.Forms;
using DevExpress.XtraEditors;

using dBadgeFirmwareUpgrade.ResourceModel;

namespace dBadgeFirmwareUpgrade.SerialPortModel
{
	public class SerialOptionForm : XtraForm
	{
		/// <summary>
		/// Keep a reference to the main form so that the serial port can be updated when necessary.
		/// </summary>
		private MainForm form;
		private System.ComponentModel.IContainer components;

		public SerialOptionForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// The parameterless constructor leaves form null, which makes Load and FormClosed skip the
		/// port entirely.
		/// </summary>
		public SerialOptionForm(MainForm formIn) : this()
		{
			form = formIn;
		}

		private void SerialOptionForm_Load(object sender, System.EventArgs e)
		{
			string[] settings;		// This stores the port name and an oh-so-important 'extra' setting.

			Icon icon = Resource.GetIcon("Icons.ApplicationIcon.ico");
			if (icon != null) this.Icon = icon;

			if (form != null)
			{
				SerialPort port = form.Port;
				settings = port.CommunicationSettings;

				// Settings of any other shape leave the controls at their designer defaults.
				if (settings != null && settings.Length == 2)
				{
					// Get a list of the system ports.
					StringCollection tempCol = port.SystemPorts;
					
					// Are there any serial ports at all?
					if (tempCol.Count == 0)
					{
						portsAvailable = false;
					};

					foreach(string portName in tempCol )
					{
						serialPorts.Properties.Items.Add(new DevExpress.XtraEditors.Controls.ComboBoxItem(portName));
					};

					if (portsAvailable) serialPorts.EditValue = settings[0];

					// Are we automatically detecting the USB adaptor?
					autoDetect.Checked = (settings[1] == "Y" ? true : false);
				}
			};		
		}

		/// <summary>
		/// Starts true and is cleared only in Load when no ports exist; FormClosed then keeps the
		/// old port name instead of reading the empty list.
		/// </summary>
		private bool portsAvailable = true;

		private void SerialOptionForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
		}

		private void SerialOptionForm_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			string[] settings;

			if (this.DialogResult == DialogResult.OK && form != null)
			{
				SerialPort port = form.Port;
				settings = port.CommunicationSettings;
				string[] newSettings = new string[2];

				if (portsAvailable)
				{
					newSettings[0] = (string) serialPorts.EditValue;
				}
				else
				{
					newSettings[0] = settings[0];
				};
				newSettings[1] = (autoDetect.Checked == true ? "Y" : "N");

				// The setter applies the port name first; a "Y" then runs detection, which may
				// replace that name with the detected adaptor's port.
				port.CommunicationSettings = newSettings;
			};

		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.groupControl1 = new DevExpress.XtraEditors.GroupControl();
			this.autoDetect = new DevExpress.XtraEditors.CheckEdit();
			this.serialPorts = new DevExpress.XtraEditors.ComboBoxEdit();
			this.cancel = new DevExpress.XtraEditors.SimpleButton();
			this.ok = new DevExpress.XtraEditors.SimpleButton();
			((System.ComponentModel.ISupportInitialize)(this.groupControl1)).BeginInit();
			this.groupControl1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.autoDetect.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.serialPorts.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// groupControl1
			// 
			this.groupControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupControl1.Controls.Add(this.autoDetect);
			this.groupControl1.Controls.Add(this.serialPorts);
			this.groupControl1.Location = new System.Drawing.Point(12, 12);
			this.groupControl1.Name = "groupControl1";
			this.groupControl1.Size = new System.Drawing.Size(337, 66);
			this.groupControl1.TabIndex = 0;
			this.groupControl1.Text = "Serial port";
			// 
			// autoDetect
			// 
			this.autoDetect.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.autoDetect.Location = new System.Drawing.Point(111, 30);
			this.autoDetect.Name = "autoDetect";
			this.autoDetect.Properties.Caption = "Automatically detect IR interface";
			this.autoDetect.Size = new System.Drawing.Size(221, 19);
			this.autoDetect.TabIndex = 1;
			this.autoDetect.CheckedChanged += new System.EventHandler(this.autoDetect_CheckedChanged);
			// 
			// serialPorts
			// 
			this.serialPorts.Location = new System.Drawing.Point(5, 30);
			this.serialPorts.Name = "serialPorts";
			this.serialPorts.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
																												new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.serialPorts.Size = new System.Drawing.Size(100, 20);
			this.serialPorts.TabIndex = 0;
			// 
			// cancel
			// 
			this.cancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel.Location = new System.Drawing.Point(274, 90);
			this.cancel.Name = "cancel";
			this.cancel.Size = new System.Drawing.Size(75, 23);
			this.cancel.TabIndex = 1;
			this.cancel.Text = "Cancel";
			// 
			// ok
			// 
			this.ok.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ok.Location = new System.Drawing.Point(193, 90);
			this.ok.Name = "ok";
			this.ok.Size = new System.Drawing.Size(75, 23);
			this.ok.TabIndex = 2;
			this.ok.Text = "OK";
			// 
			// SerialOptionForm
			// 
			this.AcceptButton = this.ok;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size(361, 125);
			this.Controls.Add(this.ok);
			this.Controls.Add(this.cancel);
			this.Controls.Add(this.groupControl1);
			this.Name = "SerialOptionForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Options - Serial communications";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SerialOptionForm_FormClosing);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.SerialOptionForm_FormClosed);
			this.Load += new System.EventHandler(this.SerialOptionForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.groupControl1)).EndInit();
			this.groupControl1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.autoDetect.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.serialPorts.Properties)).EndInit();
			this.ResumeLayout(false);

		}

		private DevExpress.XtraEditors.GroupControl groupControl1;
		private DevExpress.XtraEditors.ComboBoxEdit serialPorts;
		private DevExpress.XtraEditors.CheckEdit autoDetect;
		private DevExpress.XtraEditors.SimpleButton cancel;
		private DevExpress.XtraEditors.SimpleButton ok;

		private void autoDetect_CheckedChanged(object sender, System.EventArgs e)
		{
			this.serialPorts.Enabled = !autoDetect.Checked;		
		}
	}
}
