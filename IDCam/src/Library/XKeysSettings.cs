using System.ComponentModel;
using evdaro.Settings;
using evdaro.XKeys;

namespace IDCam.Library
{
    /// <summary>
    /// Class representing settings of XKeys
    /// </summary>
    [System.Serializable]
    [TypeConverter(typeof (ExpandableConverter<XKeysSettings>))]
    public class XKeysSettings
    {
        /// <summary>
        /// Gets or sets the xkeys settings.
        /// </summary>
        /// <value>The xkeys settings.</value>
        public XKeysManagerSettings XKeys { get; set; } = new XKeysManagerSettings();

        /// <summary>
        /// Gets or sets the key mappings.
        /// </summary>
        /// <value>The key mappings.</value>
        public XKeysKeyMapping[] KeyMappings { get; set; } = new XKeysKeyMapping[0];
    }

    /// <summary>
    /// Class representing the Key Mapping of XKeys
    /// </summary>
    [System.Serializable]
    [TypeConverter(typeof (ExpandableConverter<XKeysKeyMapping>))]
    public class XKeysKeyMapping
    {
        /// <summary>
        /// Gets or sets the device number.
        /// </summary>
        /// <value>The device number.</value>
        public int DeviceNumber { get; set; }

        /// <summary>
        /// Gets or sets the column.
        /// </summary>
        /// <value>The column.</value>
        public int Column { get; set; }

        /// <summary>
        /// Gets or sets the row.
        /// </summary>
        /// <value>The row.</value>
        public int Row { get; set; }

        /// <summary>
        /// Gets or sets the meaning.
        /// </summary>
        /// <value>The meaning.</value>
        public CameraManager.KeyboardMeanings Meaning { get; set; }
    }
}
