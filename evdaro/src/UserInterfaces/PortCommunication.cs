/*
 * Shows a live log of one port's activity in four lists: raw bytes, lines, objects and debug
 * messages. The form subscribes to the port's four matching events on Load and removes them on
 * FormClosing, so entries are collected only while it is open. Each handler stamps its entry with
 * the local long-time string and inserts it at the top, so the newest entry appears first.
 */
using System;
using System.Windows.Forms;

namespace evdaro.UserInterfaces
{
	/// <summary>
	/// Displays the debug messages and the data received on a evdaro.Communication.Communication.
	/// </summary>
	public class PortCommunication : Form
	{

		private evdaro.Communication.Communication communication;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox grpDebug;
		private System.Windows.Forms.ListView lstDebug;
		private System.Windows.Forms.GroupBox grpBytesReceived;
		private System.Windows.Forms.ListView lstBytesReceived;
		private System.Windows.Forms.GroupBox grpLinesReceived;
		private System.Windows.Forms.ListView lstLinesReceived;
		private System.Windows.Forms.GroupBox grpObjectsReceived;
		private System.Windows.Forms.ListView lstObjectsReceived;
		private System.Windows.Forms.ColumnHeader colDebugTime;
		private System.Windows.Forms.ColumnHeader colDebugMessage;
		private System.Windows.Forms.ColumnHeader colBytesTime;
		private System.Windows.Forms.ColumnHeader colBytesMessage;
		private System.Windows.Forms.ColumnHeader colLinesTime;
		private System.Windows.Forms.ColumnHeader colLinesMessage;
		private System.Windows.Forms.ColumnHeader colObjectsTime;
		private System.Windows.Forms.ColumnHeader colObjectsMessage;
		/// <summary>
		/// Returns a new instance of this class.
		/// </summary>
		/// <param name="port">An instance of evdaro.Communication.Communication.</param>
		public PortCommunication(evdaro.Communication.Communication port)
		{
			InitializeComponent();
			communication = port;
			// The window title is the port's string form.
			Text = port.ToString();
		}

		private void PortCommunication_Load(object sender, System.EventArgs e)
		{
			// Subscribing here rather than in the constructor ties the subscriptions to the form
			// being shown; FormClosing undoes each of these four.
			communication.Debug += new EventHandler<evdaro.Communication.DebugOccuredEventArgs>(DebugOccurred);
			communication.BytesReceived += new EventHandler<evdaro.Communication.BytesReceivedEventArgs>(BytesRecevied);
			communication.LineReceived += new EventHandler<evdaro.Communication.LineReceivedEventArgs>(LineReceived);
			communication.ObjectReceived += new EventHandler<evdaro.Communication.ObjectReceivedEventArgs>(ObjectReceived);
		}

		private void PortCommunication_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Each removal must match a handler added in Load; if one is left out, the port keeps
			// calling into the closed form.
			communication.Debug -= new EventHandler<evdaro.Communication.DebugOccuredEventArgs>(DebugOccurred);
			communication.BytesReceived -= new EventHandler<evdaro.Communication.BytesReceivedEventArgs>(BytesRecevied);
			communication.LineReceived -= new EventHandler<evdaro.Communication.LineReceivedEventArgs>(LineReceived);
			communication.ObjectReceived -= new EventHandler<evdaro.Communication.ObjectReceivedEventArgs>(ObjectReceived);
		}

		private void ObjectReceived(object sender, evdaro.Communication.ObjectReceivedEventArgs e)
		{
			DateTime n = DateTime.Now;
			ListViewItem i = new ListViewItem(n.ToLongTimeString());
			i.SubItems.Add(e.Object.ToString());
			// Inserting at index 0 keeps the newest entry at the top.
			lstObjectsReceived.Items.Insert(0, i);
		}

		private void LineReceived(object sender, evdaro.Communication.LineReceivedEventArgs e)
		{
			DateTime n = DateTime.Now;
			ListViewItem i = new ListViewItem(n.ToLongTimeString());
			// The count shown is the string's Length, followed by the line text.
			i.SubItems.Add(e.Line.Length + " Bytes: " + e.Line);
			lstLinesReceived.Items.Insert(0, i);
		}

		private void BytesRecevied(object sender, evdaro.Communication.BytesReceivedEventArgs e)
		{
			DateTime n = DateTime.Now;
			ListViewItem i = new ListViewItem(n.ToLongTimeString());
			// Decodes the raw bytes with the port's own encoding for display, and the count is
			// e.Bytes.Length; for example, a 5-byte buffer shows "5 Bytes: " followed by the
			// decoded text.
			i.SubItems.Add(e.Bytes.Length + " Bytes: " + communication.Settings.encodingParsed.GetString(e.Bytes));
			lstBytesReceived.Items.Insert(0, i);
		}

