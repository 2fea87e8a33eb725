/*
 * Shows live activity for one Communication port and forwards user commands to it. On Loaded the
 * control takes the port from its DataContext, subscribes to its receive, send and connection
 * events, and sets the initial client list and visual state; Unloaded removes those subscriptions.
 * Each event handler passes its work through the ISynchronizeInvoke object obtained from
 * Threading.GetUIObject before touching any control. The work then appends text to a list box
 * through AddLine, starts a storyboard or switches the visual state. Menu, button and key handlers
 * call Connect, Reconnect, Disconnect or SendEncapsulated on the same port, or open a settings
 * dialog.
 */
#region Using Directives
using System;
using System.Windows;
using System.Windows.Controls;
using evdaro.Assorted;
using evdaro.UserInterface;
using evdaro.Communication;
using System.ComponentModel;
#endregion

namespace evdaro.Communication.Wpf
{
    public partial class CommunicationUserControl : UserControl
    {
        public bool IsCollapsed = true;

        private Communication port;

        /// <summary>
        /// Looked up once in the constructor from the control's resources; a missing or wrongly
        /// typed resource leaves the field null.
        /// </summary>
        private System.Windows.Media.Animation.Storyboard OnReceived, OnSent, OnClientConnected, OnClientDisconnected;

        public CommunicationUserControl()
        {
            InitializeComponent();

            OnReceived = this.Resources["OnReceived"] as System.Windows.Media.Animation.Storyboard;
            OnSent = this.Resources["OnSent"] as System.Windows.Media.Animation.Storyboard;
            OnClientConnected = this.Resources["OnClientConnected"] as System.Windows.Media.Animation.Storyboard;
            OnClientDisconnected = this.Resources["OnClientDisconnected"] as System.Windows.Media.Animation.Storyboard;
        }

        private void User_Control_Loaded(object sender, RoutedEventArgs e)
        {
            // The port is read only at load time, so a DataContext set later is not picked up
            // until the next Loaded event; without a port, no events are subscribed.
            port = this.DataContext as Communication;

            if (port == null)
                return;

            port.BytesReceived += new EventHandler<BytesReceivedEventArgs>(Port_BytesReceived);
            port.LineReceived += new EventHandler<LineReceivedEventArgs>(Port_LineReceived);
            port.PortConnectionStateChanged += new EventHandler<PortConnectionStateChangedEventArgs>(Port_ConnectionStateChanged);
            port.ClientConnectionStateChanged += new EventHandler<ClientConnectionStateChangedEventArgs>(Settings_ClientConnectionStateChanged);
            port.LineSent += new EventHandler<LineSentEventArgs>(Port_LineSent);

            // The client border is shown only for the TcpServer and BroadcastServer layers and
            // collapsed for all others.
            ClientConnectionBorder.Visibility = (port.Settings.Layer == CommunicationSettings.enumLayer.TcpServer || port.Settings.Layer == CommunicationSettings.enumLayer.BroadcastServer) ? Visibility.Visible : Visibility.Collapsed;

            RefreshActivity();

            VisualStates();
        }

        private void VisualStates()
        {
            // Maps the port's connection state onto the visual state of the same name; any other
            // state value leaves the current visual state unchanged.
            switch (port.ConnectionState)
            {
                case enumConnectionState.Connected:
                    VisualStateManager.GoToState(this, "Connected", true);
                    break;
                case enumConnectionState.Connecting:
                    VisualStateManager.GoToState(this, "Connecting", true);
                    break;
                case enumConnectionState.Disconnected:
                    VisualStateManager.GoToState(this, "Disconnected", true);
                    break;
            }
        }

        private void User_Control_Unloaded(object sender, RoutedEventArgs e)
        {
            if (port != null)
            {
                // Each new delegate compares equal to the one added at load because both wrap the
                // same method on the same instance, so each line removes the matching
                // subscription.
                port.BytesReceived -= new EventHandler<BytesReceivedEventArgs>(Port_BytesReceived);
                port.LineReceived -= new EventHandler<LineReceivedEventArgs>(Port_LineReceived);
                port.PortConnectionStateChanged -= new EventHandler<PortConnectionStateChangedEventArgs>(Port_ConnectionStateChanged);
                port.ClientConnectionStateChanged -= new EventHandler<ClientConnectionStateChangedEventArgs>(Settings_ClientConnectionStateChanged);
                port.LineSent -= new EventHandler<LineSentEventArgs>(Port_LineSent);
            }
        }

