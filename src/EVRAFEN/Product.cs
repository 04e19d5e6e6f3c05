/*
 * Builds command packets for a serial device and reads its replies, using the send and wait
 * members inherited from SerialProduct. Each request puts the command byte first and appends any
 * BitConverter-encoded parameters. CheckSum.AddCheckSum then adds two trailing checksum bytes, a
 * wait keyed by the command number is registered, the packet is sent and the method waits for the
 * reply. A method returns false only when no reply arrives in time; a reply that is too short
 * still returns true and leaves the out value at its default.
 */
using System;
using System.Text;

namespace EVRAFEN
{
    //********************************************************************
    internal class Product : SerialProduct
    {
        // Type of commands
        public enum CommandIDs : int
        {
            /// <summary>
            /// Each value is sent as the first byte of its packet and is also the key passed to
            /// SetWaitForEvent for the reply.
            /// </summary>
            GET_VERSION = 1,
            GET_PRODUCT_ID = 0x72,
            WRITE_FLASH_CODE = 0xF1,
            SET_PROGRAM_START = 0xF2,
            GET_SERIAL_NUMBER = 2,
            SET_SERIAL_NUMBER = 0x89,
        };

        // set of modes of operation
        public enum Modes
        {
            IDLE = 0,
            NORMAL = 0x01,
            TEST = 0x80,
        };

        //================================================
        public Product()
        {
        }

