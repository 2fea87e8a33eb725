using System;

namespace evdaro.Communication.Serial
{
    /// <summary>
    /// Event args for the PinChanged event
    /// </summary>
    public class SerialPinChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The serial pin
        /// </summary>
        private SerialPins pin;

        /// <summary>
        /// Is the pin high or low?
        /// </summary>
        private bool isSet;

        /// <summary>
        /// The serial pin
        /// </summary>
        public SerialPins Pin
        {
            get
            {
                return pin;
            }
            set
            {
                this.pin = value;
            }
        }

        /// <summary>
        /// Is the pin held high or low?
        /// </summary>
        public bool IsSet
        {
            get
            {
                return isSet;
            }
            set
            {
                this.isSet = value;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pin"></param>
        /// <param name="isSet"></param>
        public SerialPinChangedEventArgs(SerialPins pin, bool isSet)
        {
            this.Pin = pin;
            this.IsSet = isSet;
        }
    }
}
