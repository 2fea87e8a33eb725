/*
 * Shows a window that lists communication ports with their connection state, and lets the user act
 * on one selected port through a context menu. Each constructor copies the given ports into a
 * private list. On Load, each BroadcastServer port also gets its broadcast UDP port added, the
 * list is drawn, and the form subscribes to each port's received-object and state-change events.
 * FormClosing removes those subscriptions again. Every row's Tag holds its Communication object,
 * which the menu handlers read back from the first selected row before calling Reconnect, Connect,
 * Disconnect or Send, or before opening a settings, connections or debug window.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace evdaro.UserInterfaces
{
	/// <summary>
	/// Represents a form that allows the user to check the status of communications ports.
	/// </summary>
	public class PortCheck : Form
	{
		/// <summary>
		/// The ports shown: a copy of the caller's, to which Load adds the broadcast ports.
		/// </summary>
		private List<evdaro.Communication.Communication> communications;
		/// <summary>
		/// Owns the context menu, which is created with this container, so Dispose releases it
		/// along with the form.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ListView lstPorts;
		private System.Windows.Forms.ColumnHeader colPort;
		private System.Windows.Forms.ColumnHeader colConnectionState;
		private System.Windows.Forms.ToolStrip tsClients;
		private System.Windows.Forms.ToolStripButton tsbRefresh;
		private System.Windows.Forms.ContextMenuStrip cmsClient;
		private System.Windows.Forms.ToolStripMenuItem tsmiEdit;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem tsmiEditCommunication;
		private System.Windows.Forms.ToolStripMenuItem tsmiEditConnections;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripButton tsbConnectionsActive;
		private System.Windows.Forms.ToolStripMenuItem tsmiRequestSystemInformation;
		private System.Windows.Forms.ToolStripMenuItem tsmiDebug;
		private System.Windows.Forms.ToolStripMenuItem tsmiReconnectClient;
		private System.Windows.Forms.ToolStripMenuItem tsmiDisconnect;

		/// <summary>
		/// Creates an instance of PortCheck.
		/// </summary>
		/// <param name="ports">An instance of evdaro.Communication.MultipleCommunication.</param>
		public PortCheck(evdaro.Communication.MultipleCommunication ports)
		{
			InitializeComponent();
			// Copies the list, so additions in Load do not touch the caller's list.
			communications = new List<evdaro.Communication.Communication>(ports.Ports);
		}
		/// <summary>
		/// Creates an instance of PortCheck.
		/// </summary>
		/// <param name="ports">An array of evdaro.Communication.Communication classes.</param>
		public PortCheck(evdaro.Communication.Communication[] ports)
		{
			InitializeComponent();
			communications = new List<evdaro.Communication.Communication>(ports);
		}
		/// <summary>
		/// Creates an instance of PortCheck.
		/// </summary>
		/// <param name="port">An instance of evdaro.Communication.Communication.</param>
		public PortCheck(evdaro.Communication.Communication port)
		{
			InitializeComponent();
			// Wraps the single port in a one-item list, so the rest of the form treats it like the
			// multi-port case.
			communications = new List<evdaro.Communication.Communication>() { port };
		}
		/// <summary>
		/// Creates an instance of PortCheck.
		/// </summary>
		/// <param name="ports">A list of evdaro.Communication.Communication classes.</param>
		public PortCheck(List<evdaro.Communication.Communication> ports)
		{
			InitializeComponent();
			communications = new List<evdaro.Communication.Communication>(ports);
		}

		/// <summary>
		/// Runs from the Load event, after a constructor has filled communications and before the
		/// form first appears.
		/// </summary>
		private void LoadPortChecker(object sender, EventArgs e)
		{
			// Loops over a snapshot because adding to a List<T> while enumerating it throws
			// InvalidOperationException, and the added broadcast ports are not revisited; for
			// example, two ports of which one is a BroadcastServer leave three entries.
			foreach (evdaro.Communication.Communication p in new List<evdaro.Communication.Communication>(communications))
			{
				if (p.Settings.Layer == evdaro.Communication.CommunicationSettings.enumLayer.BroadcastServer)
					communications.Add(p.GetBroadcastUdpPort());
			}
			// Draws the list once here; later redraws come from state-change events, the Refresh
			// button and the menu actions.
			RefreshList();
			// Subscribes only after the broadcast ports have been added, so they also trigger
			// redraws and system-information dialogs.
			foreach (evdaro.Communication.Communication p in communications)
			{
				p.ObjectReceived += new EventHandler<evdaro.Communication.ObjectReceivedEventArgs>(p_ObjectReceived);
				p.PortConnectionStateChanged += new EventHandler<evdaro.Communication.PortConnectionStateChangedEventArgs>(p_PortConnectionStateChanged);
			}
		}

		private void p_PortConnectionStateChanged(object sender, evdaro.Communication.PortConnectionStateChangedEventArgs e)
		{
			RefreshList();
		}

		private void PortChecker_FormClosing(object sender, FormClosingEventArgs e)
		{
			foreach (evdaro.Communication.Communication p in communications)
			{
				// Removing a new delegate instance works because delegates with the same target
				// and method compare equal; without this the ports would keep a reference to the
				// closed form and keep calling into it.
				p.ObjectReceived -= new EventHandler<evdaro.Communication.ObjectReceivedEventArgs>(p_ObjectReceived);
				p.PortConnectionStateChanged -= new EventHandler<evdaro.Communication.PortConnectionStateChangedEventArgs>(p_PortConnectionStateChanged);
			}
		}

		/// <summary>
		/// Acts only on SystemInformation packets, and each one opens its own modal dialog; any
		/// other received object is ignored.
		/// </summary>
		private void p_ObjectReceived(object sender, evdaro.Communication.ObjectReceivedEventArgs e)
		{
			if (e.Object is evdaro.Communication.Packets.SystemInformation)
			{
				SystemInformation si = new SystemInformation(e.Object as evdaro.Communication.Packets.SystemInformation);
				si.ShowDialog();
			}
		}

		private void RefreshList()
		{
			// When called from a thread other than the one that owns the form's handle, Invoke
			// runs UpdateList on the UI thread, which calls back into this method there, and waits
			// for it to finish.
			if (InvokeRequired)
			{
				Invoke(new Action(UpdateList));
				return;
			}
			// Clears and rebuilds every row, so any selection is lost on each refresh.
			lstPorts.Items.Clear();
			for (int i = 0; i < communications.Count; i++)
			{
				ListViewItem li = new ListViewItem(communications[i].Settings.ToShortString());
				li.SubItems.Add(communications[i].ConnectionState.ToString());
				// Connecting rows turn orange and Disconnected rows turn red; any other state
				// keeps the default background.
				switch (communications[i].ConnectionState)
				{
					case evdaro.Communication.enumConnectionState.Connecting: li.BackColor = System.Drawing.Color.Orange; break;
					case evdaro.Communication.enumConnectionState.Disconnected: li.BackColor = System.Drawing.Color.Red; break;
				}
				// The Tag is how every menu handler finds the port behind a row.
				li.Tag = communications[i];
				lstPorts.Items.Add(li);
			}
		}

		private void PortChecker_KeyUp(object sender, KeyEventArgs e)
		{
			// KeyPreview is set, so Escape closes the form even while the list has focus.
			if (e.KeyCode == Keys.Escape)
				Close();
		}

		private void lstPorts_DoubleClick(object sender, EventArgs e)
		{
			ReconnectSelected();
		}

		/// <summary>
		/// Acts only on the first selected row and does nothing when no row is selected; it redraws
		/// afterwards so the new state shows without waiting for an event.
		/// </summary>
		private void ReconnectSelected()
		{
			if (lstPorts.SelectedIndices.Count == 0)
				return;
			((evdaro.Communication.Communication)lstPorts.SelectedItems[0].Tag).Reconnect();
			RefreshList();
		}

		private void Refresh_Click(object sender, EventArgs e)
		{
			RefreshList();
		}

		/// <summary>
		/// The Edit menu item shares the double-click action.
		/// </summary>
		private void tsmiEdit_Click(object sender, EventArgs e)
		{
			ReconnectSelected();
		}

		private void tsmiEditCommunication_Click(object sender, EventArgs e)
		{
			if (lstPorts.SelectedIndices.Count == 0)
				return;
			// Edits the selected port's Settings object in a modal dialog; the list is not redrawn
			// afterwards.
			evdaro.UserInterface.EditSettings es = new evdaro.UserInterface.EditSettings(((evdaro.Communication.Communication)lstPorts.SelectedItems[0].Tag).Settings);
			es.ShowDialog();
		}

		private void tsmiEditConnections_Click(object sender, EventArgs e)
		{
			if (lstPorts.SelectedIndices.Count == 0)
				return;
			ConnectedClients cc = new ConnectedClients((((evdaro.Communication.Communication)lstPorts.SelectedItems[0].Tag)));
			cc.Show();
		}

		private void tsbConnectionsActive_Click(object sender, EventArgs e)
		{
			// Passes the whole list, including the broadcast ports added in Load.
			ConnectedClients cc = new ConnectedClients(communications);
			cc.Show();
		}

		/// <summary>
		/// Sends a RequestSystemInformation packet to the selected port; any SystemInformation
		/// object received later is shown by p_ObjectReceived.
		/// </summary>
		private void tsmiRequestSystemInformation_Click(object sender, EventArgs e)
		{
			if (lstPorts.SelectedIndices.Count == 0)
				return;
			((evdaro.Communication.Communication)lstPorts.SelectedItems[0].Tag).Send(new evdaro.Communication.Packets.RequestSystemInformation());
		}

		private void tsmiDebug_Click(object sender, EventArgs e)
		{
			if (lstPorts.SelectedIndices.Count == 0)
				return;
			// Opens a non-modal debug window, which watches the port's events only while it is
			// open.
			PortCommunication dc = new PortCommunication(((evdaro.Communication.Communication)lstPorts.SelectedItems[0].Tag));
			dc.Show();
		}

		private void tsmiReconnectClient_Click(object sender, EventArgs e)
		{
			if (lstPorts.SelectedIndices.Count == 0)
				return;
			((evdaro.Communication.Communication)lstPorts.SelectedItems[0].Tag).Connect();
			RefreshList();
		}

		private void tsmiDisconnect_Click(object sender, EventArgs e)
		{
			if (lstPorts.SelectedIndices.Count == 0)
				return;
			((evdaro.Communication.Communication)lstPorts.SelectedItems[0].Tag).Disconnect();
			RefreshList();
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
		/// Builds the layout and wires the handlers: DoubleClick on the list, Click on each menu
		/// item and toolbar button, and the form's Load, FormClosing and KeyUp.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PortCheck));
			this.lstPorts = new System.Windows.Forms.ListView();
			this.colPort = new System.Windows.Forms.ColumnHeader();
			this.colConnectionState = new System.Windows.Forms.ColumnHeader();
			this.cmsClient = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.tsmiEdit = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmiReconnectClient = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmiDisconnect = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.tsmiEditCommunication = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmiEditConnections = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmiRequestSystemInformation = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmiDebug = new System.Windows.Forms.ToolStripMenuItem();
			this.tsClients = new System.Windows.Forms.ToolStrip();
			this.tsbRefresh = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.tsbConnectionsActive = new System.Windows.Forms.ToolStripButton();
			this.cmsClient.SuspendLayout();
			this.tsClients.SuspendLayout();
			this.SuspendLayout();
			// 
			// lstPorts
			// 
			this.lstPorts.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.lstPorts.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.colPort,
			this.colConnectionState});
			this.lstPorts.ContextMenuStrip = this.cmsClient;
			this.lstPorts.FullRowSelect = true;
			this.lstPorts.GridLines = true;
			this.lstPorts.Location = new System.Drawing.Point(12, 49);
			this.lstPorts.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.lstPorts.Name = "lstPorts";
			this.lstPorts.Size = new System.Drawing.Size(716, 168);
			this.lstPorts.TabIndex = 0;
			this.lstPorts.UseCompatibleStateImageBehavior = false;
			this.lstPorts.View = System.Windows.Forms.View.Details;
			this.lstPorts.DoubleClick += new System.EventHandler(this.lstPorts_DoubleClick);
			// 
			// colPort
			// 
			this.colPort.Text = "Port";
			this.colPort.Width = 348;
			// 
			// colConnectionState
			// 
			this.colConnectionState.Text = "Connection State";
			this.colConnectionState.Width = 300;
			// 
			// cmsClient
			// 
			this.cmsClient.ImageScalingSize = new System.Drawing.Size(24, 24);
			this.cmsClient.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.tsmiEdit,
			this.tsmiReconnectClient,
			this.tsmiDisconnect,
			this.toolStripSeparator1,
			this.tsmiEditCommunication,
			this.tsmiEditConnections,
			this.tsmiRequestSystemInformation,
			this.tsmiDebug});
			this.cmsClient.Name = "cmsClient";
			this.cmsClient.Size = new System.Drawing.Size(246, 220);
			// 
			// tsmiEdit
			// 
			this.tsmiEdit.Name = "tsmiEdit";
			this.tsmiEdit.Size = new System.Drawing.Size(245, 30);
			this.tsmiEdit.Text = "Edit";
			this.tsmiEdit.Click += new System.EventHandler(this.tsmiEdit_Click);
			// 
			// tsmiReconnectClient
			// 
			this.tsmiReconnectClient.Name = "tsmiReconnectClient";
			this.tsmiReconnectClient.Size = new System.Drawing.Size(245, 30);
			this.tsmiReconnectClient.Text = "Connect";
			this.tsmiReconnectClient.Click += new System.EventHandler(this.tsmiReconnectClient_Click);
			// 
			// tsmiDisconnect
			// 
			this.tsmiDisconnect.Name = "tsmiDisconnect";
			this.tsmiDisconnect.Size = new System.Drawing.Size(245, 30);
			this.tsmiDisconnect.Text = "Disconnect";
			this.tsmiDisconnect.Click += new System.EventHandler(this.tsmiDisconnect_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(242, 6);
			// 
			// tsmiEditCommunication
			// 
			this.tsmiEditCommunication.Name = "tsmiEditCommunication";
			this.tsmiEditCommunication.Size = new System.Drawing.Size(245, 30);
			this.tsmiEditCommunication.Text = "Edit Settings";
			this.tsmiEditCommunication.Click += new System.EventHandler(this.tsmiEditCommunication_Click);
			// 
			// tsmiEditConnections
			// 
			this.tsmiEditConnections.Name = "tsmiEditConnections";
			this.tsmiEditConnections.Size = new System.Drawing.Size(245, 30);
			this.tsmiEditConnections.Text = "Active Connections";
			this.tsmiEditConnections.Click += new System.EventHandler(this.tsmiEditConnections_Click);
			// 
			// tsmiRequestSystemInformation
			// 
			this.tsmiRequestSystemInformation.Name = "tsmiRequestSystemInformation";
			this.tsmiRequestSystemInformation.Size = new System.Drawing.Size(245, 30);
			this.tsmiRequestSystemInformation.Text = "Request System Info";
			this.tsmiRequestSystemInformation.Click += new System.EventHandler(this.tsmiRequestSystemInformation_Click);
			// 
			// tsmiDebug
			// 
			this.tsmiDebug.Name = "tsmiDebug";
			this.tsmiDebug.Size = new System.Drawing.Size(245, 30);
			this.tsmiDebug.Text = "Debug";
			this.tsmiDebug.Click += new System.EventHandler(this.tsmiDebug_Click);
			// 
			// tsClients
			// 
			this.tsClients.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.tsClients.ImageScalingSize = new System.Drawing.Size(24, 24);
			this.tsClients.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.tsbRefresh,
			this.toolStripSeparator2,
			this.tsbConnectionsActive});
			this.tsClients.Location = new System.Drawing.Point(0, 0);
			this.tsClients.Name = "tsClients";
			this.tsClients.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
			this.tsClients.Size = new System.Drawing.Size(745, 32);
			this.tsClients.TabIndex = 1;
			this.tsClients.Text = "tsClients";
			// 
			// tsbRefresh
			// 
			this.tsbRefresh.Image = ((System.Drawing.Image)(resources.GetObject("tsbRefresh.Image")));
			this.tsbRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbRefresh.Name = "tsbRefresh";
			this.tsbRefresh.Size = new System.Drawing.Size(98, 29);
			this.tsbRefresh.Text = "Refresh";
			this.tsbRefresh.Click += new System.EventHandler(this.Refresh_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(6, 32);
			// 
			// tsbConnectionsActive
			// 
			this.tsbConnectionsActive.Image = ((System.Drawing.Image)(resources.GetObject("tsbConnectionsActive.Image")));
			this.tsbConnectionsActive.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbConnectionsActive.Name = "tsbConnectionsActive";
			this.tsbConnectionsActive.Size = new System.Drawing.Size(92, 29);
			this.tsbConnectionsActive.Text = "Active Connections";
			this.tsbConnectionsActive.Click += new System.EventHandler(this.tsbConnectionsActive_Click);
			// 
			// PortChecker
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(745, 231);
			this.Controls.Add(this.tsClients);
			this.Controls.Add(this.lstPorts);
			this.KeyPreview = true;
			this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PortChecker";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "PortChecker";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PortChecker_FormClosing);
			this.Load += new System.EventHandler(this.LoadPortChecker);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.PortChecker_KeyUp);
			this.cmsClient.ResumeLayout(false);
			this.tsClients.ResumeLayout(false);
			this.tsClients.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		/// <summary>
		/// Parameterless target that RefreshList passes to Invoke.
		/// </summary>
		private void UpdateList() { RefreshList(); }
	}
}
