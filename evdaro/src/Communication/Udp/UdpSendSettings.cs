/*
 * Holds the destination settings for UdpSend, which are the remote host, the remote port and
 * whether to broadcast on each interface separately. Each setter raises PropertyChanged with the
 * property's name. A type converter lets the settings be shown expanded and turned into a
 * "host:port" string.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using evdaro.Communication.Tcp;

namespace evdaro.Communication.Udp
{
    /// <summary>
    /// Shows the settings as an expandable object whose collapsed text comes from ToString.
    /// </summary>
    [TypeConverter(typeof(UdpSendSettingsConverter))]

    [Serializable()]
    public class UdpSendSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// An empty host makes UdpSend.Connect fall back to the loopback address.
        /// </summary>
        private string remoteHost = "";
        public string RemoteHost
        {
            get { return remoteHost; }
            set
            {
                // The stored value is whatever GetHostFromFuzzyHost returns, not the raw input.
                remoteHost = TcpClientSettings.GetHostFromFuzzyHost(value);
                OnPropertyChanged("RemoteHost");
            }
        }

        /// <summary>
        /// Defaults to port 4444; the setter applies no range check.
        /// </summary>
        private int remotePort = 4444;
        public int RemotePort
        {
            get { return remotePort; }
            set
            {
                remotePort = value;
                OnPropertyChanged("RemotePort");
            }
        }

        /// <summary>
        /// When true, UdpSend.Send broadcasts per interface instead of using the resolved host.
        /// </summary>
        private bool broadcastOnAllPortsSeperately = false;
        public bool BroadcastOnAllPortsSeperately
        {
            get { return broadcastOnAllPortsSeperately; }
            set
            {
                this.broadcastOnAllPortsSeperately = value;
                this.OnPropertyChanged("BroadcastOnAllPortsSeperately");
            }
        }

        public override string ToString()
        {
            // With the defaults this gives ":4444", because the host is empty.
            return RemoteHost + ":" + this.remotePort;
        }

        public string ToShortString()
        {
            return RemoteHost + ":" + this.RemotePort;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            // If nothing has subscribed, no event is raised.
            if (this.PropertyChanged != null)
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }

    public class UdpSendSettingsConverter : ExpandableObjectConverter
    {

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Reports conversion to its own type as supported; other targets are decided by the
            // base converter.
            if (destinationType == typeof(UdpSendSettings))
                return true;

            return base.CanConvertTo(context, destinationType);
        }
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // String conversion reuses ToString, so it shows the same "host:port" text.
            if (destinationType == typeof(string))
            {
                if (value is UdpSendSettings)
                    return ((UdpSendSettings)value).ToString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Conversion from a string is left to the base converter, so "host:port" text is not
            // parsed back into settings.
            return base.CanConvertFrom(context, sourceType);

        }
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            return base.ConvertFrom(context, culture, value);
        }
    }
}
