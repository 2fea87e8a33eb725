/*
 * Builds in code a WPF panel that edits the TimingDevices list of its data context. A list box
 * shows the devices, Add and Remove buttons change the list, and a combo box and a port settings
 * control edit the selected device. Selection changes go through ShowSelected, which hides both
 * editors when nothing is selected and points the port control's data context at the selected
 * device. List edits go through Change, which acts only when the bound source is an IList of
 * TimingSettings and then refreshes the list box so it shows the edit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using evdaro.Communication.Wpf;

namespace evdaro.Communication.Timing
{
    /// <summary>
    /// Edits the list of timing devices bound as TimingDevices: add, remove, and for the selected
    /// one its device type and port settings.
    /// </summary>
    public class MultipleTimingSettingsControl : UserControl
    {
        private readonly ListBox devices = new ListBox { MinHeight = 60 };
        private readonly ComboBox device = new ComboBox();
        private readonly CommunicationSettingsControl port = new CommunicationSettingsControl();

        public MultipleTimingSettingsControl()
        {
            devices.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("TimingDevices"));
            devices.SelectionChanged += (s, e) => ShowSelected();
            device.ItemsSource = OfferedDevices;
            device.SelectionChanged += (s, e) =>
            {
                // The pattern checks skip the case where no device is selected or no type is
                // chosen.
                if (devices.SelectedItem is TimingSettings selected && device.SelectedItem is Devices chosen)
                    selected.Device = chosen;
            };
            var add = new Button { Content = "Add" };
            // A new device starts as the first offered device type.
            add.Click += (s, e) => Change(list => list.Add(new TimingSettings { Device = OfferedDevices.First() }));
            var remove = new Button { Content = "Remove" };
            // With no selection the cast gives null, and nothing is removed.
            remove.Click += (s, e) => Change(list => list.Remove(devices.SelectedItem as TimingSettings));
            var buttons = new StackPanel { Orientation = Orientation.Horizontal };
            buttons.Children.Add(add);
            buttons.Children.Add(remove);
            var panel = new StackPanel();
            foreach (UIElement element in new UIElement[] { devices, buttons, device, port })
                panel.Children.Add(element);
            Content = panel;
            // Runs once at build time, so both editors start hidden until a device is selected.
            ShowSelected();
        }

        /// <summary>The device types offered.</summary>
        protected virtual IList<Devices> OfferedDevices
        {
            get { return Enum.GetValues(typeof(Devices)).Cast<Devices>().ToList(); }
        }

        private void Change(Action<IList<TimingSettings>> change)
        {
            if (devices.ItemsSource is IList<TimingSettings> list)
            {
                change(list);
                devices.Items.Refresh();
            }
        }

        private void ShowSelected()
        {
            var selected = devices.SelectedItem as TimingSettings;
            device.Visibility = port.Visibility = selected == null ? Visibility.Collapsed : Visibility.Visible;
            // Setting null clears the combo box when nothing is selected.
            device.SelectedItem = selected?.Device;
            port.DataContext = selected;
        }
    }

    /// <summary>
    /// The timing device list offering only the supported devices.
    /// </summary>
    public class MultipleSimpleTimingSettingsControl : MultipleTimingSettingsControl
    {
        protected override IList<Devices> OfferedDevices
        {
            // This subclass offers only the types in the shared list, in that list's order.
            get { return SupportedTimingDeviceFacade.GlobalSupportedDevices; }
        }
    }
}
