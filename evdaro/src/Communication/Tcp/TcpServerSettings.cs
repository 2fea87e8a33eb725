/*
 * Holds the listening port and keep-alive settings for a TCP server in a form that a property grid
 * can edit. Setting LocalPort raises PropertyChanged, and TcpServerSettingsConverter shows the
 * object as its ToString text while keeping its properties expandable.
 */
using System;
using System.ComponentModel ;
using System.Globalization;

using evdaro.Communication.Wpf;

namespace evdaro.Communication.Tcp
{
	[Serializable]
	[TypeConverter ( typeof ( TcpServerSettingsConverter ) )]
	public class TcpServerSettings : INotifyPropertyChanged
	{
		private int	localPort	=	4445 ;

		[LocalizedDisplayName ( "LocalPort" )]
		public int	LocalPort
		{
			get
			{
				return localPort ;
			}
			set
			{
				localPort	=	value ;
				OnPropertyChanged ( "LocalPort" ) ;
			}
		}

		/// <summary>
		/// Auto-properties that raise no PropertyChanged; TcpServerClient.Connect passes both to
		/// SocketExtensions.SetKeepAlive when a client connection starts.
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


		/// <summary>
		/// Sets the defaults named in the Description attributes.
		/// </summary>
		public TcpServerSettings ( )
		{
			KeepAliveInterval	=	5000 ;
			KeepAliveFailureInterval	=	2000 ;
		}

		public override string	ToString ( )
		{
			// Gives "Port 4445" for display, while ToShortString gives only "4445".
			return	"Port " + localPort . ToString ( ) ;
		}

		public virtual string	ToShortString ( )
		{
			return	"" + localPort . ToString ( ) ;
		}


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

	public class	TcpServerSettingsConverter	:	ExpandableObjectConverter
	{
		public override bool CanConvertTo ( ITypeDescriptorContext	context , Type	destinationType )
		{
			if ( destinationType	==	typeof	(	TcpServerSettings	))
			{
				return	true ;
			}
			return	base.CanConvertTo ( context , destinationType ) ;
		}

		public override object	ConvertTo ( ITypeDescriptorContext	context , CultureInfo	culture , object	value , Type	destinationType )
		{
			// Only conversion to string is customised, producing the collapsed display text; every
			// other conversion, including conversion from a string, falls back to
			// ExpandableObjectConverter.
			if ( destinationType	==	typeof ( string	)	&&	value	is	TcpServerSettings	)
			{
				return	(	(	TcpServerSettings	)	value	).ToString ( ) ;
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
