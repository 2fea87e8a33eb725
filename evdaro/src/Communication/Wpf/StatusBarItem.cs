/*
 * Keeps a WPF status bar element in step with the connection state of one Communication port, a
 * MultipleCommunication group or a plain list of ports. Each typed constructor first chains to the
 * element constructor, which saves the element's label and hooks the mouse handler. It then stores
 * its target in one of three fields, subscribes to the port and client state events, and paints
 * once. Both events lead to update, which moves to the element's dispatcher and recolours the
 * element through helpers that branch on the element type. A right click opens a context menu,
 * built once, whose items connect, disconnect or open settings and communication windows for
 * whichever target field is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using evdaro.Communication;
using evdaro.UserInterface;
using evdaro.Communication.Wpf;

namespace evdaro.Communication.Wpf
{
    /// <summary>
    /// Status bar indicator for one port, a MultipleCommunication or a list of ports; it colours
    /// the element by connection state and offers a context menu.
    /// </summary>
    public class StatusBarItem
    {
        /// <summary>
        /// Base label read from the element once at construction; it is also the title passed to
        /// the EditSettings and CommunicationWindow windows.
        /// </summary>
        string _port_text;
        /// <summary>
        /// Single-port target. Each constructor sets at most one of the three target fields, and
        /// every handler tests them in the order _port, _miltiPort, _multiPorts.
        /// </summary>
        Communication _port;

        /// <summary>
        /// Group target; its own ConnectionState, not its members' states, decides the colour.
        /// </summary>
        MultipleCommunication _miltiPort;
        /// <summary>
        /// List target; the colour is derived from the states of all members.
        /// </summary>
        List<Communication> _multiPorts;

        /// <summary>
        /// The element being painted; its type decides which helpers have an effect and which
        /// throw.
        /// </summary>
        FrameworkElement _element;

        /// <summary>
        /// Visibility is decided only here and in the list constructor; update never changes it, so
        /// a later change to Enabled does not show or hide the element.
        /// </summary>
        public StatusBarItem(MultipleCommunication port, FrameworkElement element)
            : this(element)
        {
            _miltiPort = port;
            // The element is hidden when no port in the group is enabled.
            element.Visibility = (_miltiPort.Ports.Count((p) => p.Settings.Enabled) > 0) ? Visibility.Visible : Visibility.Collapsed;
            // Subscribes to the group's own events, not to each member's.
            port.PortConnectionStateChanged += new EventHandler<PortConnectionStateChangedEventArgs>(port_PortConnectionStateChanged);
            port.ClientConnectionStateChanged += new EventHandler<ClientConnectionStateChangedEventArgs>(port_ClientConnectionStateChanged);
            // Paints the current state at once rather than waiting for the first state change.
            update();
        }
        /// <summary>
        /// The single-port form leaves Visibility alone; a disabled port stays visible and update
        /// draws it silver instead.
        /// </summary>
        public StatusBarItem(Communication port, FrameworkElement element)
            : this(element)
        {
            _port = port;
            port.PortConnectionStateChanged += new EventHandler<PortConnectionStateChangedEventArgs>(port_PortConnectionStateChanged);
            port.ClientConnectionStateChanged += new EventHandler<ClientConnectionStateChangedEventArgs>(port_ClientConnectionStateChanged);
            update();
        }

        /// <summary>
        /// Every member is subscribed, so a change in any one port repaints the whole indicator.
        /// </summary>
        public StatusBarItem(List<Communication> ports, FrameworkElement element)
            : this(element)
        {
            _multiPorts = ports;
            element.Visibility = (_multiPorts.Count((p) => p.Settings.Enabled) > 0) ? Visibility.Visible : Visibility.Collapsed;
            foreach (Communication po in ports)
            {
                po.PortConnectionStateChanged += new EventHandler<PortConnectionStateChangedEventArgs>(port_PortConnectionStateChanged);
                po.ClientConnectionStateChanged += new EventHandler<ClientConnectionStateChangedEventArgs>(port_ClientConnectionStateChanged);
            }
            update();
        }

        /// <summary>
        /// Runs first for every typed constructor, so _element and _port_text exist before update
        /// is called. Used on its own, all three targets stay null: update paints nothing and every
        /// menu command does nothing.
        /// </summary>
        public StatusBarItem(FrameworkElement element)
        {
            _element = element;
            // Kept as the base label; the TcpServer case rebuilds the text from it plus the client
            // count, so the count never accumulates.
            _port_text = getPortText();
            // MouseDown fires for every button; the handler filters for the right one.
            element.MouseDown += new MouseButtonEventHandler(element_MouseDown);
        }

        /// <summary>
        /// For StatusBarItem and Label the label is Content.ToString(), so a null Content throws
        /// NullReferenceException during construction.
        /// </summary>
        private string getPortText()
        {
            if (_element as TextBlock != null)
                return (_element as TextBlock).Text;
            else if (_element is System.Windows.Controls.Primitives.StatusBarItem)
                return (_element as System.Windows.Controls.Primitives.StatusBarItem).Content.ToString();
            else if (_element is System.Windows.Controls.Label)
                return (_element as Label).Content.ToString();
            // Only TextBlock, StatusBarItem and Label are supported; any other element type fails
            // in the constructor.
            throw new NotSupportedException();
        }

        void element_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Tests the state of RightButton rather than which button changed, so any mouse-down
            // while the right button is held opens the menu.
            switch (e.RightButton)
            {
                case MouseButtonState.Pressed:
                    // The menu is built on the first right click and reused afterwards.
                    ContextMenu contextMenu = createContentMenu();
                    // After the first right click, _element.ContextMenu is _cm itself. The
                    // item-moving step in createContentMenu does not run again because _cm is no
                    // longer null.
                    _element.ContextMenu = contextMenu;
                    contextMenu.IsOpen = true;
                    break;
            }
        }
        /// <summary>
        /// Lazily builds the menu and caches it in _cm, so the items and their click handlers are
        /// created and wired only once.
        /// </summary>
        private ContextMenu createContentMenu()
        {
            if (_cm == null)
            {
                _cm = new ContextMenu();
                // Items already in the element's own context menu are moved to the front of the
                // new menu, followed by a separator; they are copied to a list first because the
                // collection cannot change while being enumerated.
                if (_element.ContextMenu != null)
                {
                    List<object> items = new List<object>();
                    foreach (var item in _element.ContextMenu.Items)
                        items.Add(item);
                    foreach (var item in items)
                    {
                        _element.ContextMenu.Items.Remove(item);
                        _cm.Items.Add(item);
                    }
                    _cm.Items.Add(new Separator());
                }
                // One variable is reused for the four items. Connect goes to init_Click4,
                // Disconnect to init_Click2, Settings to init_Click3 and Localization to
                // init_Click. The headers are set exactly as given.
                MenuItem init;
                init = new MenuItem() { Header = "hConnect" };
                // The pack URIs resolve icons from the resources of the evdaroCommunication
                // assembly.
                init.Icon = new Image() { Source = new BitmapImage(new Uri(@"pack://application:,,,/evdaroCommunication;component/Icons/Communication/Connect_16.png")) };
                init.Click += new RoutedEventHandler(init_Click4);
                _cm.Items.Add(init);

                init = new MenuItem() { Header = "hDisconnect" };
                init.Icon = new Image() { Source = new BitmapImage(new Uri(@"pack://application:,,,/evdaroCommunication;component/Icons/Communication/Disconnect_16.png")) };
                init.Click += new RoutedEventHandler(init_Click2);
                _cm.Items.Add(init);
                _cm.Items.Add(new Separator());

                init = new MenuItem() { Header = "hSettings" };
                init.Icon = new Image() { Source = new BitmapImage(new Uri(@"pack://application:,,,/evdaroCommunication;component/Icons/Wrench_16.png")) };
                init.Click += new RoutedEventHandler(init_Click3);
                _cm.Items.Add(init);

                init = new MenuItem() { Header = "hLocalization" };
                init.Icon = new Image() { Source = new BitmapImage(new Uri(@"pack://application:,,,/evdaroCommunication;component/Icons/Globe_Communication_16.png")) };
                init.Click += new RoutedEventHandler(init_Click);
                _cm.Items.Add(init);
            }
            return _cm;
        }
        /// <summary>
        /// Opens a non-modal settings window for the active target, so repeated clicks open
        /// separate windows.
        /// </summary>
        void init_Click3(object sender, RoutedEventArgs e)
        {
            if (_port != null)
            {
                EditSettings f = new EditSettings(_port_text, _port.Settings);
                f.Show();
            }
            else if (_miltiPort != null)
            {
                EditSettings f = new EditSettings(_port_text, _miltiPort.GetSettings());
                f.Show();
            }
            else if (_multiPorts != null)
            {
                // Passes a lazily evaluated Select over each port's Settings rather than a copied
                // list.
                EditSettings f = new EditSettings(_port_text, _multiPorts.Select((po) => po.Settings));
                f.Show();
            }
        }
        /// <summary>
        /// Opens a non-modal CommunicationWindow for the active target; for a group, it receives
        /// the group's Ports collection.
        /// </summary>
        void init_Click(object sender, RoutedEventArgs e)
        {
            if (_port != null)
            {
                CommunicationWindow cw = new CommunicationWindow(_port, _port_text);
                cw.Show();
            }
            else if (_miltiPort != null)
            {
                CommunicationWindow cw = new CommunicationWindow(_miltiPort.Ports, _port_text);
                cw.Show();
            }
            else if (_multiPorts != null)
            {
                CommunicationWindow cw = new CommunicationWindow(_multiPorts, _port_text);
                cw.Show();
            }
        }
        /// <summary>
        /// For a plain list of ports, Disconnect does nothing.
        /// </summary>
        void init_Click2(object sender, RoutedEventArgs e)
        {
            if (_port != null)
                _port.Disconnect();
            else if (_miltiPort != null)
                _miltiPort.Disconnect();
        }
        /// <summary>
        /// For a plain list of ports, Connect does nothing.
        /// </summary>
        void init_Click4(object sender, RoutedEventArgs e)
        {
            if (_port != null)
                _port.Connect();
            else if (_miltiPort != null)
                _miltiPort.Connect();
        }
        /// <summary>
        /// The event arguments are ignored; update reads the current state straight from the
        /// target.
        /// </summary>
        private void port_PortConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
        {
            update();
        }
        /// <summary>
        /// A change in client connections matters mainly for the TcpServer count shown in the
        /// label.
        /// </summary>
        private void port_ClientConnectionStateChanged(object sender, ClientConnectionStateChangedEventArgs e)
        {
            update();
        }
        /// <summary>
        /// State events may arrive on worker threads; the synchronous Invoke reruns this on the UI
        /// thread and blocks the caller until painting is done.
        /// </summary>
        private void update()
        {
            if (!_element.Dispatcher.CheckAccess())
            {
                _element.Dispatcher.Invoke(new Action(update));
                return;
            }

            // Only the single-port branch changes foreground, text and tooltip; the group and list
            // branches change only the background.
            if (_port != null)
            {
                // Disabled ports are drawn in silver with a WhiteSmoke background and no state
                // colour.
                SetForeground(_port.Settings.Enabled);
                if (_port.Settings.Enabled)
                {
                    // A layer not listed here matches no case, so the background keeps its
                    // previous colour.
                    switch (_port.Settings.Layer)
                    {
                        case CommunicationSettings.enumLayer.Serial:
                        case CommunicationSettings.enumLayer.TcpClient:
                        case CommunicationSettings.enumLayer.UdpSender:
                        case CommunicationSettings.enumLayer.UdpReceiver:
                        case CommunicationSettings.enumLayer.BroadcastServer:
                        case CommunicationSettings.enumLayer.BroadcastClient:
                            {
                                switch (_port.ConnectionState)
                                {
                                    case enumConnectionState.Connected:
                                        SetBackground(new SolidColorBrush(Colors.LightGreen));
                                        break;
                                    case enumConnectionState.Connecting:
                                        SetBackground(new SolidColorBrush(Colors.Orange));
                                        break;
                                    case enumConnectionState.Disconnected:
                                        SetBackground(new SolidColorBrush(Colors.Salmon));
                                        break;
                                    // A state other than the three known ones throws.
                                    default:
                                        throw new NotImplementedException();
                                }
                                break;
                            }
                        case CommunicationSettings.enumLayer.TcpServer:
                            {
                                string count = "";
                                switch (_port.ConnectionState)
                                {
                                    case enumConnectionState.Connected:
                                        SetBackground(new SolidColorBrush(Colors.LightGreen));
                                        // Only the Connected state shows the count, e.g. label
                                        // "Port1" with 3 clients becomes "Port1 (3)"; other states
                                        // restore the plain label.
                                        count = _port.ConnectedClientsCount.ToString();
                                        break;
                                    case enumConnectionState.Connecting:
                                        SetBackground(new SolidColorBrush(Colors.Orange));
                                        count = "";
                                        break;
                                    case enumConnectionState.Disconnected:
                                        SetBackground(new SolidColorBrush(Colors.Salmon));
                                        count = "";
                                        break;
                                    default:
                                        throw new NotImplementedException();
                                }
                                // SetText throws NotSupportedException for element types other
                                // than TextBlock and ContentControl. Label and StatusBarItem are
                                // ContentControls, so all three accepted types work.
                                SetText(_port_text + (!string.IsNullOrEmpty(count) ? " (" + count + ")" : ""));
                                break;
                            }
                    }
                }
                else
                    SetBackground(new SolidColorBrush(Colors.WhiteSmoke));
                // The tooltip is refreshed for disabled ports too, using the port's ToString().
                setTooltip(_port.ToString());
            }
            else if (_miltiPort != null)
            {
                // The group's state must be one of the three known values, or the default case
                // throws.
                switch (_miltiPort.ConnectionState)
                {
                    case enumConnectionState.Connected:
                        SetBackground(new SolidColorBrush(Colors.LightGreen));
                        break;
                    case enumConnectionState.Connecting:
                        SetBackground(new SolidColorBrush(Colors.Orange));
                        break;
                    case enumConnectionState.Disconnected:
                        SetBackground(new SolidColorBrush(Colors.Salmon));
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
            else if (_multiPorts != null)
            {
                // Starts as Connected, so a mix with no port Connecting, such as one Connected and
                // one Disconnected, is shown green; an empty list is also shown green.
                enumConnectionState status = enumConnectionState.Connected;
                // Worked example: with states [Connected, Connecting], not all are Connected and
                // not all are Disconnected, but one is Connecting, so the indicator is orange.
                // With [Connected, Connected] it is green, and with [Disconnected, Disconnected]
                // it is salmon.
                if (_multiPorts.All((p) => p.ConnectionState == enumConnectionState.Connected))
                    status = enumConnectionState.Connected;
                else if (_multiPorts.All((p) => p.ConnectionState == enumConnectionState.Disconnected))
                    status = enumConnectionState.Disconnected;
                else if (_multiPorts.Any((p) => p.ConnectionState == enumConnectionState.Connecting))
                    status = enumConnectionState.Connecting;
                // The status always holds one of the three known values here, so the default case
                // is not reached from the list branch.
                switch (status)
                {
                    case enumConnectionState.Connected:
                        SetBackground(new SolidColorBrush(Colors.LightGreen));
                        break;
                    case enumConnectionState.Connecting:
                        SetBackground(new SolidColorBrush(Colors.Orange));
                        break;
                    case enumConnectionState.Disconnected:
                        SetBackground(new SolidColorBrush(Colors.Salmon));
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
        }
        private void setTooltip(string text)
        {
            // Replaces any previous tooltip with plain text.
            _element.ToolTip = text;
        }
        /// <summary>
        /// Clearing the local value restores the inherited or styled foreground instead of fixing a
        /// colour.
        /// </summary>
        private void SetForeground(bool enabled)
        {
            // TextBlock is tested first because it is not a Control.
            if (_element as TextBlock != null)
            {
                TextBlock tb = _element as TextBlock;
                if (enabled)
                    tb.ClearValue(TextBlock.ForegroundProperty);
                else
                    tb.Foreground = new SolidColorBrush(Colors.Silver);
            }
            else if (_element is Control)
            {
                // Clearing through TextBlock.ForegroundProperty works on a Control, because both
                // types share the one TextElement.Foreground property.
                Control tb = _element as Control;
                if (enabled)
                    tb.ClearValue(TextBlock.ForegroundProperty);
                else
                    tb.Foreground = new SolidColorBrush(Colors.Silver);
            }
        }
        /// <summary>
        /// Elements that are neither TextBlock nor ContentControl keep their background unchanged.
        /// </summary>
        private void SetBackground(SolidColorBrush solidColorBrush)
        {
            // Label and the WPF StatusBarItem are both ContentControls, so every element type
            // accepted by getPortText receives a background.
            if (_element as TextBlock != null)
                (_element as TextBlock).Background = solidColorBrush;

            else if (_element is ContentControl)
                (_element as ContentControl).Background = solidColorBrush;

        }
        /// <summary>
        /// Other element types throw instead of silently keeping the old text.
        /// </summary>
        private void SetText(string text)
        {
            // For a ContentControl, the string replaces whatever Content was there before,
            // including any non-text content.
            if (_element as TextBlock != null)
                (_element as TextBlock).Text = text;

            else if (_element is ContentControl)
            {
                (_element as ContentControl).Content = text;
                return;
            }
            else
                throw new NotSupportedException();
        }
        /// <summary>
        /// Cached context menu; it stays null until the first right click calls createContentMenu.
        /// </summary>
        ContextMenu _cm;
    }
}
