/*
 * Holds the endpoint and keep-alive settings for a TCP client in a form that a property grid can
 * edit. Setting RemoteHost or RemotePort raises PropertyChanged, and host input is first expanded
 * by GetHostFromFuzzyHost. TcpClientSettingsConverter shows the object as its ToString text and
 * still lets its properties expand.
 */
using System ;
using System.ComponentModel ;
using System.Globalization ;

using evdaro.Communication.Wpf ;

namespace evdaro.Communication.Tcp
{
	[Serializable]
	[TypeConverter ( typeof ( TcpClientSettingsConverter ) )]
	public class TcpClientSettings : INotifyPropertyChanged
	{
		private string	remoteHost	=	"" ;
		private int	remotePort	=	4445 ;

		[LocalizedDisplayName ( "RemoteHost" )]
		public string	RemoteHost
		{
			get
			{
				return	remoteHost ;
			}
			set
			{
				remoteHost	=	GetHostFromFuzzyHost ( value ) ;
				OnPropertyChanged ( "RemoteHost" ) ;
			}
		}

		[LocalizedDisplayName ( "RemotePort" )]
		public int	RemotePort
		{
			get
			{
				return remotePort ;
			}
			set
			{
				remotePort	=	value ;
				OnPropertyChanged ( "RemotePort" ) ;
			}
		}


		/// <summary>
		/// These are auto-properties, so unlike host and port they raise no PropertyChanged when
		/// set; the constructor gives them the values named in their Descriptions.
		/// </summary>
		[Description ( "Default 5000" )]
		[LocalizedDisplayName ( "KeepAliveInterval" )]
		public UInt64	KeepAliveInterval
		{
			get ;
			set ;
		}

		[Description ( "Default 2000" )]
		[LocalizedDisplayName ( "KeepAliveFailureInterval" )]
		public UInt64	KeepAliveFailureInterval
		{
			get ;
			set ;
		}


		public TcpClientSettings ( )
		{
			KeepAliveInterval	=	5000 ;
			KeepAliveFailureInterval	=	2000 ;
		}

		public override string	ToString ( )
		{
			// Gives "host, Port 4445", or only "Port 4445" while the host is empty.
			return	(	RemoteHost	!=	""	?	remoteHost + ", "	:	""	)	+ "Port " + remotePort ;
		}

		public virtual string	ToShortString ( )
		{
			return remoteHost	+	":" + remotePort ;
		}

		#region Utils
		public static string GetHostFromFuzzyHost(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}
			if (value.Length > 4 && value.StartsWith("1000"))
			{
				value = "10.0.0."
					+ value.Substring(4, value.Length - 4);
			}
			// After the first rewrite the value starts with "10.0.0.", so this branch cannot also
			// apply.
			if (value.Length > 7 && value.StartsWith("1921680"))
			{
				value = "192.168.0."
					+ value.Substring(7, value.Length - 7);
			}

			return value;
		}
		#endregion Utils

		#region INotifyPropertyChanged Members

		public event System.ComponentModel.PropertyChangedEventHandler	PropertyChanged ;

		private void OnPropertyChanged ( string	propertyName )
		{
			if ( PropertyChanged != null )
			{
				PropertyChanged ( this , new System.ComponentModel.PropertyChangedEventArgs ( propertyName ) ) ;
			}
		}

		#endregion INotifyPropertyChanged Members
	}

	public class	TcpClientSettingsConverter	:	ExpandableObjectConverter
	{
		public override bool CanConvertTo ( ITypeDescriptorContext	context , Type	destinationType )
		{
			if ( destinationType	==	typeof	(	TcpClientSettings	))
			{
				return	true ;
			}
			return	base.CanConvertTo ( context , destinationType ) ;
		}

		public override object	ConvertTo ( ITypeDescriptorContext	context , CultureInfo	culture , object	value , Type	destinationType )
		{
			// Produces the text shown for the collapsed object; every other conversion, including
			// conversion from a string, falls back to ExpandableObjectConverter.
			if ( destinationType	==	typeof	(	string	)	&&	value	is	TcpClientSettings	)
			{
				return	(	(	TcpClientSettings	)	value	).ToString ( ) ;
			}
			return	base.ConvertTo ( context , culture , value , destinationType ) ;
		}

		public override bool CanConvertFrom ( ITypeDescriptorContext	context , Type	sourceType )
		{
			return	base.CanConvertFrom ( context , sourceType ) ;
		}

		public override object	ConvertFrom ( ITypeDescriptorContext	context , CultureInfo	culture , object	value )
		{
			return	base.ConvertFrom ( context , culture , value ) ;
		}
	}
}
