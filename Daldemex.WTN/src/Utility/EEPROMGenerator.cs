/*
 * Builds an Intel HEX image of initial EEPROM contents for one device and can save it to a file.
 * GetHexFile writes three blocks through an IntelHexWriter over a MemoryStream: a 64-byte block at
 * 0x1800, a 46-byte block at 0x1880 and a 12-byte sequence-number block at 0x1900. Each of the
 * first two blocks starts with a little-endian CRC16 over its own bytes 2 to end, filled in only
 * after every other field is set. CreateHexFile saves the returned bytes.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace Daldemex.WTN.Utility {
    public static class EEPROMGenerator {
        private const String MESSAGE_SOURCE_FILTER_MASK = "FFFFFFFFFF";
        private const uint DEF_SEQ_NR = 0xFFFFFFFF;

        public static void CreateHexFile(String ieeeAddr, int deviceType, byte deviceFlags, int groupId, int radioChannel, int transmitPowerMode, int bananaChannel, int batteryType, int gazBaudrate, int chdataBaudrate, int serialdataBaudrate, int flankenmodus, uint seqNr = DEF_SEQ_NR) {
            byte[] arr = GetHexFile(ieeeAddr, deviceType, deviceFlags, groupId, radioChannel, transmitPowerMode, bananaChannel, batteryType, gazBaudrate, chdataBaudrate, serialdataBaudrate, flankenmodus, seqNr);

            // Relative name, so the file lands in the current working directory.
            string filename = "eeprom_init_" + ieeeAddr + ".hex";

            Trace.WriteLine("creating HEX file: " + filename + " / " + arr.Length);
            // FileMode.Create overwrites an existing file of the same name.
            Stream fstream = new FileStream(filename, FileMode.Create, FileAccess.Write);
            fstream.Write(arr, 0, arr.Length);
            fstream.Close();
        }

        public static byte[] GetHexFile(String ieeeAddr, int deviceType, byte deviceFlags, int groupID, int radioChannel, int transmitPowerMode, int bananaChannel, int batteryType, int gazBaudrate, int chdataBaudrate, int serialdataBaudrate, int flankenmodus, uint seqNr = DEF_SEQ_NR) {
            // The start address given here is replaced right away by SetAddress below.
            IntelHexWriter writer = new IntelHexWriter(new StreamWriter(new MemoryStream()), 0x1800);

            CRC16Calculator crcCalc = CRC16CalculatorMsp430.CFDefault;

            // EEPROMInitdata (addr = 0x1800)
            writer.SetAddress(0x1800);

            byte[] data = new byte[64];
            int i;


            // MsgSrcDstAddr = IEEE Addr
            long tmp = Convert.ToInt64(ieeeAddr, 16);
            // Stores the parsed 64-bit value little-endian in bytes 2 to 9: "0011223344556677"
            // puts 0x77 in data[2] and 0x00 in data[9]. A string that is not hex or is longer than
            // 16 digits makes Convert.ToInt64 throw.
            for (i = 0; i < 8; i++) {
                data[2 + i] = (byte)(tmp & 0xff);
                tmp = tmp >> 8;
            }

            // MsgSrcDstFilter = all = 0xFF..FF
            tmp = Convert.ToInt64(MESSAGE_SOURCE_FILTER_MASK, 16);
            // Only the low five bytes of the mask are used, so bytes 10 to 14 all become 0xFF.
            for (i = 0; i < 5; i++) {
                data[10 + i] = (byte)(tmp & 0xff);
                tmp = tmp >> 8;
            }
            data[15] = deviceFlags;
            // deviceType is stored little-endian in bytes 16 and 17, and bits above 16 are
            // dropped.
            data[16] = (byte)(deviceType & 0x00ff);
            data[17] = (byte)((deviceType & 0xff00) >> 8);
            // Each setting keeps only its low byte: 300 is stored as 44.
            data[18] = (byte)(groupID & 0xff);
            data[19] = (byte)(radioChannel & 0xff);
            data[20] = (byte)(transmitPowerMode & 0xff);
            data[21] = (byte)(bananaChannel & 0xff);
            data[22] = (byte)(batteryType & 0xff);
            data[23] = (byte)(gazBaudrate & 0xff);
            data[24] = (byte)(chdataBaudrate & 0xff);
            data[25] = (byte)(serialdataBaudrate & 0xff);
            data[26] = (byte)(flankenmodus & 0xFF);
            data[27] = 0xff;
            data[28] = 0;
            // Add CRC
            i = crcCalc.CalcCRC16(data, 2);
            data[1] = (byte)((i >> 8) & 0xff);
            data[0] = (byte)(i & 0xff);

            writer.Write(data);

            // EEPROMDataGlobal (addr = 0x1880)
            writer.SetAddress(0x1880);

            data = new byte[46];

            // The settings from bytes 18 to 28 of the first block are repeated here at offsets 2
            // to 12, with their own CRC over bytes 2 to 45.
            data[2] = (byte)(groupID & 0xff);
            data[3] = (byte)(radioChannel & 0xff);
            data[4] = (byte)(transmitPowerMode & 0xff);
            data[5] = (byte)(bananaChannel & 0xff);
            data[6] = (byte)(batteryType & 0xff);
            data[7] = (byte)(gazBaudrate & 0xff);
            data[8] = (byte)(chdataBaudrate & 0xff);
            data[9] = (byte)(serialdataBaudrate & 0xff);
            data[10] = (byte)(flankenmodus & 0xff);
            data[11] = 0xff;
            data[12] = 0;
            // Add CRC
            i = crcCalc.CalcCRC16(data, 2);
            data[1] = (byte)((i >> 8) & 0xff);
            data[0] = (byte)(i & 0xff);

            writer.Write(data);

            // Initial sequence number (addr = 0x1900)
            writer.SetAddress(0x1900);

            data = new byte[12];
            // Three identical big-endian copies of seqNr, unlike the little-endian CRCs: the
            // default 0xFFFFFFFF gives twelve 0xFF bytes.
            data[0] = data[4] = data[8] = (byte)((seqNr >> 24) & 0xff);
            data[1] = data[5] = data[9] = (byte)((seqNr >> 16) & 0xff);
            data[2] = data[6] = data[10] = (byte)((seqNr >> 8) & 0xff);
            data[3] = data[7] = data[11] = (byte)((seqNr >> 0) & 0xff);

            writer.Write(data);

            // Close adds the end-of-file record and returns the whole HEX text as bytes.
            return writer.Close();
        }
    }
}