        private void RefreshActivity()
        {
            // The break makes the loop run at most once, so it acts as a guarded block that is
            // skipped when no invoke object is available. Invoke runs the action synchronously, so
            // the thread raising the port's event waits until the UI has been updated; the other
            // handlers follow the same pattern.
            var invokeObject = Threading.GetUIObject(port.synchronizationObject);

            while (invokeObject != null)
            {
                ISynchronizeInvoke isi = invokeObject;

                if (isi == null)
                    break;

                isi.Invoke(new Action(() =>
                    {
                        var tcpServerClients = port.ConnectedClients;

                        // The count and the list are rebuilt from scratch on each call, so a
                        // client that is no longer in ConnectedClients disappears from the list.
                        this.ClientsConnectedTextBlock.Text = tcpServerClients.Count.ToString();

                        this.ClientsListBox.Items.Clear();
                        foreach (var client in tcpServerClients)
                            this.ClientsListBox.Items.Add(client.ToString());
                    }), null);

                break;
            }
        }

        private void Port_ConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
        {
            var invokeObject = Threading.GetUIObject(port.synchronizationObject);

            while (invokeObject != null)
            {
                ISynchronizeInvoke isi = invokeObject;

                if (isi == null)
                    break;

                isi.Invoke(new Action(() => { VisualStates(); }), null);

                break;
            }
        }

        private void Settings_ClientConnectionStateChanged(object sender, ClientConnectionStateChangedEventArgs e)
        {
            var invokeObject = Threading.GetUIObject(port.synchronizationObject);

            while (invokeObject != null)
            {
                ISynchronizeInvoke isi = invokeObject;

                if (isi == null)
                    break;

                isi.Invoke(new Action(() =>
                    {
                        // When a client connects, this writes a history entry of "Connected: "
                        // followed by the client's ToString, refreshes the client list and starts
                        // the connected storyboard.
                        AddLine(this.ClientsHistoryListBox, (e.ConnectionState == enumConnectionState.Connected ? "Connected: " : "Disconnected: ") + e.Client.ToString());
                        RefreshActivity();

                        if (e.ConnectionState == enumConnectionState.Connected)
                            OnClientConnected.Begin();
                        else
                            OnClientDisconnected.Begin();
                    }), null);

                break;
            }
        }

        private void Port_LineReceived(object sender, LineReceivedEventArgs e)
        {
            var invokeObject = Threading.GetUIObject(port.synchronizationObject);

            while (invokeObject != null)
            {
                ISynchronizeInvoke isi = invokeObject;

                if (isi == null)
                    break;

                isi.Invoke(new Action(() => { AddLine(this.LinesListBox, e.Line); }), null);

                break;
            }
        }

        private void AddLine(ListBox listBoxToAddTo, string line)
        {
            // Newest entries go on top. The list grows to 501 items; on the next call 501 > 500,
            // so everything is cleared and the new line is inserted, leaving one item.
            int itemsInListBox = listBoxToAddTo.Items.Count;
            int maximumItemsAllowed = 500;

            if (itemsInListBox > maximumItemsAllowed)
                listBoxToAddTo.Items.Clear();

            listBoxToAddTo.Items.Insert(0, line);
        }

        private void Port_BytesReceived(object sender, BytesReceivedEventArgs e)
        {
            var invokeObject = Threading.GetUIObject(port.synchronizationObject);

            while (invokeObject != null)
            {
                ISynchronizeInvoke isi = invokeObject;

                if (isi == null)
                    break;

                isi.Invoke(new Action(() =>
                {
                    OnReceived.Begin();
                    // Each entry is the byte count, a colon and the UTF-8 text with surrounding
                    // whitespace trimmed; for example, the five bytes "abc\r\n" become "5: abc".
                    AddLine(BytesListBox, e.Bytes.Length + ": " + System.Text.Encoding.UTF8.GetString(e.Bytes).Trim());
                }), null);

                break;
            }
        }

        private void Port_LineSent(object sender, LineSentEventArgs e)
        {
            var invokeObject = Threading.GetUIObject(port.synchronizationObject);

            while (invokeObject != null)
            {
                ISynchronizeInvoke isi = invokeObject;

                if (isi == null)
                    break;

                isi.Invoke(new Action(() =>
                {
                    this.OnSent.Begin();
                    AddLine(this.SentListBox, e.Line);
                }), null);

                break;
            }
        }

        private void StartConnect_Click(object sender, RoutedEventArgs e)
        {
            this.port.Connect();
        }

        private void ReconnectMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.port.Reconnect();
        }

        private void DisconnectMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.port.Disconnect();
        }

        private void PortMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the settings dialog is closed.
            EditSettings es = new EditSettings(port.Settings);
            es.ShowDialog();
        }

        private void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only Return sends; the text box keeps its contents afterwards, so the same line can
            // be sent again.
            if (e.Key == System.Windows.Input.Key.Return)
                this.port.SendEncapsulated(this.LineToSendTextBox.Text);
        }

        string debugText = "";

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Takes the port from the clicked element's DataContext rather than from the field,
            // keeps the entered text in debugText and hands it to the port's OnDebugLineReceived.
            Communication port = (sender as FrameworkElement).DataContext as Communication;
            debugText = Microsoft.VisualBasic.Interaction.InputBox("Debug text:", "", "");
            port.OnDebugLineReceived(debugText);
        }
    }
}
