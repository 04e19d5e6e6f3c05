/*
 * Drives the loader against a Python process that acts as the board behind a linked port in a temp
 * folder. Each test starts one, talks to it through Product or through Form1's controls, and
 * checks replies and status text. A Board must exist before Connect or Load, since its constructor
 * waits for the process to say it is ready. Stop or Dispose comes last, killing the process and
 * deleting the folder with its link. Load sets the private file name by reflection and pumps
 * messages until the form enables its controls again.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using EVRAFEN;
using SentryHoundLoader;
using Xunit;

namespace SentryProLoader.Tests
{
    // One class, so the tests that talk to a board run one at a time.
    public class DeviceTests
    {
        [Fact]
        public void GetVersionGivesTheBoardsText()
        {
            using (Board board = new Board())
            {
                Product product = Connect(board);
                string version;
                Assert.True(product.Get_Version(out version));
                // V1.2.3 is the version the Board constructor passes on the command line.
                Assert.Equal("V1.2.3", version);
                product.Close();
            }
        }

        [Fact]
        public void SerialNumberSetIsGotBackAndShortOneIsRefused()
        {
            using (Board board = new Board("--serial-number 1234"))
            {
                Product product = Connect(board);
                string serialNumber;
                Assert.True(product.Get_Serial_Number(out serialNumber));
                // The board starts with the four-character serial 1234, yet the read succeeds and
                // gives null.
                Assert.Null(serialNumber);
                Assert.True(product.SetSerialNumber("SN123456"));
                Assert.True(product.Get_Serial_Number(out serialNumber));
                Assert.Equal("SN123456", serialNumber);
                // Seven characters are refused where eight were taken.
                Assert.False(product.SetSerialNumber("SN12345"));
                product.Close();
            }
        }

        [Fact]
        public void GetProductIdGivesTheBoardsId()
        {
            using (Board board = new Board())
            {
                Product product = Connect(board);
                ushort productId;
                Assert.True(product.Get_Product_Id(out productId));
                // 0x1234 is the 4660 that Board passes as --product-id.
                Assert.Equal(0x1234, productId);
                product.Close();
            }
        }

        [Fact]
        public void LoadWritesBlocksThenProgramStart()
        {
            using (Board board = new Board())
            {
                using (Form1 form = Load(board.Port, WriteHex(1100)))
                {
                    Assert.Equal(100, Find<ProgressBar>(form, "progressBar1").Value);
                    Assert.Equal("", Find<Label>(form, "labelStatus").Text);
                }
                // A file that is not Intel HEX is refused and nothing is sent.
                string notHex = Path.GetTempFileName();
                // The first record stops right after its byte count, so the file can't be parsed.
                File.WriteAllText(notHex, ":0400\n:00000001FF\n");
                using (Form1 form = Load(board.Port, notHex))
                {
                    Assert.Equal("Invalid Input File", Find<Label>(form, "labelStatus").Text);
                }
                // Only the first load reaches the board. It writes 512 + 512 + 76 = 1100 words.
                // 84148480 is 0x05040100: the low half of the second word (0x0504) sits above the
                // low half of the first word (0x0100).
                Assert.Equal(new[]
                {
                    "WRITE_FLASH_CODE address=0 words=512",
                    "WRITE_FLASH_CODE address=1024 words=512",
                    "WRITE_FLASH_CODE address=2048 words=76",
                    "SET_PROGRAM_START address=84148480",
                }, board.Stop());
            }
        }

        [Fact]
        public void SilentBoardFailsCommandAndLoad()
        {
            using (Board board = new Board())
            {
                // A stopped process keeps the port link open but never replies, so the open
                // succeeds while every command fails.
                board.Pause();
                Product product = Connect(board);
                string version;
                Assert.False(product.Get_Version(out version));
                product.Close();

                using (Form1 form = Load(board.Port, WriteHex(600)))
                {
                    Assert.Equal("Device Stopped Responding", Find<Label>(form, "labelStatus").Text);
                }
            }
        }

        static Product Connect(Board board)
        {
            Product product = new Product();
            // 57600 is the baud rate.
            Assert.True(product.Open(board.Port, 57600));
            return product;
        }

        // Selects the port, picks the file and clicks Load as a user would, sees that the port
        // can't be changed or closed while it loads, then pumps the form's messages until the
        // controls are enabled again and closes the port.
        static Form1 Load(string port, string hexFile)
        {
            Form1 form = new Form1();
            form.Show();
            ListBox ports = Find<ListBox>(form, "listBoxPorts");
            ports.SelectedIndex = ports.Items.Add(port);
            // Setting the private fileName field skips the file dialog.
            typeof(Form1).GetField("fileName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, hexFile);
            Button load = Find<Button>(form, "buttonLoad");
            Assert.True(load.Enabled);
            load.PerformClick();
            Assert.False(ports.Enabled);
            Assert.False(Find<Button>(form, "buttonPortClose").Enabled);
            Stopwatch wait = Stopwatch.StartNew();
            // Pumping messages on this thread lets the form's queued updates run. After 30 seconds
            // the loop gives up, and the asserts below then fail.
            do
            {
                Application.DoEvents();
                Thread.Sleep(10);
            } while (!ports.Enabled && wait.ElapsedMilliseconds < 30000);
            Assert.True(load.Enabled);
            Assert.True(Find<Button>(form, "buttonVersion").Enabled);
            Find<Button>(form, "buttonPortClose").PerformClick();
            File.Delete(hexFile);
            return form;
        }

        static T Find<T>(Form form, string name) where T : Control
        {
            // Searches nested controls too; a name that isn't found throws
            // IndexOutOfRangeException at [0].
            return (T)form.Controls.Find(name, true)[0];
        }

        // Words of 4 bytes whose bytes count up from 0, 16 bytes a line, so 0x11 bytes go out.
        static string WriteHex(int words)
        {
            StringBuilder hex = new StringBuilder();
            // For 1100 words this writes 275 records at addresses 0 to 4384. Addresses fit in 16
            // bits up to 16384 words, so no extended address record is written.
            for (int address = 0; address < words * 4; address += 16)
            {
                // The layout is byte count, address high, address low, record type 0 (data), then
                // 16 data bytes.
                byte[] record = new byte[20];
                record[0] = 16;
                record[1] = (byte)(address >> 8);
                record[2] = (byte)address;
                for (int i = 0; i < 16; i++)
                {
                    record[4 + i] = (byte)(address + i);
                }
                int sum = 0;
                foreach (byte b in record)
                {
                    sum += b;
                }
                // The checksum is the low byte of the negated sum of count, address, type and
                // data, so each record sums to zero.
                hex.AppendLine(":" + BitConverter.ToString(record).Replace("-", "") + ((byte)-sum).ToString("X2"));
            }
            hex.AppendLine(":00000001FF");
            string path = Path.GetTempFileName();
            File.WriteAllText(path, hex.ToString());
            return path;
        }

        // The stand-in board (stubs/sentry_device.py) on a link in a temp folder.
        sealed class Board : IDisposable
        {
            readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            readonly Process process;
            public readonly string Port;

            public Board(string options = "")
            {
                string root = AppDomain.CurrentDomain.BaseDirectory;
                // Walks up from the output folder. TrimEnd strips the trailing slash so that
                // GetDirectoryName drops a whole level rather than just the slash.
                while (!File.Exists(Path.Combine(root, "stubs/sentry_device.py")))
                {
                    root = Path.GetDirectoryName(root.TrimEnd('/'));
                }
                Directory.CreateDirectory(folder);
                Port = Path.Combine(folder, "port");
                ProcessStartInfo start = new ProcessStartInfo("python3",
                    root + "/stubs/sentry_device.py " + Port + " --version V1.2.3 --product-id 4660 " + options);
                start.UseShellExecute = false;
                start.RedirectStandardOutput = true;
                process = Process.Start(start);
                // Reading the ready line blocks until the process has set up its port. It also
                // leaves only the later output for Stop.
                Assert.StartsWith("ready", process.StandardOutput.ReadLine());
            }

            public void Pause()
            {
                // SIGSTOP suspends the process without closing its port.
                Process.Start("kill", "-STOP " + process.Id).WaitForExit();
            }

            // Ends the stand-in and gives the lines it wrote after the ready line.
            public string[] Stop()
            {
                // Killing the process first ends its output, so ReadToEnd returns.
                Dispose();
                return process.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }

            public void Dispose()
            {
                // Stop calls Dispose and the using block calls it again, so both steps check
                // before acting.
                if (!process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit();
                }
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}
