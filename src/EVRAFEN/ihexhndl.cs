/*
 * Reads an Intel HEX file into a flat byte array and exposes that array as 32-bit words.
 * IntelHexLine decodes one text record and verifies its checksum. FirmwareImage reads the file
 * twice through it: first to find the highest address written, then, after rewinding, to fill an
 * array of that size that starts as all 0xFF. Only data (type 0), extended linear address (type 4)
 * and end-of-file (type 1) records are acted on.
 */
using System;
using System.IO;

namespace EVRAFEN
{
    class IntelHexLine
    {
        public byte byteCount;
        public UInt16 address;
        public byte recordType;
        public byte[] data;
        public byte checkSum;

        public IntelHexLine()
        {
            byteCount   = 0;
            address     = 0;
            recordType  = 0;
            data        = null;
            checkSum    = 0;
        }

        ~IntelHexLine()
        {
        }

        /// <summary>
        /// Expects ':' followed by two hex digits each for byte count, address high byte, address
        /// low byte and record type, then byteCount data bytes and a checksum byte. Returns false
        /// if the first character is not ':'. A field that is not valid hex is read as 0, a line
        /// too short for its fields makes Substring throw, and an empty line throws on line[0].
        /// </summary>
        public bool ParseFromString(String line)
        {
            if (line[0] != ':')
            {
                byteCount   = 0;
                address     = 0;
                recordType  = 0;
                data        = null;
                checkSum    = 0;
                return false;
            }

            int currentIndex = 1;
            string stringValue = line.Substring(currentIndex, 2);
            currentIndex += 2;
            if (!byte.TryParse(stringValue, System.Globalization.NumberStyles.HexNumber, null, out byteCount))
            {
                byteCount = 0;
            }

            stringValue = line.Substring(currentIndex, 2);
            currentIndex += 2;
            ushort hiAddress;
            ushort loAddress;
            if (!ushort.TryParse(stringValue, System.Globalization.NumberStyles.HexNumber, null, out hiAddress))
            {
                hiAddress = 0;
            }
            stringValue = line.Substring(currentIndex, 2);
            currentIndex += 2;
            if (!ushort.TryParse(stringValue, System.Globalization.NumberStyles.HexNumber, null, out loAddress))
            {
                loAddress = 0;
            }
            this.address = (ushort)((hiAddress << 8) | loAddress);

            stringValue = line.Substring(currentIndex, 2);
            currentIndex += 2;
            if (!byte.TryParse(stringValue, System.Globalization.NumberStyles.HexNumber, null, out recordType))
            {
                recordType = 0;
            }

            if (byteCount > 0)
            {
                data = new byte[byteCount];
                for (int i = 0; i < byteCount; i++)
                {
                    stringValue = line.Substring(currentIndex, 2);
                    currentIndex += 2;
                    if (!byte.TryParse(stringValue, System.Globalization.NumberStyles.HexNumber, null, out data[i]))
                    {
                        data[i] = 0;
                    }
                }
            }
            else
            {
                data = null;
            }

            stringValue = line.Substring(currentIndex, 2);
            currentIndex += 2;
            if (!byte.TryParse(stringValue, System.Globalization.NumberStyles.HexNumber, null, out checkSum))
            {
                checkSum = 0;
            }

            // All bytes of a record, its checksum included, add up to 0 modulo 256.
            int sum = byteCount + hiAddress + loAddress + recordType + checkSum;
            for (int i = 0; i < byteCount; i++)
            {
                sum += data[i];
            }
            // Example: :0100000001FE gives 01+00+00+00+01+FE = 0x100, whose low byte is 0, so the
            // record is accepted.
            if ((sum & 0xFF) != 0)
            {
                throw new InvalidDataException("Checksum error in hex record " + line);
            }
            return true;
        }
    } // class IntelHexLine

    class FirmwareImage
    {
        private byte[] image;

        public FirmwareImage()
        {
            image = null;
        }

        ~FirmwareImage()
        {
        }

