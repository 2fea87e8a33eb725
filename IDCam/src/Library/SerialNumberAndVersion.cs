using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IDCam.Library
{
    /// <summary>
    /// A camera serial number with its firmware version, as the lists of supported cameras hold
    /// them: one "serial;firmware" line each.
    /// </summary>
    public class SerialNumberAndVersion
    {
        public string SerialNumber { get; set; }

        public string FirmwareVersion { get; set; }

        /// <summary>The rows of the file; none when it is missing.</summary>
        public static List<SerialNumberAndVersion> FromCsv(string path)
        {
            if (!File.Exists(path))
                return new List<SerialNumberAndVersion>();
            return File.ReadAllLines(path)
                .Where(line => line.Trim().Length > 0)
                .Select(line => line.Split(';'))
                .Select(parts => new SerialNumberAndVersion { SerialNumber = parts[0].Trim(), FirmwareVersion = parts.Length > 1 ? parts[1].Trim() : "" })
                .ToList();
        }

        public static bool IsFirmwareSupported(string serialNumber, List<SerialNumberAndVersion> list)
        {
            return !string.IsNullOrEmpty(serialNumber)
                && list.Any(row => string.Equals(row.SerialNumber, serialNumber.Trim(), StringComparison.OrdinalIgnoreCase));
        }
    }
}
