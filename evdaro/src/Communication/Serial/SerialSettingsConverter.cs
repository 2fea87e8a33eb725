using evdaro.Settings;

namespace evdaro.Communication.Serial
{
    /// <summary>
    /// Lets the property grid expand the serial settings while showing their ToString text.
    /// </summary>
    public class SerialSettingsConverter : ExpandableConverter<SerialSettings>
    {
    }
}
