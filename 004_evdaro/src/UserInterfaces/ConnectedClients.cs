using System.Collections.Generic;
using System.Windows.Forms;

namespace evdaro.UserInterfaces
{
	/// <summary>
	/// Lists the clients connected to each of the given ports.
	/// </summary>
	public class ConnectedClients : Form
	{
		public ListBox ClientsList { get; } = new ListBox { Dock = DockStyle.Fill };

		public ConnectedClients(evdaro.Communication.Communication communication)
			: this(new List<evdaro.Communication.Communication> { communication })
		{
		}

		public ConnectedClients(List<evdaro.Communication.Communication> communications)
		{
			Text = "Connected clients";
			Controls.Add(ClientsList);
			foreach (evdaro.Communication.Communication communication in communications)
				foreach (evdaro.Communication.Tcp.TcpServerClient client in communication.ConnectedClients)
					ClientsList.Items.Add(client.Name);
		}
	}
}