        //================================================
        // Get the firmware version
        public bool Get_Version(out string version)
        {
            byte[] cmd = new byte[] { (int)CommandIDs.GET_VERSION };
            byte[] data = CheckSum.AddCheckSum(cmd);
            version = null;

            WaitForObject wo = SetWaitForEvent((int)CommandIDs.GET_VERSION);
            Send_Packet(data);
            if (WaitForResponse(wo, 1000))
            {
                ASCIIEncoding encoding = new ASCIIEncoding();
                // The reply is read as one leading byte, the text, then two checksum bytes, so the
                // text starts at index 1 with length Length - 3; a 7-byte reply gives 4
                // characters. A reply of 3 bytes or fewer leaves version null.
                if (wo.data.Length > 3)
                {
                    version = encoding.GetString(wo.data, 1, wo.data.Length - 3);
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        //================================================
        // Get the product id
        public bool Get_Product_Id(out ushort productId)
        {
            byte[] cmd = new byte[] { (int)CommandIDs.GET_PRODUCT_ID };
            byte[] data = CheckSum.AddCheckSum(cmd);
            productId = 0;

            WaitForObject wo = SetWaitForEvent((int)CommandIDs.GET_PRODUCT_ID);
            Send_Packet(data);
            if (WaitForResponse(wo, 1000))
            {
                // Needs at least 5 bytes: a leading byte, the id at index 1 and 2, and two
                // checksum bytes; BitConverter decodes the id in the machine's byte order.
                if (wo.data.Length > 4)
                {
                    productId = BitConverter.ToUInt16(wo.data, 1);
                }
                return true;
            }
            else
            {
                return false;
            }
        }


        //=======================
        // Write Flash Memory
        // Parameters:
        //      address - base address of the full flash data
        //          addressing is in word addressed (PIC native)
        //      data - block of data to be written in current flash section
        public bool Write_Flash_Code(uint address, uint[] data)
        {
            // Layout is 1 command byte, 4 address bytes, 2 word-count bytes and 4 bytes per code
            // word, hence 4n + 7; 512 words give 2055 bytes, 2057 after the checksum is added.
            byte[] cmd = new byte[data.Length * 4 + 7];
            int i = 0;

            // command and address
            cmd[i++] = (int)CommandIDs.WRITE_FLASH_CODE;
            Array.Copy(BitConverter.GetBytes(address), 0, cmd, i, 4);
            i += 4;

            // number of code words
            ushort words = (ushort)data.Length;
            // The cast keeps only 16 bits of the count; the loader sends blocks of at most 512
            // words.
            Array.Copy(BitConverter.GetBytes(words), 0, cmd, i, 2);
            i += 2;

            // code array
            for (int j = 0; j < data.Length; j++)
            {
                Array.Copy(BitConverter.GetBytes(data[j]), 0, cmd, i, 4);
                i += 4;
            }

            byte[] packet = CheckSum.AddCheckSum(cmd);

            WaitForObject wo = SetWaitForEvent((int)CommandIDs.WRITE_FLASH_CODE);
            Send_Packet(packet);
            // This command waits with 2000 rather than the 1000 the other commands use.
            if (WaitForResponse(wo, 2000))
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        //=======================
        // Set Flash start address
        // Parameters:
        //      program_start - address of start of program code in PIC flash
        //          addressing is in word addressed (PIC native)
        public bool Set_Program_Start(uint program_start)
        {
            byte[] cmd = new byte[5];

            // command and address
            cmd[0] = (int)CommandIDs.SET_PROGRAM_START;
            Array.Copy(BitConverter.GetBytes(program_start), 0, cmd, 1, 4);

            byte[] packet = CheckSum.AddCheckSum(cmd);

            WaitForObject wo = SetWaitForEvent((int)CommandIDs.SET_PROGRAM_START);
            Send_Packet(packet);
            if (WaitForResponse(wo, 1000))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        //================================================
        // Get the product serial number
        public bool Get_Serial_Number(out string serialNumber)
        {
            byte[] cmd = new byte[] { (int)CommandIDs.GET_SERIAL_NUMBER };
            byte[] data = CheckSum.AddCheckSum(cmd);
            serialNumber = null;

            WaitForObject wo = SetWaitForEvent((int)CommandIDs.GET_SERIAL_NUMBER);
            Send_Packet(data);
            if (WaitForResponse(wo, 1000))
            {
                ASCIIEncoding encoding = new ASCIIEncoding();
                // The number is the 8 bytes after the first one and before the two checksum bytes.
                if (wo.data.Length > 10)
                {
                    // Exactly 8 characters are taken from index 1, however long the reply is.
                    serialNumber = encoding.GetString(wo.data, 1, 8);
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        // set the serial number
        public bool SetSerialNumber(string serialNumber)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();
            // ASCIIEncoding turns each non-ASCII character into '?', and a null string makes
            // GetBytes throw.
            byte[] nums = encoding.GetBytes(serialNumber);
            // Fewer than 8 bytes sends nothing and returns false; bytes past the eighth are
            // dropped, so "ABCDEFGHIJ" goes out as "ABCDEFGH".
            if (nums.Length < 8)
            {
                return false;
            }

            byte[] cmd = new byte[]
            {
                (byte)CommandIDs.SET_SERIAL_NUMBER,
                nums[0],nums[1],nums[2],nums[3],
                nums[4],nums[5],nums[6],nums[7]
            };
            byte[] data = CheckSum.AddCheckSum(cmd);

            WaitForObject wo = SetWaitForEvent((int)CommandIDs.SET_SERIAL_NUMBER);
            Send_Packet(data);
            if (WaitForResponse(wo, 1000))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        //================================================
        // calculate packet checksum

        public class CheckSum
        {
            /// <summary>
            /// A is the byte sum of the data; B adds up every intermediate A, so it also depends on
            /// the order of the bytes.
            /// </summary>
            public byte A;
            public byte B;
            
            public CheckSum()
            {
                A = 0;
                B = 0;
            }

            /// <summary>
            /// Both sums are reset first, so an instance can be reused, and wrap at 256 through the
            /// byte cast. Example for {1, 2}: after 1, A=1 and B=1; after 2, A=3 and B=4.
            /// </summary>
            public CheckSum Calculate(byte[] data, int startIndex, int length)
            {
                A = 0;
                B = 0;
                for (int i = 0; i < length; i++)
                {
                    A = (byte)(A + data[startIndex + i]);
                    B = (byte)(A + B);
                }
                return this;
            }

            //calculate and add checksum bytes to a byte array
            public static byte[] AddCheckSum(byte[] data)
            {
                CheckSum cs = new CheckSum();
                cs.Calculate(data, 0, data.Length);

                // The input array is left as it is; a new array two bytes longer gets A then B at
                // its end, so {1, 2} becomes {1, 2, 3, 4}.
                byte[] newData = new byte[data.Length + 2];
                Array.Copy(data, newData, data.Length);
                newData[data.Length] = cs.A;
                newData[data.Length + 1] = cs.B;

                return newData;
            }
        }
    };
}