        /// <summary>
        /// Always returns true; parse failures surface as exceptions from IntelHexLine or from file
        /// access.
        /// </summary>
        public bool LoadFromHexFile(String fileName)
        {
            using (StreamReader streamReader = new StreamReader(fileName))
            {
                UInt32 size = SearchForHighestAddress(streamReader);
                // StreamReader reads ahead, so DiscardBufferedData is needed after the seek;
                // without it the second pass would continue from buffered text instead of from the
                // start.
                streamReader.BaseStream.Seek(0, SeekOrigin.Begin);
                streamReader.DiscardBufferedData();

                image = CreateImage(size, streamReader);

                streamReader.Close();
            }

            return true;
        }

        /// <summary>
        /// Returns one past the last byte any data record writes, including the type 4 upper
        /// address. Example: a type 4 record with data 00 01, then a 16-byte data record at 0010,
        /// gives 0x00010010 + 16 = 0x00010020. Reading stops at end of stream, at a line not
        /// starting with ':', or at the end-of-file record.
        /// </summary>
        private UInt32 SearchForHighestAddress(StreamReader stream)
        {
            UInt32 highestAddress = 0;

            IntelHexLine line = new IntelHexLine();
            UInt16 upperAddress = 0;
            UInt16 lowAddress = 0;
            while (!stream.EndOfStream && line.ParseFromString(stream.ReadLine()))
            {
                if (line.recordType == 4)
                {
                    // A type 4 record's two data bytes become the upper 16 bits of every following
                    // data record's address.
                    upperAddress = (UInt16)((line.data[0] << 8) | (line.data[1]));
                }
                else if (line.recordType == 0)
                {
                    lowAddress = line.address;
                    UInt32 fullAddress = ((UInt32)upperAddress << 16) | lowAddress;
                    fullAddress += line.byteCount;
                    if (fullAddress > highestAddress)
                        highestAddress = fullAddress;
                }
                else if (line.recordType == 1)
                {
                    break;
                }
            }
            return highestAddress;
        }

        /// <summary>
        /// Must visit the same records as SearchForHighestAddress so that every write lands inside
        /// size.
        /// </summary>
        private byte[] CreateImage(UInt32 size, StreamReader stream)
        {
            byte[] image = new byte[size];
            // Initialize image.
            for (int i = 0; i < size; i++)
            {
                // Bytes that no record writes stay 0xFF.
                image[i] = 0xFF;
            }

            IntelHexLine line = new IntelHexLine();
            UInt16 upperAddress = 0;
            UInt16 lowAddress = 0;
            while (!stream.EndOfStream && line.ParseFromString(stream.ReadLine()))
            {
                if (line.recordType == 4)
                {
                    upperAddress = (UInt16)((line.data[0] << 8) | (line.data[1]));
                }
                else if (line.recordType == 0)
                {
                    lowAddress = line.address;
                    UInt32 fullAddress = (((UInt32)upperAddress) << 16) | lowAddress;
                    for (int i = 0; i < line.byteCount; i++)
                    {
                        image[fullAddress + i] = line.data[i];
                    }
                }
                else if (line.recordType == 1)
                {
                    break;
                }
            }
            return image;
        }

        /// <summary>
        /// Combines the low 16 bits of the first two 32-bit words. On a little-endian machine,
        /// bytes 34 12 .. .. 78 56 .. .. give 0x56781234. Returns 0 when nothing is loaded, and an
        /// image shorter than 8 bytes makes BitConverter throw.
        /// </summary>
        public UInt32 GetProgramStart()
        {
            if (image == null)
                return 0;

            UInt32 lowWord = BitConverter.ToUInt32(image, 0);
            UInt32 highWord = BitConverter.ToUInt32(image, 4);
            UInt32 programStart = ((lowWord & 0xFFFF) | ((highWord & 0xFFFF) << 16));
            
            return programStart;
        }


        /// <summary>
        /// Packs the image into 32-bit words in machine byte order. Trailing bytes past a multiple
        /// of four are dropped, so a 10-byte image yields two words.
        /// </summary>
        public UInt32[] GetPicData()
        {
            if (image == null)
                return null;

            int size = image.Length;
            int count = size / 4;
            UInt32[] data = new UInt32[count];
            for (int i = 0; i < count; i++)
            {
                data[i] = BitConverter.ToUInt32(image, 4*i);
            }
            return data;
        }

    }
} // namespace EVRAFEN
