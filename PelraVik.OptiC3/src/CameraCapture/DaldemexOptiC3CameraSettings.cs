using System.Xml.Serialization;
using PelraVik.OptiC3;

namespace evdaro.CameraCapture
{
    public class DaldemexOptiC3CameraSettings : CameraCaptureSettings
    {
        public OptiC3Settings Settings { get; set; } = new OptiC3Settings();

        /// <summary>The live camera, while the settings window shows it; never saved.</summary>
        [XmlIgnore]
        public object InstanceTag { get; set; }
    }
}
