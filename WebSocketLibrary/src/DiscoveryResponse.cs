/*
 * Mirrors the binary layout of a UDP discovery reply, so a 256-byte buffer maps field by field
 * onto this struct. LayoutKind.Sequential keeps declaration order. The first 36 bytes are
 * single-byte fields plus a 6-byte MAC. Eleven uints follow, from offset 36 to 80, and six fixed
 * byte blocks run from 80 to 256. Offset 36 is already a multiple of 4, so no padding is inserted
 * before the first uint. Values split into MSB/LSB or B3..B0 bytes keep their wire order.
 */
using System.Runtime.InteropServices;

namespace WebSocketLibrary
{
  //------------------------------------------------------------------------
  // UDP UDP DiscoveryResponse Ref STR1D01a.docx USeage Document V1.0 15-01-29.pdf
  //------------------------------------------------------------------------

  [StructLayout(LayoutKind.Sequential)]
  public struct DiscoveryResponse
  {
    /// <summary>
    /// Each MSB/LSB pair forms one 16-bit value sent high byte first: (MSB &lt;&lt; 8) | LSB, so
    /// 0x01 and 0x02 give 258.
    /// </summary>
    public byte                                   StatusMSB;
    public byte                                   StatusLSB;

    public byte                                   AnswerMSB;
    public byte                                   AnswerLSB;

    public byte                                   LengthMSB;
    public byte                                   LengthLSB;

    public byte                                   Ack_IdMSB;
    public byte                                   Ack_IdLSB;

    public byte                                   SpecVerMajorMSB;
    public byte                                   SpecVerMajorLSB;

    public byte                                   SpecVerMinorMSB;
    public byte                                   SpecVerMinorLSB;

    public byte                                   DeviceModeB3;
    public byte                                   DeviceModeB2;

    public byte                                   DeviceModeB1;
    public byte                                   DeviceModeB0;

    public byte                                   Res0MSB;
    public byte                                   Res0LSB;
   
    /// <summary>
    /// Marshalled as exactly 6 inline bytes at offset 18; in a default-constructed struct this
    /// array is null until it is assigned or marshalled.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
    public byte[]                                 MacAddress;

    public byte                                   IPConfigOptionsB3;
    public byte                                   IPConfigOptionsB2;

    public byte                                   IPConfigOptionsB1;
    public byte                                   IPConfigOptionsB0;

    public byte                                   IPConfigCurrentB3;
    public byte                                   IPConfigCurrentB2;

    public byte                                   IPConfigCurrentB1;
    public byte                                   IPConfigCurrentB0;

    public byte                                   DALDEMEXSpecificB3;
    public byte                                   DALDEMEXSpecificB2;

    public byte                                   DALDEMEXSpecificB1;
    public byte                                   DALDEMEXSpecificB0;

    public uint                                   Reserved2;

    public uint                                   Reserved3;

    /// <summary>
    /// Sits at offset 44, with CurrentSubnetMask at 60 and DefaultGateway at 76. The four bytes of
    /// each uint are read in host byte order, so on a little-endian machine the first byte received
    /// becomes the least significant.
    /// </summary>
    public uint                                   CurrentCamIP;

    public uint                                   Reserved4;

    public uint                                   Reserved5;

    public uint                                   Reserved6;

    public uint                                   CurrentSubnetMask;

    public uint                                   Reserved7;

    public uint                                   Reserved8;

    public uint                                   Reserved9;

    public uint                                   DefaultGateway;

    /// <summary>
    /// These byte blocks start at offsets 80, 112, 144, 176, 224 and 240, and each takes its full
    /// SizeConst length in the layout.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
    public byte[]                                 ManufacturerName;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
    public byte[]                                 ModelName;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
    public byte[]                                 DeviceVersion;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
    public byte[]                                 ManuSpecificInfo;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public byte[]                                 SerialNumber;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public byte[]                                 UserDefinedName;
  } 
}