		private void DebugOccurred(object sender, evdaro.Communication.DebugOccuredEventArgs e)
		{
			DateTime n = DateTime.Now;
			ListViewItem i = new ListViewItem(n.ToLongTimeString());
			i.SubItems.Add(e.Message);
			lstDebug.Items.Insert(0, i);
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

		/// <summary>
		/// Stacks four equal group boxes, each 88 high with 8 between them: Bytes at y 8, Lines at
		/// 104, Objects at 200 and Debug at 296; each list fills its box and hides its header.
		/// </summary>
		private void InitializeComponent()
		{
			this.grpDebug = new System.Windows.Forms.GroupBox();
			this.lstDebug = new System.Windows.Forms.ListView();
			this.colDebugTime = new System.Windows.Forms.ColumnHeader();
			this.colDebugMessage = new System.Windows.Forms.ColumnHeader();
			this.grpBytesReceived = new System.Windows.Forms.GroupBox();
			this.lstBytesReceived = new System.Windows.Forms.ListView();
			this.colBytesTime = new System.Windows.Forms.ColumnHeader();
			this.colBytesMessage = new System.Windows.Forms.ColumnHeader();
			this.grpLinesReceived = new System.Windows.Forms.GroupBox();
			this.lstLinesReceived = new System.Windows.Forms.ListView();
			this.colLinesTime = new System.Windows.Forms.ColumnHeader();
			this.colLinesMessage = new System.Windows.Forms.ColumnHeader();
			this.grpObjectsReceived = new System.Windows.Forms.GroupBox();
			this.lstObjectsReceived = new System.Windows.Forms.ListView();
			this.colObjectsTime = new System.Windows.Forms.ColumnHeader();
			this.colObjectsMessage = new System.Windows.Forms.ColumnHeader();
			this.grpDebug.SuspendLayout();
			this.grpBytesReceived.SuspendLayout();
			this.grpLinesReceived.SuspendLayout();
			this.grpObjectsReceived.SuspendLayout();
			this.SuspendLayout();
			// 
			// grpDebug
			// 
			this.grpDebug.Controls.Add(this.lstDebug);
			this.grpDebug.Location = new System.Drawing.Point(8, 296);
			this.grpDebug.Name = "grpDebug";
			this.grpDebug.Size = new System.Drawing.Size(696, 88);
			this.grpDebug.TabIndex = 0;
			this.grpDebug.TabStop = false;
			this.grpDebug.Text = "Debug";
			// 
			// lstDebug
			// 
			this.lstDebug.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.colDebugTime,
			this.colDebugMessage});
			this.lstDebug.Dock = DockStyle.Fill;
			this.lstDebug.FullRowSelect = true;
			this.lstDebug.GridLines = true;
			this.lstDebug.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.lstDebug.Location = new System.Drawing.Point(3, 16);
			this.lstDebug.Name = "lstDebug";
			this.lstDebug.Size = new System.Drawing.Size(690, 69);
			this.lstDebug.TabIndex = 0;
			this.lstDebug.UseCompatibleStateImageBehavior = false;
			this.lstDebug.View = System.Windows.Forms.View.Details;
			// 
			// colDebugTime
			// 
			this.colDebugTime.Text = "Time";
			this.colDebugTime.Width = 100;
			// 
			// colDebugMessage
			// 
			this.colDebugMessage.Text = "Message";
			this.colDebugMessage.Width = 550;
			// 
			// grpBytesReceived
			// 
			this.grpBytesReceived.Controls.Add(this.lstBytesReceived);
			this.grpBytesReceived.Location = new System.Drawing.Point(8, 8);
			this.grpBytesReceived.Name = "grpBytesReceived";
			this.grpBytesReceived.Size = new System.Drawing.Size(696, 88);
			this.grpBytesReceived.TabIndex = 1;
			this.grpBytesReceived.TabStop = false;
			this.grpBytesReceived.Text = "Bytes Received";
			// 
			// lstBytesReceived
			// 
			this.lstBytesReceived.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.colBytesTime,
			this.colBytesMessage});
			this.lstBytesReceived.Dock = DockStyle.Fill;
			this.lstBytesReceived.FullRowSelect = true;
			this.lstBytesReceived.GridLines = true;
			this.lstBytesReceived.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.lstBytesReceived.Location = new System.Drawing.Point(3, 16);
			this.lstBytesReceived.Name = "lstBytesReceived";
			this.lstBytesReceived.Size = new System.Drawing.Size(690, 69);
			this.lstBytesReceived.TabIndex = 0;
			this.lstBytesReceived.UseCompatibleStateImageBehavior = false;
			this.lstBytesReceived.View = System.Windows.Forms.View.Details;
			// 
			// colBytesTime
			// 
			this.colBytesTime.Text = "Time";
			this.colBytesTime.Width = 100;
			// 
			// colBytesMessage
			// 
			this.colBytesMessage.Text = "Message";
			this.colBytesMessage.Width = 550;
			// 
			// grpLinesReceived
			// 
			this.grpLinesReceived.Controls.Add(this.lstLinesReceived);
			this.grpLinesReceived.Location = new System.Drawing.Point(8, 104);
			this.grpLinesReceived.Name = "grpLinesReceived";
			this.grpLinesReceived.Size = new System.Drawing.Size(696, 88);
			this.grpLinesReceived.TabIndex = 2;
			this.grpLinesReceived.TabStop = false;
			this.grpLinesReceived.Text = "Lines Received";
			// 
			// lstLinesReceived
			// 
			this.lstLinesReceived.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.colLinesTime,
			this.colLinesMessage});
			this.lstLinesReceived.Dock = DockStyle.Fill;
			this.lstLinesReceived.FullRowSelect = true;
			this.lstLinesReceived.GridLines = true;
			this.lstLinesReceived.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.lstLinesReceived.Location = new System.Drawing.Point(3, 16);
			this.lstLinesReceived.Name = "lstLinesReceived";
			this.lstLinesReceived.Size = new System.Drawing.Size(690, 69);
			this.lstLinesReceived.TabIndex = 0;
			this.lstLinesReceived.UseCompatibleStateImageBehavior = false;
			this.lstLinesReceived.View = System.Windows.Forms.View.Details;
			// 
			// colLinesTime
			// 
			this.colLinesTime.Text = "Time";
			this.colLinesTime.Width = 100;
			// 
			// colLinesMessage
			// 
			this.colLinesMessage.Text = "Message";
			this.colLinesMessage.Width = 550;
			// 
			// grpObjectsReceived
			// 
			this.grpObjectsReceived.Controls.Add(this.lstObjectsReceived);
			this.grpObjectsReceived.Location = new System.Drawing.Point(8, 200);
			this.grpObjectsReceived.Name = "grpObjectsReceived";
			this.grpObjectsReceived.Size = new System.Drawing.Size(696, 88);
			this.grpObjectsReceived.TabIndex = 3;
			this.grpObjectsReceived.TabStop = false;
			this.grpObjectsReceived.Text = "Objects Received";
			// 
			// lstObjectsReceived
			// 
			this.lstObjectsReceived.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.colObjectsTime,
			this.colObjectsMessage});
			this.lstObjectsReceived.Dock = DockStyle.Fill;
			this.lstObjectsReceived.FullRowSelect = true;
			this.lstObjectsReceived.GridLines = true;
			this.lstObjectsReceived.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.lstObjectsReceived.Location = new System.Drawing.Point(3, 16);
			this.lstObjectsReceived.Name = "lstObjectsReceived";
			this.lstObjectsReceived.Size = new System.Drawing.Size(690, 69);
			this.lstObjectsReceived.TabIndex = 0;
			this.lstObjectsReceived.UseCompatibleStateImageBehavior = false;
			this.lstObjectsReceived.View = System.Windows.Forms.View.Details;
			// 
			// colObjectsTime
			// 
			this.colObjectsTime.Text = "Time";
			this.colObjectsTime.Width = 100;
			// 
			// colObjectsMessage
			// 
			this.colObjectsMessage.Text = "Message";
			this.colObjectsMessage.Width = 550;
			// 
			// PortCommunication
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(710, 390);
			this.Controls.Add(this.grpObjectsReceived);
			this.Controls.Add(this.grpLinesReceived);
			this.Controls.Add(this.grpBytesReceived);
			this.Controls.Add(this.grpDebug);
			this.Name = "PortCommunication";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "PortCommunication";
			this.Load += new System.EventHandler(PortCommunication_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(PortCommunication_FormClosing);
			this.grpDebug.ResumeLayout(false);
			this.grpBytesReceived.ResumeLayout(false);
			this.grpLinesReceived.ResumeLayout(false);
			this.grpObjectsReceived.ResumeLayout(false);
			this.ResumeLayout(false);

		}
	}
}
