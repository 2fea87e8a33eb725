namespace evdaro.Communication.Udp {
	using System.ComponentModel;
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;

	/// <summary>
	/// Holds settings for a UDP receiver
	/// </summary>
	[TypeConverterAttribute(typeof(UdpReceiveSettingsConverter))]
	[Serializable()]
	public class UdpReceiveSettings : INotifyPropertyChanged {
		/// <summary>
		/// Empty means packets from all hosts are accepted; ToString treats null the same way.
		/// </summary>
		private string remoteHostOnly = "";
		private int listeningPort = 4444;
		private bool appendLineEndOnNewPacket = false;

		/// <summary>
		/// Remote host to accept bytes from, given as an IPv4 address.  Leave blank to
		/// accept from all hosts.
		/// </summary>
		public string RemoteHostOnly {
			get {
				return remoteHostOnly;
			}
			set {
				// The change event is raised on every assignment, even when the value is
				// unchanged.
				remoteHostOnly = value;
				OnPropertyChanged("RemoteHostOnly");
			}
		}

		/// <summary>
		/// IPv4 Port to listen on.
		/// </summary>
		public int ListeningPort {
			get {
				return listeningPort;
			}
			set {
				listeningPort = value;
				OnPropertyChanged("ListeningPort");
			}
		}

		/// <summary>
		/// When true, the first byte of the line end delimiter is appended to every received packet
		/// before the <see cref="UdpReceive.BytesReceived"/> event is raised.
		/// </summary>
		public bool AppendLineEndOnNewPacket {
			get {
				return appendLineEndOnNewPacket;
			}
			set {
				appendLineEndOnNewPacket = value;
				OnPropertyChanged("AppendLineEndOnNewPacket");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string propertyName) {
			// With no subscribers, no event is raised.
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Concatinate UDP Receive Settings
		/// </summary>
		/// <returns>[Remote Host Only],Port XX</returns>
		public override string ToString() {
			// Null and empty both read as "All"; with default settings this gives "All,Port 4444".
			return (string.IsNullOrEmpty(RemoteHostOnly) ? "All" : RemoteHostOnly) + ",Port " + ListeningPort;
		}
		/// <summary>
		/// Concatinate Listening Port
		/// </summary>
		/// <returns>Listening Port</returns>
		public string ToShortString() {
			// Only the port is given, without the host filter.
			return listeningPort.ToString();
		}
	}

	/// <summary>
	/// Type converter for <see cref="UdpReceiveSettings"/>
	/// </summary>
	[SuppressMessage("Microsoft.Usage", "CA2237:MarkISerializableTypesWithSerializable")]
	public class UdpReceiveSettingsConverter : ExpandableObjectConverter {
		/// <summary>
		/// Can Convert To
		/// </summary>
		/// <param name="context"></param>
		/// <param name="destinationType"></param>
		/// <returns></returns>
		public override Boolean CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
			// ConvertTo below handles only a string destination; every other target, including
			// this type, goes to the base converter.
			if (destinationType == typeof(UdpReceiveSettings))
				return true;
			return base.CanConvertTo(context, destinationType);
		}

		/// <summary>
		/// Convert To
		/// </summary>
		/// <param name="context"></param>
		/// <param name="culture"></param>
		/// <param name="value"></param>
		/// <param name="destinationType"></param>
		/// <returns></returns>
		public override object ConvertTo(ITypeDescriptorContext context,
	CultureInfo culture, object value, Type destinationType) {
			// The string form is the same summary as ToString, so a property grid shows e.g.
			// "All,Port 4444" on the collapsed row.
			if (destinationType == typeof(String) && value is UdpReceiveSettings) {
				return ((UdpReceiveSettings)value).ToString();
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}

		/// <summary>
		/// Can Convert From
		/// </summary>
		/// <param name="context"></param>
		/// <param name="sourceType"></param>
		/// <returns></returns>
		public override bool CanConvertFrom(ITypeDescriptorContext context,
			 Type sourceType) {
			return base.CanConvertFrom(context, sourceType);
		}

		/// <summary>
		/// Convert From
		/// </summary>
		/// <param name="context"></param>
		/// <param name="culture"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public override object ConvertFrom(ITypeDescriptorContext context,
		 CultureInfo culture, object value) {
			// No parsing of the summary text is added here; values are edited through the expanded
			// sub-properties.
			return base.ConvertFrom(context, culture, value);
		}
	}
}
