/*
 * Lists the name of every client connected to the given ports, read once when the form is built.
 * The single-port constructor wraps its port in a list.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace evdaro.UserInterfaces
{
	/// <summary>
	/// Lists the clients connected to each of the given ports.
	/// </summary>
	public class ConnectedClients : Form
	{
		private readonly ListBox clientsList = new ListBox { Dock = DockStyle.Fill };

		public ConnectedClients(evdaro.Communication.Communication communication)
			: this(new List<evdaro.Communication.Communication> { communication })
		{
		}

		public ConnectedClients(List<evdaro.Communication.Communication> communications)
		{
			Text = "Connected clients";
			Controls.Add(clientsList);
			foreach (evdaro.Communication.Communication communication in communications)
				foreach (evdaro.Communication.Tcp.TcpServerClient client in communication.ConnectedClients)
					clientsList.Items.Add(client.Name);
		}
	}
}
