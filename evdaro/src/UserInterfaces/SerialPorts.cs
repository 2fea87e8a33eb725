/*
 * Lists the serial port names reported by the system in a small window that Escape closes.
 */
using System.Windows.Forms;

namespace evdaro.UserInterfaces
{
	/// <summary>
	/// Displays a list of Serial Ports on the system.
	/// </summary>
	public class SerialPorts : Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ListView lstPorts;
		private System.Windows.Forms.ColumnHeader colPort;
		private System.Windows.Forms.ColumnHeader colDescription;

		/// <summary>
		/// Returns an instance of this object.
		/// </summary>
		public SerialPorts()
		{
			InitializeComponent();
		}

		private void SerialPorts_Load(object sender, System.EventArgs e)
		{
			// Adds one row per name, filling only the Port column, so Description stays empty;
			// names are read once on Load, so ports that appear later show only after the form is
			// reopened.
			foreach (string i in System.IO.Ports.SerialPort.GetPortNames())
				lstPorts.Items.Add(new ListViewItem(i));
		}

		private void SerialPorts_KeyUp(object sender, KeyEventArgs e)
		{
			// KeyPreview is set in InitializeComponent, so the form sees Escape even while the
			// list has focus.
			if (e.KeyCode == Keys.Escape)
				Close();
		}

		/// <summary>
		/// Releases the unmanaged resources used by the form and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.lstPorts = new System.Windows.Forms.ListView();
			this.colPort = new System.Windows.Forms.ColumnHeader();
			this.colDescription = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// lstPorts
			// 
			this.lstPorts.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.lstPorts.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.colPort,
			this.colDescription});
			this.lstPorts.FullRowSelect = true;
			this.lstPorts.GridLines = true;
			this.lstPorts.Location = new System.Drawing.Point(8, 8);
			this.lstPorts.Name = "lstPorts";
			this.lstPorts.Size = new System.Drawing.Size(370, 259);
			this.lstPorts.TabIndex = 1;
			this.lstPorts.UseCompatibleStateImageBehavior = false;
			this.lstPorts.View = System.Windows.Forms.View.Details;
			// 
			// colPort
			// 
			this.colPort.Text = "Port";
			this.colPort.Width = 100;
			// 
			// colDescription
			// 
			this.colDescription.Text = "Description";
			this.colDescription.Width = 260;
			// 
			// SerialPorts
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(390, 275);
			this.Controls.Add(this.lstPorts);
			this.KeyPreview = true;
			this.Name = "SerialPorts";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Serial Ports Available";
			this.Load += new System.EventHandler(SerialPorts_Load);
			this.KeyUp += new KeyEventHandler(SerialPorts_KeyUp);
			this.ResumeLayout(false);

		}
	}
}
