/*
 * Wraps one accepted server-side socket: it reads asynchronously, turns incoming data into events,
 * and sends raw bytes, delimited lines or serialized objects. The constructor starts a reverse DNS
 * lookup whose result later enriches Name. Connect configures the socket and starts the receive
 * loop, in which each EndReceive either disconnects on zero bytes or processes the data and posts
 * the next BeginReceive. CommunicationSettings chooses whether received data goes to object
 * deserialization or to BytesReceived plus line framing.
 */
using System ;
using System.Linq ;
using System.Text ;
using System.Net.Sockets ;
using System.Net ;
using System.Windows.Forms ;
using System.ComponentModel ;
using evdaro.Assorted ;

namespace evdaro.Communication.Tcp
{
	public class TcpServerClient
	{
		/// <summary>
		/// Holds decoded text across receives until a complete line can be cut from it; only line
		/// framing uses it.
		/// </summary>
		protected string	buffer	=	"" ;
		protected BufferProcessing	bufferProcessing	=	new BufferProcessing ( ) ;

		private Socket	_Socket ;
		public IPEndPoint	RemoteEndpoint ;
		public Communication	communication ;

		private string	_Hostname	=	"" ;
		public Object	Identity ;

		private ISynchronizeInvoke	_SynchronizingObject ;
		private CommunicationSettings	communicationSettings ;

		/// <summary>
		/// Stays DateTime.MinValue until the first non-empty receive, then holds the local time of
		/// the latest one.
		/// </summary>
		public DateTime	LastTimeBytesReceived	=	DateTime . MinValue ;

		#region Constructors


		internal TcpServerClient ( Form	synchronizingObject ,
									Socket	socket ,
									CommunicationSettings	communicationSettings ,
									Communication	communication )
		{
			_SynchronizingObject	=	synchronizingObject ;
			this . communicationSettings	=	communicationSettings ;
			_Socket	=	socket ;
			this . communication	=	communication ;

			RemoteEndpoint	=	( IPEndPoint )_Socket . RemoteEndPoint ;

			// The lookup finishes later in EndDNSLookup; until then, or if it fails, Name shows
			// only the address and port.
			Dns . BeginGetHostEntry ( RemoteEndpoint . Address , new AsyncCallback ( EndDNSLookup ) , null ) ;
		}


		#endregion Constructors

		#region Properties

		public string Name
		{
			get
			{
				string	name	=	RemoteEndpoint . Address . ToString ( ) + ":" + RemoteEndpoint . Port ;

				if ( _Hostname != "" )
				{
					name	=	_Hostname + " (" + name + ")" ;
				}

				if ( Identity != null )
				{
					name	=	name + " (" + Identity . ToString ( ) + ")" ;
				}

				return name ;
			}
		}

		#endregion Properties

		#region Methods

		public override string ToString ( )
		{
			return Name ;
		}

		#endregion Methods

		#region Events

		public event EventHandler<ClientConnectionStateChangedEventArgs>	ClientConnectionStateChanged ;
		public event EventHandler<LineReceivedEventArgs>	LineReceived ;
		public event EventHandler<LineSentEventArgs>	LineSent ;
		public event EventHandler<DebugOccuredEventArgs>	DebugOccured ;

		public event EventHandler<BytesReceivedEventArgs>	BytesReceived ;

		public event EventHandler<ObjectReceivedEventArgs>	ObjectReceived ;

		#endregion Events

		#region Raise Events

		protected void OnConnectionStateChanged ( enumConnectionState	connectionState )
		{
			// Every event goes through Events.OnEvent together with the Form given to the
			// constructor.
			Events . OnEvent ( ClientConnectionStateChanged ,
								this ,
								new	ClientConnectionStateChangedEventArgs ( ) { ConnectionState	=	connectionState , Client	=	this } , _SynchronizingObject ) ;
		}

		protected void OnLineSent ( string	line )
		{
			Events . OnEvent ( LineSent ,
								this ,
								new	LineSentEventArgs ( ) { Line	=	line , TcpServerClient = this } , _SynchronizingObject ) ;
		}

		protected void OnLineReceived ( string	line , byte[]	bytes )
		{
			Events . OnEvent ( LineReceived ,
								this ,
								new	LineReceivedEventArgs ( ) { Line	=	line , Bytes = bytes , TcpServerClient = this } , _SynchronizingObject ) ;
		}

		protected void OnDebugOccured ( string	debug )
		{
			Events . OnEvent ( DebugOccured ,
								this ,
								new	DebugOccuredEventArgs ( ) { Message	=	debug , TcpServerClient = this } , _SynchronizingObject ) ;
		}

