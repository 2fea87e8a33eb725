/*
 * Loads Intel HEX text into a flat byte image and records which address ranges were filled. The
 * constructor fills a MemorySize buffer with 0xFF, then ReadMemoryRegions reads line by line and
 * hands each line to ParseLine. ParseLine checks the checksum and stores data bytes at the current
 * base address plus the record offset. It grows or starts MemoryRegion entries, and extended
 * address records change the base for later data records. Reading ends at an end-of-file record or
 * the end of the stream, and MemorySize then becomes the span of filled addresses. Callers copy
 * out or patch bytes and compute a CRC over the image.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Diagnostics;
using Daldemex.WTN.Utility.Exceptions;

namespace Daldemex.WTN.Utility {
    public class IntelHexFile {
        /// <summary>
        /// Default buffer size; a data byte at or above the buffer length throws
        /// IndexOutOfRangeException while parsing.
        /// </summary>
        private const int MAX_MEMSIZE = 262144; // 256 kByte
        protected const byte EMPTY_MEMORY = 0xff;

        private byte[] _memory;
        /// <summary>
        /// Stays open after loading and is closed only by the finalizer.
        /// </summary>
        private BinaryReader _binReader;

        private byte[] Memory {
            get { return _memory; }
            set { _memory = value; }
        }

        /// <summary>
        /// Before loading, this is the buffer length. After loading it is overwritten with last
        /// minus first filled address plus one, while the buffer keeps its first length.
        /// </summary>
        public uint MemorySize { get; set; }

        public string FileName { get; set; }

        public enum RecordType : byte {
            Data = 00,
            EndOfFile = 01,
            ExtendedSegmentAddress = 02,
            StartSegmentAddress = 03,
            ExtendedLinearAddress = 04,
            StartLinearAddress = 05,
            /// <summary>
            /// Values above 6 have no member here and reach the default branch in ParseLine.
            /// </summary>
            ILLEGAL = 06
        }


        public IntelHexFile(BinaryReader binaryReader, uint memorySize = MAX_MEMSIZE)
            : this(null, binaryReader, memorySize) {
        }

        public IntelHexFile(string filename, BinaryReader binaryReader, uint memorySize = MAX_MEMSIZE) {
            this._binReader = binaryReader;
            this.FileName = filename;
            this.MemorySize = memorySize;

            // All parsing runs inside the constructor, so a malformed file surfaces as an
            // exception from construction.
            ReadMemoryRegions();
        }

        /// <summary>
        /// The reader and its stream are closed only when the garbage collector finalizes this
        /// object, not when loading ends.
        /// </summary>
        ~IntelHexFile() {
            if (_binReader != null) {
                _binReader.Close();
            }
        }

        public byte[] ReadLineToByteArray() {
            return LineToByteArr(ReadLine());
        }

        /// <summary>
        /// Reads one byte at a time up to 0x0A or the end of the stream. The newline is dropped,
        /// but a preceding carriage return is kept, and at the end of the stream an empty string
        /// comes back.
        /// </summary>
        private string ReadLine() {
            string line = "";
            bool end = false;
            while (_binReader.BaseStream.Position < _binReader.BaseStream.Length && !end) {
                byte b;
                b = _binReader.ReadByte();
                if (b == 0x0a) {
                    end = true;
                } else {
                    line += ((char)b).ToString();
                }
            }
            return line;
        }


        private byte[] LineToByteArr(string line) {
            // For a line with N byte pairs before the checksum pair, the array gets N+1 entries
            // and the last stays 0. ":00000001FF" gives {00,00,00,01,00}, and the extra zero
            // leaves the checksum sum unchanged.
            byte[] arr = new byte[(line.Length - 1) / 2];
            int i;
            for (i = 1; i < line.Length - 2; i += 2) {
                arr[i / 2] = Convert.ToByte(line.Substring(i, 2), 16);
            }
            return arr;
        }

        private byte GetChecksum(string line) {
            // The last two characters form the record's checksum byte.
            return Convert.ToByte(line.Substring(line.Length - 2, 2), 16);
        }

        /// <summary>
        /// Parst eine einzelne Zeile aus einer HEX-Datei und liefert TRUE, wenn es die
        /// letze Zeile der Datei war, ansonsten FALSE.
        /// </summary>
        /// <param name="linenumber"></param>
        /// <param name="line"></param>
        /// <returns></returns>
        private bool ParseLine(int linenumber, string line) {
            // Lines not starting with ':', including empty ones, are reported on the console and
            // skipped.
            if (line.Length > 0 && line[0] == ':') {
                RecordType rectype;
                byte[] data;
                byte checksum, newchecksum;
                int cnt;
                uint addr;

                data = LineToByteArr(line);
                checksum = GetChecksum(line);

                // Calc checksum
                newchecksum = 0;
                for (int i = 0; i < data.Length; i++) {
                    newchecksum += data[i];
                }

                // Two's complement of the wrapped byte sum. For ":00000001FF" the sum is 0x01, and
                // (0x01 ^ 0xFF) + 1 = 0xFF matches.
                newchecksum = (byte)((newchecksum ^ 0xff) + 1);

                if (newchecksum != checksum) {
                    Trace.WriteLine("LINE WITH ILLEGAL CHECKSUM : " + newchecksum);
                    throw new InvalidHexFileException();
                }

                cnt = data[0];
                // 16-bit record offset, stored big-endian in bytes 1 and 2.
                addr = ((uint)(data[1] & 0xff) << 8) |
                       ((uint)(data[2] & 0xff));
                // Enum.ToObject accepts any byte value, so an unknown type becomes an unnamed enum
                // value and not an error.
                rectype = (RecordType)Enum.ToObject(typeof(RecordType), data[3]);

                switch (rectype) {
                    case RecordType.Data:

                        for (uint i = 0; i < cnt; i++) {
                            byte b;

                            b = data[4 + i];
                            // Absolute address: base 0x10000 plus offset 0x0100 plus i.
                            uint baseaddr = (_currentBaseAddress + addr + i);
                            Memory[baseaddr] = b;

                            /* 
                             * Go through all already found memory blocks and 
                             * check if the consecutive address 
                             * (last block address + size) fits.
                             * If so increase block size, if not create a new block.
                             */
                            bool addressFitsAnywhere = false;
                            // Regions are never merged. A byte that continues a region extends it,
                            // while a record starting elsewhere opens a new region even if it
                            // later runs into an existing region's start.
                            foreach (MemoryRegion exMemRegion in _memoryRegions) {
                                if (exMemRegion.StartAddress + exMemRegion.Size == baseaddr) {
                                    exMemRegion.IncreaseSize();
                                    addressFitsAnywhere = true;
                                }
                            }
                            if (!addressFitsAnywhere) {
                                MemoryRegion newMemRegion = new MemoryRegion(baseaddr);
                                newMemRegion.IncreaseSize();
                                _memoryRegions.Add(newMemRegion);
                            }
                        }

                        break;
                    case RecordType.EndOfFile:

                        // Returning true stops ReadMemoryRegions, so any lines after this record
                        // are never read.
                        return true;
                    case RecordType.ExtendedLinearAddress:

                        addr = ((uint)(data[4] & 0xff) << 8) |
                               ((uint)(data[5] & 0xff));
                        // The upper 16 bits of later addresses: value 0x0001 gives base 0x10000.
                        _currentBaseAddress = (addr << 16);

                        break;
                    case RecordType.ExtendedSegmentAddress:

                        addr = ((uint)(data[4] & 0xff) << 8) |
                               ((uint)(data[5] & 0xff));
                        // Segment value times 16: 0x1000 gives base 0x10000.
                        _currentBaseAddress = (addr * 16);

                        break;
                    case RecordType.StartLinearAddress:

                        // Start address records carry no memory bytes and change nothing.
                        break;
                    case RecordType.StartSegmentAddress:

                        break;
                    case RecordType.ILLEGAL:
                        Console.WriteLine("  Ignoring line with illegal record type " + linenumber + "->" + line);
                        break;

                    default:
                        Console.WriteLine("  Ignoring line with illegal record type " + linenumber + "->" + line);
                        break;
                }
            } else {
                Console.WriteLine("  Ignoring illegal line " + linenumber + "->" + line);
            }
            return false;
        }

        /// <summary>
        /// A contiguous run of filled addresses, grown one byte at a time whenever ParseLine stores
        /// a byte at StartAddress + Size.
        /// </summary>
        public class MemoryRegion {
            public uint StartAddress { get; set; }
            public uint Size { get; set; }

            public MemoryRegion(uint startAddress) {
                this.StartAddress = startAddress;
                this.Size = 0;
            }

            public void IncreaseSize() {
                Size++;
            }

            public override string ToString() {
                return string.Format("Start address: 0x{0:x}, Size: {1} [byte]", StartAddress, Size);
            }
        }

        /// <summary>
        /// Kept in order of first appearance, not sorted by address.
        /// </summary>
        private List<MemoryRegion> _memoryRegions = new List<MemoryRegion>();
        /// <summary>
        /// Applies to every following data record until the next extended address record; it starts
        /// at 0.
        /// </summary>
        private uint _currentBaseAddress = 0x00;

        /// <summary>
        /// Matches only an exact start address and returns null otherwise.
        /// </summary>
        public MemoryRegion GetMemoryRegion(uint startAddr) {
            foreach (var memReg in _memoryRegions) {
                if (memReg.StartAddress == startAddr) {
                    return memReg;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the live list, so changes by the caller affect this object.
        /// </summary>
        public List<MemoryRegion> GetMemoryRegions() {
            return _memoryRegions;
        }

        public void PrintMemoryRegions() {
            Console.WriteLine("Memory regions:");
            Console.WriteLine("  (count = " + _memoryRegions.Count + ")");

            foreach (MemoryRegion memReg in _memoryRegions) {
                Console.WriteLine(memReg);
            }
        }

        public uint GetFirstAddress() {
            if (_memoryRegions.Count == 0) {
                // uint.MaxValue stands for "no data read".
                return uint.MaxValue;
            }
            uint minAddr = _memoryRegions[0].StartAddress;
            foreach (MemoryRegion memReg in _memoryRegions) {
                if (memReg.StartAddress < minAddr) {
                    minAddr = memReg.StartAddress;
                }
            }
            return minAddr;
        }

        public uint GetLastAddress() {
            if (_memoryRegions.Count == 0) {
                return uint.MaxValue;
            }
            uint maxAddr = _memoryRegions[0].StartAddress + _memoryRegions[0].Size;
            foreach (MemoryRegion memReg in _memoryRegions) {
                if (memReg.StartAddress + memReg.Size > maxAddr) {
                    maxAddr = memReg.StartAddress + memReg.Size;
                }
            }
            // End is exclusive, so one is subtracted: a region at 0x1000 with size 0x10 gives
            // 0x100F.
            return maxAddr - 1;
        }

        private void ReadMemoryRegions() {
            this.Memory = new byte[this.MemorySize];
            for (int i = 0; i < Memory.Length; i++) {
                Memory[i] = EMPTY_MEMORY;
            }

            int linenumber = 0;
            bool endOfFile = false;
            while (_binReader.BaseStream.Position < _binReader.BaseStream.Length && !endOfFile) {
                string line = ReadLine();
                // Drops carriage returns so CRLF files parse like LF files.
                line = line.Replace("\r", "");

                endOfFile = ParseLine(linenumber, line);

                linenumber++;
            }

            // With regions 0x1000 (size 0x10) and 0x2000 (size 4), this gives 0x2003 - 0x1000 + 1
            // = 0x1004. With no data, both ends are uint.MaxValue, which gives 1.
            this.MemorySize = GetLastAddress() - GetFirstAddress() + 1;
        }


        /// <summary>
        /// Liest das Memory ab srcAddr (aus der HEX-Datei) in den
        /// übergebenen Puffer dst ab startOffset mit der Länge length.
        /// </summary>
        /// <param name="srcAddr"></param>
        /// <param name="dst"></param>
        /// <param name="startOffset"></param>
        /// <param name="length"></param>        
        public void ReadMemory(UInt32 srcAddr, byte[] dst, int startOffset, uint length) {
            // Array.Copy throws if the range runs past either array.
            Array.Copy(this.Memory, srcAddr, dst, startOffset, length);
        }

        public void WriteMemory(uint addr, ushort value) {
            // BitConverter uses the machine's byte order, which is little-endian on common x86 and
            // ARM systems.
            Array.Copy(BitConverter.GetBytes(value), 0, Memory, addr, 2);
        }

        public void WriteMemory(uint addr, uint value) {
            Array.Copy(BitConverter.GetBytes(value), 0, Memory, addr, 4);
        }

        /// <summary>
        /// Static, so one calculator instance is shared by all IntelHexFile objects.
        /// </summary>
        private static CRC16Calculator _crcCalculator = CRC16CalculatorMsp430.CFDefault;

        /// <summary>
        /// Berechnet den CRC16 der Bootloader-Firmware (IntelHex-Datei) ab srcAddr bis letzte von Daldemex belegte (mem Addr - 1)
        /// </summary>
        /// <param name="sourceAddr">Startaddresse der Daldemex-Firmware</param>
        /// <returns>CRC16</returns>
        public ushort CalculateMemoryCRC(uint sourceAddr) {
            // The range is sourceAddr + 2 up to but excluding sourceAddr + MemorySize, so the
            // first two bytes are left out. With sourceAddr 0x4000 and MemorySize 0x100, bytes
            // 0x4002 to 0x40FF are covered.
            return _crcCalculator.CalcCRC16(Memory, (int)sourceAddr + 2, (int)(sourceAddr + MemorySize));
        }
    }
}
