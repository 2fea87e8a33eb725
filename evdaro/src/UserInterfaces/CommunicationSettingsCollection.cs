/*
 * A Windows Forms dialog that edits its own list of port settings: a list on the left, a property
 * grid for the selected entry, and Add and Remove in a toolbar. Every change rebuilds the list
 * through RefreshList, and the caller reads the result back with GetCommunicationSettings.
 */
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
		private readonly ListBox settingsList = new ListBox { Dock = DockStyle.Left, Width = 200 };
		private readonly PropertyGrid propertyGrid = new PropertyGrid { Dock = DockStyle.Fill };

		public CommunicationSettingsCollection(evdaro.Communication.CommunicationSettings[] communicationSettings)
		{
			// A null array gives an empty list; adding and removing change only this list, not the
			// passed array.
			settings = new List<evdaro.Communication.CommunicationSettings>(communicationSettings ?? new evdaro.Communication.CommunicationSettings[0]);
			Text = "Communication settings";
			ToolStrip tools = new ToolStrip { Dock = DockStyle.Top };
			tools.Items.Add("Add", null, (s, e) => { settings.Add(new evdaro.Communication.CommunicationSettings()); RefreshList(); });
			tools.Items.Add("Remove", null, (s, e) => { settings.Remove(settingsList.SelectedItem as evdaro.Communication.CommunicationSettings); RefreshList(); });
			settingsList.SelectedIndexChanged += (s, e) => propertyGrid.SelectedObject = settingsList.SelectedItem;
			// Rebuilds after a property edit so each entry's list text shows its new values.
			propertyGrid.PropertyValueChanged += (s, e) => RefreshList();
			// The fill control goes in first and the toolbar last, so docking places the toolbar
			// and list before the grid takes the rest.
			Controls.Add(propertyGrid);
			Controls.Add(settingsList);
			Controls.Add(tools);
			RefreshList();
		}

		private void RefreshList()
		{
			object selected = settingsList.SelectedItem;
			settingsList.Items.Clear();
			foreach (evdaro.Communication.CommunicationSettings item in settings)
				settingsList.Items.Add(item);
			// Restores the selection after clearing; a removed item is no longer listed and stays
			// unselected.
			settingsList.SelectedItem = selected;
		}

		public evdaro.Communication.CommunicationSettings[] GetCommunicationSettings()
		{
			return settings.ToArray();
		}
	}
}
