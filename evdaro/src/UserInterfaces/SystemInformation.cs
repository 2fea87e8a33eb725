using System.Windows.Forms;

namespace evdaro.UserInterfaces
{
	/// <summary>
	/// Shows the system information a peer sent, read-only.
	/// </summary>
	public class SystemInformation : Form
	{
		public SystemInformation(evdaro.Communication.Packets.SystemInformation systemInformation)
		{
			Text = "System information";
			Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = systemInformation, Enabled = false });
		}
	}
}
