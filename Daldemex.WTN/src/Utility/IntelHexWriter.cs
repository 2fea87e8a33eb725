/*
 * Writes bytes as Intel HEX text to a StreamWriter. Bytes wait in a buffer and go out as type-00
 * data records of at most 255 bytes when the buffer fills, on Flush, or on SetAddress. SetAddress
 * flushes before moving, so queued bytes keep the old address. Each record advances the address by
 * its data length. Close writes the end-of-file record and reads the whole stream back, so the
 * underlying stream must be readable and seekable, like the MemoryStream in EEPROMGenerator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Daldemex.WTN.Utility {
    public class IntelHexWriter {
        public enum RecordType : byte {
            Data = 00,
            EndOfFile = 01,
            ExtendedSegmentAddress = 02,
            StartSegmentAddress = 03,
            ExtendedLinearAddress = 04,
            StartLinearAddress = 05,
            ILLEGAL = 06
        }

        /// <summary>
        /// 255 is the largest count a one-byte length field can hold.
        /// </summary>
        private const int MAXLINESIZE = 255;

        /// <summary>
        /// Only its low 16 bits go into a record, and this writer emits no extended address
        /// records.
        /// </summary>
        private int _address;
        private LinkedList<int> _buffer;
        private StreamWriter _writer;

        public IntelHexWriter(StreamWriter writer, int startAddress) {
            _writer = writer;
            _buffer = new LinkedList<int>();
            _address = startAddress;
        }

        public void SetAddress(int address) {
            Flush();
            _address = address;
        }

        public void Write(byte[] data) {
            foreach (byte b in data) {
                Write(b);
            }
        }

        /// <summary>
        /// Only the low byte of the int ends up in the record.
        /// </summary>
        public void Write(int b) {
            _buffer.AddLast(b);
            if (_buffer.Count >= MAXLINESIZE)
                Flush();
        }

        public void Flush() {
            if (_buffer.Count > 0) {
                while (_buffer.Count > 0) {
                    // Splits the buffer into chunks of up to 255 bytes. Each chunk is written with
                    // the address reached after the previous chunk.
                    int j = Math.Min(_buffer.Count, MAXLINESIZE);
                    int[] a = new int[j];
                    for (int i = 0; i < j; i++) {
                        a[i] = _buffer.First<int>();
                        _buffer.RemoveFirst();
                    }
                    WriteHEXLine(a, RecordType.Data);
                }
            }
            _writer.Flush();
        }

        /// <summary>
        /// Schließt den Inhalt des Writers ab (nach Außen keine Veränderung in der Datei)
        /// </summary>
        /// <returns>Byte-Array des geschriebenen Inhalts</returns>
        public byte[] Close() {
            Flush();
            // Flushes once more and puts address 0 into the end-of-file record, which comes out as
            // ":00000001FF".
            SetAddress(0);
            WriteHEXLine(new int[0], RecordType.EndOfFile);
            _writer.Flush();

            Stream stream = _writer.BaseStream;
            byte[] arr = new byte[stream.Length];

            stream.Seek(0, SeekOrigin.Begin);
            stream.Read(arr, 0, (int)stream.Length);

            // Closing the StreamWriter also closes its underlying stream, so the writer cannot be
            // used after this.
            _writer.Close();

            return arr;
        }


        /// <summary>
        /// Schreibt den byte-Array (Länge darf 255 nicht überschreiten!) in den Writer
        /// </summary>
        /// <param name="line">Zu schreibende Zeile</param>
        /// <param name="recordtype">Datensatztyp</param>
        public void WriteHEXLine(int[] line, RecordType recordtype) {
            // Layout is count, address high, address low, record type, data, checksum; each char
            // holds one byte value.
            char[] temp = new char[4 + line.Length + 1];

            // Länge der Datenbytes wird gesetzt
            temp[0] = (char)line.Length;

            // Aktuelle Adresse
            temp[1] = (char)((_address >> 8) & 0xFF);
            temp[2] = (char)(_address & 0xFF);

            // Datensatztyp
            temp[3] = (char)((byte)recordtype & 0xFF);

            // Datenbytes werden kopiert
            for (int i = 0; i < line.Length; i++)
                temp[4 + i] = (char)(line[i] & 0xFF);

            // Checksumme berechnen
            int j = 0;
            // Sums every byte except the checksum slot. For the end-of-file record the sum is
            // 0x01, so -1 & 0xFF gives 0xFF.
            for (int i = 0; i < temp.Length - 1; i++)
                j += temp[i] & 0xFF;

            // Checksumme in letztes Byte schreiben
            temp[temp.Length - 1] = (char)(-j & 0xFF);

            // Die einzelnen Bytes in den String übergeben und diesen in die Ausgabefelder schreiben
            _writer.Write(':');
            foreach (char c in temp) {
                // Each byte is written as two uppercase hex digits.
                _writer.Write(ByteUtils.ToAsciiString(ByteUtils.CharToHex(c)));
            }
            _writer.WriteLine();
            // The next record continues at the byte after this one.
            _address += line.Length;
        }
    }
}
