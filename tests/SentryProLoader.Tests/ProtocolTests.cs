/*
 * Checks the Intel HEX image parser and the two-byte checksum without a board.
 */
using System;
using System.IO;
using EVRAFEN;
using Xunit;

namespace SentryProLoader.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void HexFileFillsGapsAndGivesWordsAndProgramStart()
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, new[]
            {
                ":020000040000FA",
                ":080000000002040001000000F1",
                ":040010001122334442",
                ":00000001FF",
            });
            FirmwareImage image = new FirmwareImage();

            Assert.True(image.LoadFromHexFile(path));
            File.Delete(path);

            // The record at 0x10 leaves bytes 8 to 15 unwritten, and they come out as two
            // 0xFFFFFFFF words. Bytes are read little-endian.
            Assert.Equal(new uint[] { 0x00040200, 0x00000001, 0xFFFFFFFF, 0xFFFFFFFF, 0x44332211 }, image.GetPicData());
            // 0x00010200 puts the low half of word 1 (0x0001) above the low half of word 0
            // (0x0200).
            Assert.Equal(0x00010200u, image.GetProgramStart());

            // A record whose checksum does not match is refused.
            File.WriteAllLines(path, new[] { ":040010001122334441", ":00000001FF" });
            Assert.Throws<InvalidDataException>(() => image.LoadFromHexFile(path));
            File.Delete(path);
        }

        [Fact]
        public void CheckSumAppendsRunningSumAndSumOfSums()
        {
            byte[] input = { 0x01, 0x02 };
            Product.CheckSum cs = new Product.CheckSum().Calculate(input, 0, input.Length);

            // A is the running sum 1 + 2. B adds up each running sum: 1 + 3.
            Assert.Equal(0x03, cs.A);
            Assert.Equal(0x04, cs.B);
            Assert.Equal(new byte[] { 0x01, 0x02, 0x03, 0x04 }, Product.CheckSum.AddCheckSum(input));
            // AddCheckSum returns a new array and leaves the input unchanged.
            Assert.Equal(new byte[] { 0x01, 0x02 }, input);
        }
    }
}
