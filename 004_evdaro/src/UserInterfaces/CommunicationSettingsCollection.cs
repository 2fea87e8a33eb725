using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace evdaro.UserInterfaces
{
	/// <summary>
	/// Edits a list of port settings: add, remove and change entries.
	/// </summary>
	public class CommunicationSettingsCollection : Form
	{
		private readonly List<evdaro.Communication.CommunicationSettings> settings;
		public ListBox SettingsList { get; } = new ListBox { Dock = DockStyle.Left, Width = 200 };
		public PropertyGrid PropertyGrid { get; } = new PropertyGrid { Dock = DockStyle.Fill };

		public CommunicationSettingsCollection(evdaro.Communication.CommunicationSettings[] communicationSettings)
		{
			settings = new List<evdaro.Communication.CommunicationSettings>(communicationSettings ?? new evdaro.Communication.CommunicationSettings[0]);
			Text = "Communication settings";
			ToolStrip tools = new ToolStrip { Dock = DockStyle.Top };
			tools.Items.Add("Add", null, (s, e) => { settings.Add(new evdaro.Communication.CommunicationSettings()); RefreshList(); });
			tools.Items.Add("Remove", null, (s, e) => { settings.Remove(SettingsList.SelectedItem as evdaro.Communication.CommunicationSettings); RefreshList(); });
			SettingsList.SelectedIndexChanged += (s, e) => PropertyGrid.SelectedObject = SettingsList.SelectedItem;
			PropertyGrid.PropertyValueChanged += (s, e) => RefreshList();
			Controls.Add(PropertyGrid);
			Controls.Add(SettingsList);
			Controls.Add(tools);
			RefreshList();
		}

		private void RefreshList()
		{
			object selected = SettingsList.SelectedItem;
			SettingsList.Items.Clear();
			foreach (evdaro.Communication.CommunicationSettings item in settings)
				SettingsList.Items.Add(item);
			SettingsList.SelectedItem = selected;
		}

		public evdaro.Communication.CommunicationSettings[] GetCommunicationSettings()
		{
			return settings.ToArray();
		}
	}
}
