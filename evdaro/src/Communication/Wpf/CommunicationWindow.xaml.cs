/*
 * Shows a window with one communication panel per port, stacked in rows.
 */
#region Using Directives
using System.Windows;
using System.Windows.Controls;
using evdaro.Communication.Tcp;
using System.Collections.Generic;
#endregion

namespace evdaro.Communication.Wpf
{
    public partial class CommunicationWindow : Window
    {
        /// <summary>
        /// The list and single-port constructors both pass their ports to the array constructor,
        /// which sets the title and binds the array as DataContext.
        /// </summary>
        public CommunicationWindow(List<Communication> ports, string title) : this(ports.ToArray(), title)
        {
        }
        public CommunicationWindow(Communication port, string title) : this(new Communication[] {port}, title)
        {
        }
        public CommunicationWindow(Communication[] ports, string title)
        {
            InitializeComponent();
            this.Title = title;
            this.ports = ports;

            this.DataContext = ports;
        }

        Communication[] ports;

        /// <summary>
        /// Setting Rows to the port count gives each port its own row; with three ports, the grid
        /// has three rows.
        /// </summary>
        private void UniformGrid_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as System.Windows.Controls.Primitives.UniformGrid).Rows = ports.Length;
        }
    }
}