		protected void OnBytesReceived ( byte[]	bytes )
		{
			Events . OnEvent ( BytesReceived ,
								this ,
								new	BytesReceivedEventArgs ( ) { Bytes	=	bytes , TcpServerClient = this } , _SynchronizingObject ) ;
		}

		protected void OnObjectReceived ( object	obj )
		{
			Events . OnEvent ( ObjectReceived ,
								this ,
								new	ObjectReceivedEventArgs ( ) { Object	=	obj , TcpServerClient = this } , _SynchronizingObject ) ;
		}

		#endregion Raise Events

		#region Socket Handlers

		private void EndReceive ( IAsyncResult	ar )
		{
			int	count	=	0 ;

			try
			{
				// A failed EndReceive leaves count at 0 and is treated like the peer closing the
				// connection.
				count	=	_Socket . EndReceive ( ar ) ;
			}
			catch ( Exception	ex )
			{
				OnDebugOccured ( "Exception on EndReceive" + System.Environment . NewLine + ex . Message ) ;
			}

			// Returning here also ends the receive loop, because BeginReceive is not called again.
			if ( count == 0 )
			{
				Disconnect ( true ) ;
				return ;
			}

			byte[]	receivedBytes	=	new byte[count] ;
			// The bytes are copied out because the next BeginReceive reuses ReceiveBuffer.
			Array . Copy ( bufferProcessing . ReceiveBuffer , receivedBytes , count ) ;

			LastTimeBytesReceived	=	DateTime . Now ;

			if ( communicationSettings . UseStreamSerialization )
			{
				DeserializeStream ( count ) ;
			}
			else
			{
				OnBytesReceived ( receivedBytes ) ;

				// IndexOf with an empty string returns 0, so an empty begin or end delimiter
				// counts as found at position 0 below.
				if ( communicationSettings . lineBeginParsed != ""
					|| communicationSettings . lineEndParsed != "" )
				{
					buffer	+=	communicationSettings . encodingParsed . GetString ( receivedBytes ) ;

					int	indexOfLineBegin	=	buffer . IndexOf ( communicationSettings . lineBeginParsed ) ;
					int	indexOfLineEnd	=	buffer . IndexOf ( communicationSettings . lineEndParsed ) ;

					while ( indexOfLineBegin > -1 && indexOfLineEnd > -1 )
					{
						string	line ;

						// Reached when both positions are 0, for example when the end delimiter is
						// empty or equal to the begin delimiter. The whole buffer, begin delimiter
						// included, then becomes one line and the loop stops.
						if ( communicationSettings . lineBeginParsed != "" && indexOfLineBegin == 0 && indexOfLineEnd == 0 )
						{
							line	=	buffer ;

							buffer	=	"" ;
							indexOfLineBegin	=	-1 ;
							indexOfLineEnd	=	-1 ;
						}
						else
						{
							// Text before the begin delimiter is skipped. With begin "<" and end
							// ">", the buffer "x<ab>c" gives begin 1, end 4, lineStart 2 and line
							// "ab", and "c" is kept for the next receive.
							int	lineStart	=	indexOfLineBegin + communicationSettings . LineBeginDelimiter . Length ;

							// An end delimiter found before the line start belongs to earlier
							// text, so the search is repeated from lineStart, clamped to the
							// buffer length.
							if ( indexOfLineEnd < lineStart )
							{
								indexOfLineEnd	=	buffer . IndexOf ( communicationSettings . lineEndParsed , Math . Min ( lineStart , buffer . Length ) ) ;
							}

							// No end delimiter follows the start yet, so the partial line stays in
							// buffer until more data arrives.
							if ( indexOfLineEnd < lineStart )
							{
								break ;
							}

							line	=	buffer . Substring ( lineStart ,
															indexOfLineEnd - lineStart ) ;

							if ( indexOfLineEnd + communicationSettings . LineEndDelimiter . Length < buffer . Length )
							{
								buffer	=	buffer . Substring ( indexOfLineEnd + communicationSettings . LineEndDelimiter . Length ) ;
							}
							else
							{
								buffer	=	"" ;
							}

							indexOfLineBegin	=	buffer . IndexOf ( communicationSettings . lineBeginParsed ) ;

							indexOfLineEnd	=	buffer . IndexOf ( communicationSettings . lineEndParsed ) ;
						}

						// Each line event carries the whole received chunk, not only the bytes of
						// that line.
						OnLineReceived ( line , receivedBytes ) ;
					}
				}
			}

			try
			{
				// Re-arms the loop after each processed chunk; if that fails, the client is
				// disconnected and the disconnect is announced.
				_Socket . BeginReceive ( bufferProcessing . ReceiveBuffer , 0 ,
								bufferProcessing . ReceiveBuffer . Length , SocketFlags . None ,
								new AsyncCallback ( EndReceive ) , null ) ;
			}
			catch ( Exception )
			{
				Disconnect ( true ) ;
			}

		}

