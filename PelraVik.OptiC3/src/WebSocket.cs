/*
 * Drives a camera device over a WebSocket on port 9880 by sending one-line JSON commands, mostly
 * register writes, and routing replies and motion events back to the owning OptiC3. Connect builds
 * the socket from the configured host and hooks the handlers; when the link opens,
 * RequestSettingsSync pushes the stored settings to the device through _opti. Every frame sent is
 * recorded in _webSocketMessages, and a text reply whose id matches a record is routed to that
 * record or, for temperature, to _opti.BoardTemperature. A background thread started by the
 * constructor shares _motorInfo with SetMotor under a lock: it raises motor speed step by step
 * while SetMotor keeps being called, and stops a motor once the calls cease. When _isStopped is
 * set, each setter follows its write with STARTSENDFRAMES naming the register it changed.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using WebSocketSharp;
using System.Runtime.CompilerServices;
using evdaro.Timing;
using evdaro.Competition;
using evdaro.Assorted;
// ReSharper disable RedundantStringFormatCall
// ReSharper disable RedundantAssignment

namespace PelraVik.OptiC3
{
	public class WebSocket
	{
		#region Private fields
		/// <summary>
		/// The current socket. Connect replaces it, Disconnect sets it to null, and the close
		/// handler compares the event sender against it.
		/// </summary>
		private WebSocketSharp.WebSocket _ws;
		/// <summary>
		/// One record per frame handed to a socket, built from the sent text without its trailing
		/// semicolon, so that replies can be matched by id.
		/// </summary>
		private readonly List<WebSocketMessage> _webSocketMessages = new List<WebSocketMessage>();
		private readonly OptiC3 _opti;
		private bool _isConnected;
		/// <summary>
		/// Set by Disconnect and cleared by Connect; tells the close handler whether the close was
		/// requested.
		/// </summary>
		private bool _disconnected;
		/// <summary>
		/// Interlocked.Increment(ref _wsid) - 1 yields the value before the increment, so ids run
		/// 0, 1, 2 and are unique across threads.
		/// </summary>
		private int _wsid;
		private bool _isStopped;
		/// <summary>
		/// Keyed by motor register name, such as "MOTORZOOM"; read and written both by SetMotor
		/// callers and by the motor thread.
		/// </summary>
		private readonly Dictionary<string, MotorInfo> _motorInfo = new Dictionary<string, MotorInfo>();
		#endregion

		#region Public properties
		public bool IsConnected
		{
			get
			{
				return _isConnected;
			}
			set
			{
				_isConnected = value;
			}
		}
		#endregion

		#region Public constructors
		/// <summary>
		/// The background thread runs MotorCheckLoop for the whole life of the process without
		/// keeping it alive.
		/// </summary>
		public WebSocket(OptiC3 opti)
		{
			_opti = opti;

			new Thread(MotorCheckLoop) { IsBackground = true }.Start();
		}
		#endregion

		#region Public event handlers
		/// <summary>
		/// Raised by SetConnectionState on every call, even when the state has not changed.
		/// </summary>
		public event EventHandler ConnectionStateChanged;
		#endregion

		#region Public methods
		/// <summary>
		/// ConnectAsync returns before the link is up; success is reported later by
		/// OnWebSocketOpen. If communication is disabled, the method returns with _ws left null.
		/// </summary>
		public void Connect()
		{
			if (_ws != null)
				Disconnect();

			// Disconnect above sets this flag to true, so it is cleared again to re-enable
			// reconnection in the close handler.
			_disconnected = false;

			if (!_opti.Settings.AllowWebSocketCommunication)
				return;

			var host = _opti.Settings.Host;

			if (string.IsNullOrEmpty(host))
				host = "localhost";

			try
			{
				// If constructing the socket with the configured host throws, localhost is used
				// instead.
				_ws = new WebSocketSharp.WebSocket("ws://" + host + ":9880", new string[0]);
			}
			catch (Exception)
			{
				_ws = new WebSocketSharp.WebSocket("ws://localhost:9880", new string[0]);
			}

			_ws.OnOpen += OnWebSocketOpen;
			_ws.OnClose += OnWebSocketClose;
			_ws.OnError += OnWebSocketError;
			_ws.OnMessage += OnWebSocketMessage;

			_ws.ConnectAsync();
		}

		/// <summary>
		/// The flag is set first, so a close handler already running sees a requested close and
		/// does not reconnect.
		/// </summary>
		public void Disconnect()
		{
			_disconnected = true;

			if (_ws == null)
				return;

			// Close sends its reset command over _ws, so it has to run while _ws is still set and
			// before the handlers are removed; a link that is not open cannot carry it.
			if (_ws.ReadyState == WebSocketSharp.WebSocketState.Open)
				Close();

			// The handlers are removed before CloseAsync, so the old socket's close, error and
			// message events no longer reach this object.
			_ws.OnOpen -= OnWebSocketOpen;
			_ws.OnClose -= OnWebSocketClose;
			_ws.OnError -= OnWebSocketError;
			_ws.OnMessage -= OnWebSocketMessage;
			_ws.CloseAsync();

			_ws = null;

			// The close handler is gone, so the closed link is reported here.
			if (IsConnected)
				SetConnectionState(false);
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Only text frames are handled; binary frames are ignored. A frame without an "id" gives a
		/// null id and skips the reply lookup.
		/// </summary>
		private void OnWebSocketMessage(object sender, MessageEventArgs e)
		{
			Time tim = null;

			if (e.IsText)
			{
					#region text messages

					dynamic sockResponse = JObject.Parse(e.Data);
					int? id = (int?)sockResponse.id;

					if (id.HasValue)
					{
						WebSocketMessage originalMessage;
						lock (_webSocketMessages)
							originalMessage = _webSocketMessages.FirstOrDefault(f => f.Id == id);
						if (originalMessage != null)
						{
							// A reply to a "T" request is read as an integer result and stored as
							// the board temperature, or as null if there is no integer. Any other
							// matched reply is passed on as the whole raw text.
							if (originalMessage.Parameter == "T")
							{
								var val = (int?)sockResponse.result;
								_opti.BoardTemperature = val;
							}
							else
								originalMessage.Respond(e.Data);
						}
					}

					// Motion events are checked whether or not the frame carried an id, so an
					// unsolicited event still reaches the camera object. The time string is parsed
					// as given by the device.
					// A plain result, such as a number or true, is no event.
					dynamic result = sockResponse["result"] as JObject;
					if (result?.method?.ToString() == "MOTIONON")
					{
						tim = new Time(result.time.ToString(), true);

						_opti.OnMotionDetectionChanged(true, tim);

						return;
					}

					if (result?.method?.ToString() == "MOTIONOFF")
					{
						tim = new Time(result.time.ToString(), true);

						_opti.OnMotionDetectionChanged(false, tim);
					}
					#endregion
			}
		}

		/// <summary>
		/// Only logs the error. Reconnection, if any, follows from the close event.
		/// </summary>
		private void OnWebSocketError(object sender, ErrorEventArgs e)
		{
			_opti.Log.Log("WebSocket error: " + e.Message, e.Exception);
		}

		private void OnWebSocketClose(object sender, CloseEventArgs e)
		{
			// The state is reported before the _disconnected check, so a close that arrives while
			// _disconnected is set still marks the link down.
			SetConnectionState(false);

			if (_disconnected)
				return;

			// Connect also runs after a close that was not requested, which gives automatic
			// reconnection for as long as the server keeps closing: after a pause, and only while
			// this socket is still the current one.
			Thread.Sleep(2000);
			if (sender != _ws)
				return;
			Connect();
		}

		/// <summary>
		/// The link is marked up first, then the full set of stored settings is pushed to the
		/// device on every open.
		/// </summary>
		private void OnWebSocketOpen(object sender, EventArgs e)
		{
			SetConnectionState(true);

			RequestSettings();
		}

		/// <summary>
		/// Each supported format maps to the device's name for it. An unknown value throws before
		/// anything is sent.
		/// </summary>
		public void SetOutputFormat(OutputFormats outputFormat)
		{
			string format = "";

			switch (outputFormat)
			{
				case OutputFormats.Area_1920x1080:
					format = "1920x1080Area";
					break;

				case OutputFormats.Linescan_2016:
					format = "2016Linescan";
					break;

				case OutputFormats.Linescan_1920:
					format = "1920Linescan";
					break;

				case OutputFormats.Area_1024x768_Highspeed:
					format = "1024x768Area300fps";
					break;

				case OutputFormats.Area_2016x360_Highspeed:
					format = "Area360";
					break;

				default:
					throw new ArgumentOutOfRangeException("outputFormat", outputFormat, null);
			}

			WsGvcpCall("WRITEREG", "OUTPUTFORMAT", format);

			if (!_isStopped)
				return;

			WsGvcpCall("STARTSENDFRAMES", "OUTPUTFORMAT");
		}

		internal void RequestSettings()
		{
			_opti.ApplyWhileStreamingIsStopped(RequestSettingsSync, true);
		}
		#endregion
		
		#region Communication
		/// <summary>
		/// Returns the id given to the frame. When communication is disabled, returns 0, sends
		/// nothing and takes no id. An id is still taken when WsSend drops the frame because no
		/// socket exists.
		/// </summary>
		public int WsGvcpCall(string strMethod, string strParam1)
		{
			if (_opti.Settings.AllowWebSocketCommunication)
				return SendGvcpWebSocketMessage(Interlocked.Increment(ref _wsid) - 1, strMethod, strParam1);

			return 0;
		}
		public int WsGvcpCall(string strMethod, string strParam1, string strParam2)
		{
			if (_opti.Settings.AllowWebSocketCommunication)
				return SendGvcpWebSocketMessage(Interlocked.Increment(ref _wsid) - 1, strMethod, strParam1, strParam2);

			return 0;
		}
		/// <summary>
		/// This overload writes param2 as an unquoted JSON number; an int argument binds here. For
		/// example, WsGvcpCall("WRITEREG", "GAIN", 5) sends {"id": 3, "method": "WRITEREG",
		/// "param1" : "GAIN", "param2" : 5}; when the counter stood at 3.
		/// </summary>
		public int WsGvcpCall(string strMethod, string strParam1, long nPar2)
		{
			if (_opti.Settings.AllowWebSocketCommunication)
				return SendGvcpWebSocketMessage(Interlocked.Increment(ref _wsid) - 1, strMethod, strParam1, nPar2);

			return 0;
		}	
		/// <summary>
		/// Sends a frame with only an id and a method. A null or empty method sends nothing and
		/// takes no id.
		/// </summary>
		private void WsRequestMethod(string strMethod)
		{
			if (string.IsNullOrEmpty(strMethod))
				return;

			// The trailing semicolon is part of the sent text; WsSend removes it only from the
			// stored copy.
			var format = $"{{\"id\": {Interlocked.Increment(ref _wsid) - 1}, \"method\": \"{strMethod}\"}};";
			WsSend(0, format);
		}

		private int SendGvcpWebSocketMessage(int id, string method, string par1)
		{
			var format = $"{{\"id\": {id}, \"method\": \"{method}\", \"param1\" : \"{par1}\"}};";

			WsSend(id, format);

			return id;
		}

		private int SendGvcpWebSocketMessage(int id, string method, string par1, string par2)
		{
			var format = $"{{\"id\": {id}, \"method\": \"{method}\", \"param1\" : \"{par1}\", \"param2\" : \"{par2}\"}};";

			WsSend(id, format);

			return id;
		}

		private int SendGvcpWebSocketMessage(int id, string method, string par1, long par2)
		{
			var format = $"{{\"id\": {id}, \"method\": \"{method}\", \"param1\" : \"{par1}\", \"param2\" : {par2}}};";

			WsSend(id, format);

			return id;
		}

		private void WsSend(int id, string data)
		{
			// _ws is read once into a local so that a Disconnect on another thread, which sets it
			// to null, cannot make Send run on null. With no socket, the frame is dropped and
			// nothing is recorded.
			var con = _ws;
			if (con != null)
			{
				con.Send(data);

				lock (_webSocketMessages)
					_webSocketMessages.Add(new WebSocketMessage(data.TrimEnd(';')));
			}
		}
		#endregion

		#region Options
		#region RequestSettingsSync
		/// <summary>
		/// Runs on every open. The output format comes first, and the linescan rate is sent only in
		/// linescan mode. The remaining settings follow, then the preview, channel and mode-lock
		/// writes, the motion subscriptions, and the motion thresholds.
		/// </summary>
		private void RequestSettingsSync()
		{
			// Set the output format
			SetOutputFormat(_opti.Settings.OutputFormat);

			// Set the linescan rate if already set to linescan
			if (_opti.Settings.IsLinescan)
				SetLinescanRate(_opti.Settings.LinescanRate);

			#region Settings which always need applying on start

			// Rotation
			SetRotation(_opti.Settings.Rotation);

			// Gain
			SetGain(0);

			// Auto gain
			SetGain(_opti.Settings.AutoGain, _opti.Settings.Gain);

			// Image quality
			SetImageQuality(_opti.Settings.ImageQuality);

			// Sharpening
			SetSharpen(_opti.Settings.ImageSharpening);

			// Binning
			SetBinning(_opti.Settings.Binning);

			// Flicker Reduction
			SetFlickerReduction(_opti.Settings.FlickerReduction);

			// Set linerate doubling
			SetLinerateDoubling(_opti.Settings.LinerateDoubling);

			// Noise reduction
			SetNoiseReduction(_opti.Settings.NoiseReduction);

			// Set Brigthness
			SetBrightness(_opti.Settings.AutoExposure);

			// Brightness
			SetFixBrightness(_opti.Settings.Brightness);

			// Auto exposure mode
			SetAutoExposureMode(_opti.Settings.AutoShutter);

			// Iris mode
			SetAutoIris(_opti.Settings.AutoIris);

			// Line offset
			SetLineOffset(_opti.Settings.LineOffset);

			// Preview image interval
			if (_opti.Settings.ManualPreviewImageInterval.HasValue)
				SetPreviewImageInterval(_opti.Settings.ManualPreviewImageInterval.Value);
			else
				SetPreviewImageInterval(_opti.Settings.AutomaticPreviewImageInterval);

			// Request preview images
			WsGvcpCall("WRITEREG", "PREVIEWUSER", "ON");

			// Request config channel
			WsGvcpCall("WRITEREG", "ALGECHANNEL", 11);

			// Disable mode lock
			WsGvcpCall("WRITEREG", "FIXMODE", "OFF");
			#endregion

			// Request motion detection
			WsRequestMethod("MOTIONON");
			// Events whose result.method carries these names are turned into motion changes in
			// OnWebSocketMessage.
			WsRequestMethod("MOTIONOFF");

			SendMotionDetection();
		}
		#endregion
		
		#region SetLineOffset
		internal void SetLineOffset(int offset)
		{
			WsGvcpCall("WRITEREG", "LINEOFFSET", offset);

			if (!_isStopped)
				return;

			WsGvcpCall("STARTSENDFRAMES", "LINEOFFSET");
		}
		#endregion

		#region SendMotionDetection
		/// <summary>
		/// Packs two bytes into one value: the high byte is MotionDetectionPixelBottom / 8 and the
		/// low byte is (MotionDetectionPixelTop + 1) / 8. For example, Bottom 800 and Top 199 give
		/// (100 &lt;&lt; 8) + 25 = 25625. A pixel value of 2048 or more gives a quotient above 255,
		/// and the byte cast keeps only its low 8 bits.
		/// </summary>
		private void SendMotionDetection()
		{
			var top = (byte)(_opti.Settings.MotionDetectionPixelBottom / 8);
			var bottom = (byte)((_opti.Settings.MotionDetectionPixelTop + 1) / 8);

			var par2 = (ushort)((top << 8) + bottom);

			WsGvcpCall("WRITEREG", "MOTIONTHRESHOLD", par2);
		}
		#endregion

		#region SetMotionDetectionTop
		/// <summary>
		/// The argument is not read; the value sent comes from _opti.Settings, so the setting must
		/// already hold the new value.
		/// </summary>
		internal void SetMotionDetectionTop(int val)
		{
			SendMotionDetection();
		}
		#endregion

		#region SetMotionDetectionBottom
		internal void SetMotionDetectionBottom(int val)
		{
			SendMotionDetection();
		}
		#endregion
		
		#region SaveUserSetting
		internal void SaveUserSetting()
		{
			WsGvcpCall("SAVEUSERSET", "USERSET1");
		}
		#endregion

		#region ResetUserSetting
		internal void ResetUserSetting()
		{
			WsGvcpCall("RESETUSERSET", "USERSET1");
		}
		#endregion

		#region SetConnectionState
		/// <summary>
		/// Updates the property and raises ConnectionStateChanged through Events.OnEvent with
		/// _opti.MaximumDelegateTime.
		/// </summary>
		internal void SetConnectionState(bool connected)
		{
			IsConnected = connected;

			evdaro.Assorted.Events.OnEvent(ConnectionStateChanged, this, new EventArgs(), _opti.MaximumDelegateTime);
		}
		#endregion
		
		#region SetRotation
		/// <summary>
		/// An unknown rotation throws before any write.
		/// </summary>
		internal void SetRotation(Rotations rot)
		{
			string newrot = "";
			switch (rot)
			{
				case Rotations.Normal:
					newrot = "NORMAL";
					break;

				case Rotations.Rotate:
					newrot = "ROTATE";
					break;

				case Rotations.Mirror:
					newrot = "MIRROR";
					break;

				case Rotations.RotateMirror:
					newrot = "ROTATEMIRROR";
					break;

				default:
					throw new ArgumentOutOfRangeException("rot", rot, null);
			}

			WsGvcpCall("WRITEREG", "ROTATION", newrot);

			if (!_isStopped)
				return;

			WsGvcpCall("STARTSENDFRAMES", "ROTATION");
		}
		#endregion

		#region SetGain
		private void SetGain(int gain)
		{
			WsGvcpCall("WRITEREG", "GAIN", gain);

			if (!_isStopped)
				return;

			WsGvcpCall("STARTSENDFRAMES", "GAIN");
		}
		#endregion

		#region SetImageQuality
		internal void SetImageQuality(int val)
		{
			WsGvcpCall("WRITEREG", "IMAGEQUALITY", val);

			if (!_isStopped)
				return;

			WsGvcpCall("STARTSENDFRAMES", "IMAGEQUALITY");
		}
		#endregion

		#region SetPreviewImageInterval
		internal void SetPreviewImageInterval(int interval)
		{
			WsGvcpCall("WRITEREG", "PREVIEWINTERVAL", interval);

			if (!_isStopped)
				return;

			WsGvcpCall("STARTSENDFRAMES", "PREVIEWINTERVAL");
		}
		#endregion

		#region SetSharpen
		internal void SetSharpen(int val)
		{
			WsGvcpCall("WRITEREG", "IMAGESHARPENING", val);

			if (!_isStopped)
				return;

			WsGvcpCall("STARTSENDFRAMES", "IMAGESHARPENING");
		}
		#endregion

		#region SetBinning
		/// <summary>
		/// Boolean registers are sent as the numbers 1 and 0, while AUTOEXP, AUTOGAIN,
		/// AUTOEXPOSUREMODE and AUTOIRIS take "ON" or "OFF".
		/// </summary>
		internal void SetBinning(bool val)
		{
			WsGvcpCall("WRITEREG", "BINNING", val ? 1 : 0);

			if (!_isStopped)
				return;

			WsGvcpCall("STARTSENDFRAMES", "BINNING");
		}
		#endregion

		#region SetFlickerReduction
		public void SetFlickerReduction(bool enabled)
		{
			WsGvcpCall("WRITEREG", "FLICKERREDUCTION", enabled ? 1 : 0);

			if (!_isStopped)
				return;

			WsGvcpCall("STARTSENDFRAMES", "FLICKERREDUCTION");
		}
		#endregion

		#region SetLinerateDoubling
		internal void SetLinerateDoubling(bool enabled)
		{
			WsGvcpCall("WRITEREG", "LINERATEDOUBLING", enabled ? 1 : 0);

			if (!_isStopped)
				return;

			WsGvcpCall("STARTSENDFRAMES", "LINERATEDOUBLING");
		}
		#endregion

		#region SetNoiseReduction
		public void SetNoiseReduction(bool enabled)
		{
			WsGvcpCall("WRITEREG", "NOISEREDUCTION", enabled ? 1 : 0);

			if (!_isStopped)
				return;

			WsGvcpCall("STARTSENDFRAMES", "NOISEREDUCTION");
		}
		#endregion

		#region SetBrigthness
		internal void SetBrightness(bool on)
		{
			WsGvcpCall("WRITEREG", "AUTOEXP", on ? "ON" : "OFF");

			if (!_isStopped)
				return;

			WsGvcpCall("STARTSENDFRAMES", "AUTOEXP");
		}
		#endregion

		#region SetFixBrigthness
		internal void SetFixBrightness(int brightness)
		{
			WsGvcpCall("WRITEREG", "FIXBRIGHTNESS", brightness);

			if (!_isStopped)
				return;

			WsGvcpCall("STARTSENDFRAMES", "FIXBRIGHTNESS");
		}
		#endregion

		#region SetAutoExposureMode
		internal void SetAutoExposureMode(bool on)
		{
			WsGvcpCall("WRITEREG", "AUTOEXPOSUREMODE", on ? "ON" : "OFF");

			if (!_isStopped)
				return;

			WsGvcpCall("STARTSENDFRAMES", "AUTOEXPOSUREMODE");
		}
		#endregion

		#region ResetRegister
		/// <summary>
		/// The reset is written before user set 0 is saved, so the saved set holds the state after
		/// the reset.
		/// </summary>
		internal void ResetRegister()
		{
			WsGvcpCall("WRITEREG", "RESET", 0);

			WsGvcpCall("SAVEUSERSET", "USERSET0");

			if (!_isStopped)
				return;

			WsGvcpCall("STARTSENDFRAMES", "RESET");
		}
		#endregion

		#region ClearRegister
		internal void ClearRegister()
		{
			WsGvcpCall("WRITEREG", "CLEAR", 0);
		}
		#endregion

		#region SetLinescanRate
		public void SetLinescanRate(int rate)
		{
			WsGvcpCall("WRITEREG", "LINESCANRATE", rate);

			if (!_isStopped)
				return;

			WsGvcpCall("STARTSENDFRAMES", "LINESCANRATE");
		}
		#endregion

		#region SetAutoGain
		/// <summary>
		/// With AutoExposure off, only GAIN is written and AUTOGAIN is left untouched. With
		/// AutoExposure on and `on` false, AUTOGAIN OFF is written, then GAIN. With both on, only
		/// AUTOGAIN ON is written.
		/// </summary>
		internal void SetGain(bool on, int gain)
		{
			if (_opti.Settings.AutoExposure)
			{
				WsGvcpCall("WRITEREG", "AUTOGAIN", on ? "ON" : "OFF");

				if (_isStopped)
					WsGvcpCall("STARTSENDFRAMES", "AUTOGAIN");
			}

			if (_opti.Settings.AutoExposure && on)
				return;

			WsGvcpCall("WRITEREG", "GAIN", gain);

			if (_isStopped)
				WsGvcpCall("STARTSENDFRAMES", "GAIN");
		}
		#endregion

		#region SetAutoIris
		public void SetAutoIris(bool on)
		{
			WsGvcpCall("WRITEREG", "AUTOIRIS", on ? "ON" : "OFF");

			if (!_isStopped)
				return;

			WsGvcpCall("STARTSENDFRAMES", "AUTOIRIS");
		}
		#endregion
		#endregion

		#region Motors
		
		#region SetFocus
		public void SetFocus(bool focusNear)
		{
			var dir = focusNear ? 1 : -1;
			// The arguments to SetMotor are start speed, maximum and step. Focus therefore ramps
			// 30, 45, 60, 75, 90, 100.
			SetMotor("MOTORFOCUS", dir, 30, 100, 15);
		}
		#endregion

		#region SetIris
		public void SetIris(bool isBright)
		{
			var dir = isBright ? 1 : -1;
			SetMotor("MOTORIRIS", dir, 30, 100, 15);
		}
		#endregion

		#region SetZoom
		public void SetZoom(bool zoomIn)
		{
			var dir = zoomIn ? 1 : -1;
			SetMotor("MOTORZOOM", dir, 30, 100, 20);
		}
		#endregion

		#region SetPan
		public void SetPan(bool isLeft)
		{
			var dir = isLeft ? 1 : -1;
			SetMotor("MOTORPAN", dir, 50, 100, 10);
		}
		#endregion

		#region SetTilt
		public void SetTilt(bool isUp)
		{
			// Unlike the other motors, the positive direction here is "down".
			var dir = isUp ? -1 : 1;
			SetMotor("MOTORTILT", dir, 50, 100, 10);
		}
		#endregion

		#region SetRoll
		public void SetRoll(bool isLeft)
		{
			var dir = isLeft ? 1 : -1;
			SetMotor("MOTORROLL", dir, 50, 100, 10);
		}
		#endregion

		#region SetMotor
		/// <summary>
		/// The first call for a motor creates its entry and writes the signed start speed at once;
		/// SetZoom(false), for example, writes -30. Later calls only refresh LatestClicking and the
		/// direction, and a changed direction reaches the device at the next 2-second step. Callers
		/// must repeat the call at intervals under 0.5 s to keep the motor running.
		/// </summary>
		internal void SetMotor(string motor, int direction, int start, int maxValue, int increaseValue)
		{
			// The motor loop reads and removes entries on its own thread
			lock (_motorInfo)
			{
				if (!_motorInfo.ContainsKey(motor))
				{
					var newMotorInfo = new MotorInfo
					{
						CurrentValue = start,
						StartedClicking = DateTime.Now,
						LatestClicking = DateTime.Now,
						MaximumValue = maxValue,
						IncreaseValue = increaseValue,
						Direction = direction,
						LastIncrease = DateTime.Now
					};

					_motorInfo[motor] = newMotorInfo;

					var newVal = newMotorInfo.Direction*newMotorInfo.CurrentValue;
					WsGvcpCall("WRITEREG", motor, newVal);
				}
				else
				{
					_motorInfo[motor].LatestClicking = DateTime.Now;

					// Update direction since it may be changed
					_motorInfo[motor].Direction = direction;
				}
			}
		}
		#endregion

		#region MotorCheckLoop
		/// <summary>
		/// Every 100 ms: a motor with no SetMotor call for more than 0.5 s gets 0 written and its
		/// entry removed. Otherwise, every 2 s, its speed grows by its step up to the maximum and
		/// the signed speed is written again. Zoom, for example, goes 30, 50, 70, 90, then 110
		/// capped to 100.
		/// </summary>
		private void MotorCheckLoop()
		{
			while(true)
				try
				{
					lock (_motorInfo)
					{
						var keysToDelete = new List<string>();

						// The dictionary is read here while SetMotor adds entries from other threads,
						// so both hold its lock.
						foreach (KeyValuePair<string, MotorInfo> motor in _motorInfo)
						{
							var key = motor.Key;
							var motorInfo = motor.Value;

							var now = DateTime.Now;

							var sub = now.Subtract(motorInfo.LatestClicking);
							if (sub.TotalSeconds > 0.5)
							{
								WsGvcpCall("WRITEREG", key, 0);
								// Removal waits until after the foreach, because changing a
								// Dictionary while enumerating it throws.
								keysToDelete.Add(key);
								continue;
							}

							now = DateTime.Now;

							sub = now.Subtract(motorInfo.LastIncrease);
							if (sub.TotalSeconds >= 2.0)
							{
								// The timer is reset even at maximum speed, so the value, with any
								// new direction, is still resent every 2 s.
								motorInfo.LastIncrease = DateTime.Now;

								if (motorInfo.CurrentValue < motorInfo.MaximumValue)
								{
									motorInfo.CurrentValue += motorInfo.IncreaseValue;

									if (motorInfo.CurrentValue > motorInfo.MaximumValue)
										motorInfo.CurrentValue = motorInfo.MaximumValue;
								}
							}
							else
								continue;

							var newVal = motorInfo.Direction * motorInfo.CurrentValue;
							WsGvcpCall("WRITEREG", key, newVal);
						}

						foreach (var keyToDelete in keysToDelete)
							_motorInfo.Remove(keyToDelete);
					}

					Thread.Sleep(100);
				}
				catch (ThreadAbortException)
				{
					// A ThreadAbortException ends the loop. Any other exception is logged and the
					// loop goes on.
					break;
				}
				catch (Exception ex)
				{
					_opti.Log.Log("Exception in motor thread", ex);
				}
		}
		#endregion

		#region CloseWebSocket
		/// <summary>
		/// Sends the same command as ResetUserSetting; it does not close the socket itself.
		/// </summary>
		internal void Close()
		{
			WsGvcpCall("RESETUSERSET", "USERSET1");
		}
		#endregion
		#endregion

		#region Motor
		#region SetAutoFocusFull
		public void SetAutoFocusFull()
		{
			// This is the same write MotorCheckLoop makes when a focus entry expires. A live
			// MOTORFOCUS entry in _motorInfo will write its own value again at its next step.
			WsGvcpCall("WRITEREG", "MOTORFOCUS", 0);
		}
		#endregion

		#region SetAutoFocusFast
		public void SetAutoFocusFast()
		{
			WsGvcpCall("WRITEREG", "FAST", 0);
		}
		#endregion

		#region SetZoomMin
		internal void SetZoomMin()
		{
			WsGvcpCall("CALIB", "ZOOMMIN");
		}
		#endregion

		#endregion

		#region RequestFrames
		/// <summary>
		/// Request image over websocket
		/// </summary>
		/// <param name="timestamp">Time of day of the requested frame</param>
		/// <param name="date">Day of the requested frame</param>
		/// <param name="rewindTime">Optional time to go back from the timestamp</param>
		/// <returns>Requested time in microseconds since 1970</returns>
		public long RequestFrames(Time timestamp, DateTime date, Time rewindTime)
		{
			// The date is cut to midnight, then the timestamp's whole milliseconds are added as
			// ticks, at 10000 ticks per millisecond.
			date = date.Date;

			date = date.AddTicks((long) timestamp.TotalMilliseconds*10000);

			// The rewind is subtracted only when it is positive.
			if (rewindTime != null && rewindTime.Value > 0)
				date = date.Subtract(rewindTime.ToTimeSpan());

			// 621355968000000000 is the tick count of 1970-01-01. Dividing the difference by 10000
			// gives milliseconds, and multiplying by 1000 gives microseconds at whole-millisecond
			// resolution. For example, 1970-01-02 00:00:00.500 gives 86400500 ms, which is
			// 86400500000 µs. No time zone conversion is made.
			var par2 = ((date.Ticks - 621355968000000000)/10000)*1000;

			WsGvcpCall("WRITEREG", "GIVEMEPREVIEWFRAMES", par2);

			return par2;
		}
		#endregion
		
	}
}
