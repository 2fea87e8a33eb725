using evdaro.Communication.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;

namespace evdaro.Communication.Serial
{
    /// <summary>
    /// Configuration for serial port communication
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(SerialSettingsConverter))]
    public class SerialSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// The port
        /// </summary>
        private string port = "COM1";

        /// <summary>
        /// The baudrate
        /// </summary>
        private int baudrate = 38400;

        /// <summary>
        /// Handshake to use
        /// </summary>
        private Handshake handshake;

        /// <summary>
        /// Number of data bits
        /// </summary>
        private int databits = 8;

        /// <summary>
        /// The parity to use
        /// </summary>
        private Parity parity;

        /// <summary>
        /// The number of stopbits
        /// </summary>
        private StopBits stopbits = StopBits.One;

        /// <summary>
        /// The port
        /// </summary>
        [TypeConverter(typeof(PortConverter))]
        [LocalizedDisplayName("Port")]
        public string Port
        {
            get { return this.port; }
            set
            {
                this.port = value;
                // An empty property name tells listeners that every property may have changed, so
                // bindings re-read all values, including ones derived from ToString.
                OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// The baudrate
        /// </summary>
        [TypeConverter(typeof(BaudrateConverter))]
        [LocalizedDisplayName("Baudrate")]
        public int Baudrate
        {
            get { return this.baudrate; }
            set
            {
                this.baudrate = value;
                OnPropertyChanged("Baudrate");
                // Raised after the named notification, so the specific "Baudrate" listeners run
                // first and a full refresh follows.
                OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// The type of handshaking to use
        /// </summary>
        [LocalizedDisplayName("Handshake")]
        public Handshake Handshake
        {
            get { return this.handshake; }
            set
            {
                this.handshake = value; OnPropertyChanged("Handshake");
            }
        }

        /// <summary>
        /// INTERNAL
        /// </summary>
        [Browsable(false)]
        public int HandshakeIndex
        {
            get { return (int)this.Handshake; }
            set
            {
                // Goes through Handshake so the "Handshake" notification still fires. The int is
                // cast as is, with no check that it names a defined member.
                this.Handshake = (Handshake)value;
            }
        }

        /// <summary>
        /// The number of data bits
        /// </summary>
        [LocalizedDisplayName("Databits")]
        public int Databits
        {
            get { return this.databits; }
            set
            {
                // Out-of-range values are clamped, not rejected: 9 is stored as 8, and 0 or a
                // negative value as 5.
                if (value < 5)
                {
                    value = 5;
                }
                else if (value > 8)
                {
                    value = 8;
                }

                this.databits = value;
                OnPropertyChanged("Databits");
            }
        }

        /// <summary>
        /// The Parity to use
        /// </summary>
        [LocalizedDisplayName("Parity")]
        public Parity Parity
        {
            get { return this.parity; }
            set
            {
                this.parity = value;
                OnPropertyChanged("Parity");
            }
        }

        /// <summary>
        /// INTERNAL
        /// </summary>
        [Browsable(false)]
        public int ParityIndex
        {
            get { return (int)this.Parity; }
            set
            {
                // Goes through Parity so the "Parity" notification fires. Any int is cast without
                // a range check.
                this.Parity = (Parity)value;
            }
        }

        /// <summary>
        /// The number of stopbits to use
        /// </summary>
        [LocalizedDisplayName("Stopbits")]
        public StopBits Stopbits
        {
            get { return this.stopbits; }
            set
            {
                this.stopbits = value;
                OnPropertyChanged("Stopbits");
            }
        }

        /// <summary>
        /// INTERNAL
        /// </summary>
        [Browsable(false)]
        public int StopbitsIndex
        {
            get { return (int)this.Stopbits; }
            set
            {
                // Goes through Stopbits so the "Stopbits" notification fires. Any int is cast
                // without a range check.
                this.Stopbits = (StopBits)value;
            }
        }

        /// <summary>
        /// Auto-property, so changing it raises no PropertyChanged.
        /// </summary>
        [LocalizedDisplayName("UseHardwareHandshakeWhenNone")]
        [LocalizedDescription("UseHardwareHandshakeWhenNone")]
        public bool UseHardwareHandshakeWhenNone { get; set; } = true;
        /// <summary>
        /// Returns the string representation of the settings
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Comma-separated in a fixed order: port, baudrate, handshake, databits, parity,
            // stopbits. With the defaults this gives "COM1,38400,None,8,None,One".
            return Port + "," + Baudrate + "," + Handshake.ToString() + "," + Databits + "," + Parity + "," + Stopbits;
        }

        /// <summary>
        /// Returns the short representation of the settings, i.e. a description of the serial port, without any further info
        /// </summary>
        /// <returns></returns>
        public string ToShortString()
        {
            return Port;
        }

        /// <summary>
        /// Event indicating that the user changed a setting
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, and this check keeps the setters from
            // throwing.
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }


    public class PortConverter : StringConverter
    {
        /// <summary>
        /// Indicates that this converter can populate a list of possible values
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Populates the list of available ports
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Queried each time the list is requested, so the offered ports reflect the moment the
            // list is shown.
            return new StandardValuesCollection(SerialPort.AvailablePorts);
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // Non-exclusive, so a port name not in the list can still be typed in.
            return false;
        }
    }

    public class BaudrateConverter : Int32Converter
    {
        /// <summary>
        /// Indicates that this converter can populate a list of possible values
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Populates the list of available baudrates
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Suggestions only. Because the list is not exclusive, other rates such as 115200 can
            // still be entered.
            return new StandardValuesCollection(new List<int>() { 2400, 4800, 9600, 19200, 38400 });
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }
    }
}