		private void DeserializeStream ( int	count )
		{
			foreach ( object	o in bufferProcessing . DeserializeStream ( count ) )
			{
				OnObjectReceived ( o ) ;
			}
		}

		#endregion Socket Handlers

		#region Sending
		public void SendEncapsulated ( string	line )
		{
			// Wraps the line in the parsed begin and end delimiters and encodes it with the
			// configured encoding, matching the framing EndReceive expects.
			byte[]	lineBytes	=	communicationSettings . encodingParsed . GetBytes ( communicationSettings . lineBeginParsed + line + communicationSettings . lineEndParsed ) ;

			Send ( lineBytes ) ;
		}

		public void Send ( byte[]	bytes )
		{
			if ( bytes == null )
			{
				bytes	=	new byte[] { } ;
			}

			try
			{
				// No completion callback is passed, so only errors raised while starting the send
				// are caught here; they are reported and followed by a disconnect.
				_Socket . BeginSend ( bytes , 0 , bytes . Length , SocketFlags . None , null , null ) ;
			}
			catch ( Exception	e )
			{
				OnDebugOccured ( "Exception on sending: " + e . Message ) ;

				Disconnect ( true ) ;
			}
		}


		public void Send ( object	obj )
		{
			byte[]	bytes = null ;

			try
			{
				// If serialization fails, the error is reported and nothing is sent.
				bytes	=	bufferProcessing . GetSerializedObject ( obj ) ;
			}
			catch ( Exception	e )
			{
				OnDebugOccured ( "Exception on sending: " + e . Message ) ;
				return ;
			}

			try
			{
				Send ( bytes ) ;
			}
			catch ( Exception	e )
			{
				OnDebugOccured ( "Exception on sending: " + e . Message ) ;
			}
		}

		private void EndSend ( IAsyncResult	ar )
		{
			int	count	=	0 ;

			try
			{
				count	=	_Socket . EndSend ( ar ) ;
			}
			catch ( Exception	e )
			{
				OnDebugOccured ( "Exception on EndSend: " + e . Message ) ;
				count	=	0 ;
			}

			// A zero byte count or a failed EndSend is treated as a lost connection.
			if ( count == 0 )
			{
				Disconnect ( true ) ;
			}
		}

		#endregion Sending

		#region Connect / Disconnect

		public void Connect ( )
		{
			try
			{
				// With linger off, Close does not wait for unsent data; NoDelay turns off Nagle
				// batching so small lines go out at once.
				_Socket . LingerState	=	new	LingerOption ( false , 0 ) ;
				_Socket . NoDelay	=	true ;

				SocketExtensions . SetKeepAlive ( _Socket , communicationSettings . TcpServerSettings . KeepAliveInterval , communicationSettings . TcpServerSettings . KeepAliveFailureInterval ) ;

				_Socket . BeginReceive ( bufferProcessing . ReceiveBuffer , 0 ,
								bufferProcessing . ReceiveBuffer . Length , SocketFlags . None ,
								new AsyncCallback ( EndReceive ) , null ) ;

			}
			catch ( Exception	ex )
			{
				OnDebugOccured ( "Exception on Connect" + ex . Message ) ;
			}
			// Raised after the try block, so Connected is announced even when setup reported an
			// exception.
			OnConnectionStateChanged ( enumConnectionState . Connected ) ;
		}

		/// <summary>
		/// An exception from Close is reported but does not stop the Disconnected announcement.
		/// </summary>
		public void Disconnect ( bool	announceDisconnect )
		{
			try
			{
				_Socket . Close ( ) ;
			}

			catch ( Exception	ex )
			{
				OnDebugOccured ( "Exception on disconnect" + ex . Message ) ;
			}

			if ( announceDisconnect )
			{
				OnConnectionStateChanged ( enumConnectionState . Disconnected ) ;
			}
		}
		#endregion Connect / Disconnect


		#region DNS
		/// <summary>
		/// Stores the resolved name that Name uses; on failure _Hostname stays empty.
		/// </summary>
		private void EndDNSLookup ( IAsyncResult	ar )
		{
			try
			{
				IPHostEntry	hostEntry	=	Dns . EndGetHostEntry ( ar ) ;

				_Hostname	=	hostEntry . HostName ;
			}
			catch ( Exception	ex )
			{
				OnDebugOccured ( "Exception on DNS Lookup: " + ex . Message ) ;
			}
		}
		#endregion DNS

	}
}
