/*
 * Receives newline-terminated text commands on a TCP server port (8888 by default) and turns each
 * one into an action on the shared camera manager. The base class raises LineReceived, which the
 * constructor wires to a dispatcher. The dispatcher splits each line on spaces and sends the
 * lowercased first token to a handler. Each handler checks its argument count and quietly ignores
 * lines that are too short.
 */
using evdaro.Assorted;
using evdaro.CameraCapture;
using evdaro.Communication;
using evdaro.Communication.Tcp;
using evdaro.Competition;
using System;
using System.ComponentModel;
using System.Linq;

namespace IDCam
{
	public class ExchangePort : Communication
	{
		CameraManager cameraManager;
		public event EventHandler<EventArgs> MotionDetected;

		public ExchangePort(ISynchronizeInvoke synchronizationObject, CameraManager cameraManager)
			: base(synchronizationObject, ExchangePort.DefaultSettings)
		{
			this.cameraManager = cameraManager;
			this.LineReceived += ExchangePort_LineReceived;
		}


		void ExchangePort_LineReceived(object sender, LineReceivedEventArgs e)
		{
			// With StringSplitOptions.None, doubled spaces produce empty tokens and shift later
			// arguments. Split always returns at least one element, so args[0] exists even for an
			// empty line.
			string[] args = e.Line.Split(new string[] { " " }, StringSplitOptions.None);
			string command = args[0].ToLower();

			//checks
			switch (command)
			{
				case "record_d":
					Record_D(args);
					return;

				case "init":
					Init(args);
					return;

				case "sync":
					Sync(args);
					return;

				case "new":
					NewCompetition(args);
					return;

				case "imp":
					Impulse(args);
					return;

				default:
					// These are substring tests, so a token such as "xmotion" also matches. Motion
					// is tested first, so a token containing both words is treated as motion.
					if (command.Contains("motion"))
					{
						MotionDetect(args);
						return;
					}
					if (command.Contains("evaluate"))
					{
						Evaluate(args);
						return;
					}
					break;
			}
		}

		void Evaluate(string[] args)
		{
			if (args.Length == 2)
			{
				Time t = new Time(args[1], true);
				// The Where filter keeps only this camera type, which is why the foreach cast to
				// DaldemexOptiC3Camera succeeds.
				var aoc3cams = cameraManager.Cameras.Where(cam => cam is DaldemexOptiC3Camera);
				foreach (DaldemexOptiC3Camera camera in aoc3cams)
				{
					camera.SyncToNextImpulse(t);
				}
				cameraManager.Logging.Log(string.Format("[ExchangePort] Sending {0}", t));
			}
		}
		#region Commands

		public static CommunicationSettings DefaultSettings
		{
			get
			{
				CommunicationSettings settings = new CommunicationSettings(CommunicationSettings.enumLayer.TcpServer, false);
				settings.TcpServerSettings.LocalPort = 8888;
				settings.LineEndDelimiter = new int[1] { '\n' };
				return settings;
			}
		}

		void MotionDetect(string[] args)
		{
			cameraManager.StartRecord(RecordMarker.RecordReasons.MotionDetected,
				null,
				false);
			// The event is raised through synchronizationObject after recording has started.
			evdaro.Assorted.Events.OnEvent<EventArgs>(MotionDetected, this, new EventArgs(), synchronizationObject);

		}

		void Impulse(string[] args)
		{
			// The expected form is "imp <channel> <time>": args[1] is the channel and args[2] is
			// the time.
			if (args.Length >= 3)
			{
				Time t = new Time(args[2], true);
				// The competition start time is set before recording begins, and the same Time
				// value is reused in the channel event.
				cameraManager.Competition.SetStarttime(t);
				cameraManager.StartRecord(RecordMarker.RecordReasons.Impulse,
					new evdaro.Communication.Timing.ChannelEventArgs()
					{
						Channel = args[1],
						Time = t
					},
					true,
					"Impulse on " + args[1]);
			}
		}

		void NewCompetition(string[] args)
		{
			if (args.Length >= 2)
			{
				string name = args[1];
				// The received name is converted to a safe filename, with underscores as the
				// replacement, before a competition is created.
				cameraManager.CreateNewCompetition(evdaro.Assorted.Environment.ToSafeFilename(name, "_", '_'));
			}
		}
		void Init(string[] args)
		{
			if (args.Length >= 2)
			{
				string type = args[1].ToLower();
				switch (type)
				{
					case "file":
						cameraManager.StartRecord(RecordMarker.RecordReasons.Impulse, null, false, "Start from file.");
						break;
					case "imp":
						cameraManager.StartRecord(RecordMarker.RecordReasons.Manual, null, false, "Manual start.");
						break;
					case "stop":
						cameraManager.StopRecord("Stop from device");
						break;
					default:
						break;
				}
			}
		}

		void Sync(string[] args)
		{
			if (args.Length >= 2)
			{
				Time t = new Time(args[1], true);
				cameraManager.UpdateCurrentTime(t, "Sync from device");
			}
		}


		void Record_D(string[] args)
		{
			// This only needs "record_d da"; a marker with no fields is still added.
			if (args.Length >= 2)
			{
				if (args[1].ToLower() == "da")
				{
					EvaluationMarker marker = new EvaluationMarker();
					// Arguments after "da" are read as key/value pairs. For example, "record_d da
					// hg 3 bn 5" sets Heat to "3" and Lane to "5". A trailing key with no value
					// gets null, and unknown keys are skipped together with their values.
					for (int j = 2; j < args.Length; j = j + 2)
					{
						string key = args[j].ToLower();
						string value = j + 1 < args.Length ? args[j + 1] : null;
						switch (key)
						{
							case "comp":
								marker.Competition = value;
								break;
							case "hg":
								marker.Heat = value;
								break;
							case "bn":
								marker.Lane = value;
								break;
							case "si":
								marker.Touch = value;
								break;
							case "sid":
								marker.Bib = value;
								break;
							case "time":
								marker.Timestamp = new Time(value, true);
								break;
							default:
								break;
						}
					}
					cameraManager.AddRecordDevice(marker);
				}
			}
		}

		#endregion
	}
}
