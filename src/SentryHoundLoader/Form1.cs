/*
 * Lets a user pick a serial port, query a device through EVRAFEN.Product and load a firmware hex
 * file into it. Selecting a port closes any open one and opens the new one at 57600 baud; Load and
 * Get Version are enabled only when that open succeeds. Browse stores the path in fileName. Load
 * checks it, disables the controls that touch the port and queues LoadProcess on the thread pool.
 * LoadProcess parses the file, writes it in 512-word blocks, sets the program start address and
 * re-enables the controls, posting each UI change through BeginInvoke.
 */
using System;
using System.Windows.Forms;
using System.IO.Ports;
using System.Threading;

namespace SentryHoundLoader
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// One Product instance is used both by the UI handlers and by the background load.
        /// </summary>
        private EVRAFEN.Product sentry;         // interface object

        /// <summary>
        /// Null means no file is chosen; buttonLoad_Click checks for that before starting a load.
        /// </summary>
        private string fileName;            // file path of input firmware file

        public Form1()
        {
            InitializeComponent();

            sentry = new EVRAFEN.Product();
            if (sentry.IsOpen())
            {
                sentry.Close();
            }

            // list available ports on list box
            string[] allPorts = SerialPort.GetPortNames();
            if (allPorts != null)
            {
                for (int i = 0; i < allPorts.Length; i++)
                {
                    listBoxPorts.Items.Add(allPorts[i]);
                }
            }

            // Both stay disabled until listBoxPorts_SelectedIndexChanged opens a port
            // successfully.
            buttonLoad.Enabled = false;
            buttonVersion.Enabled = false;

            fileName = null;

        }

        // class destructor
        ~Form1()
        {
            if (sentry.IsOpen())
            {
                sentry.Close();
            }
        }

        // version button
        private void buttonVersion_Click(System.Object sender, System.EventArgs e)
        {
            string version;

            // get firmware version
            if (sentry.Get_Version(out version))
            {
                labelVersion.Text = version;
            }
            else
            {
                labelVersion.Text = "";
            }
        }

        // firmware file browse
        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();

            ofd.CheckFileExists = true;
            ofd.Filter = "Hex Files (*.hex)|*.hex|All Files (*.*)|*.*";
            // Cancelling clears both the label and fileName, so a later Load shows the warning
            // instead of reusing an earlier file.
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                fileName = ofd.FileName;
                labelFileName.Text = fileName;
            }
            else
            {
                labelFileName.Text = "";
                fileName = null;
            }
        }

        // firmware load button
        private void buttonLoad_Click(object sender, EventArgs e)
        {
            if (fileName == null)
            {
                MessageBox.Show("A file has not been selected", "Loader Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Disabled so no second load or version request goes out, and the port is neither
            // changed nor closed, while the worker is writing; LoadProcess re-enables all four on
            // success and on failure.
            buttonLoad.Enabled = false;
            buttonVersion.Enabled = false;
            buttonPortClose.Enabled = false;
            listBoxPorts.Enabled = false;

            // load section in thread to keep form responsive
            ThreadPool.QueueUserWorkItem(LoadProcess);
        }

        // firmware load process
        private void LoadProcess(object stateObj)
        {
            // This method runs on a thread-pool thread, so every control change is posted with
            // BeginInvoke to run on the control's own thread.
            progressBar1.BeginInvoke(new ProgressBarUpdateDelegate(ProgressBarUpdate), new object[] { progressBar1, 0 });
            labelStatus.BeginInvoke(new SetLabelTextDelegate(SetLabelText), new object[] { labelStatus, "Processing input file..." });
 
            // hex file processing
            EVRAFEN.FirmwareImage hexFile = new EVRAFEN.FirmwareImage();
            uint start;
            uint[] picData;
            try
            {
                // Any exception thrown while reading or decoding the file goes to the catch below.
                hexFile.LoadFromHexFile(fileName);

                start = hexFile.GetProgramStart();
                picData = hexFile.GetPicData();
            }
            catch (Exception)
            {
                // The file could not be read or is not valid Intel HEX; nothing is sent.
                labelStatus.BeginInvoke(new SetLabelTextDelegate(SetLabelText), new object[] { labelStatus, "Invalid Input File" });
                buttonLoad.BeginInvoke(new ButtonEnableDelegate(ButtonEnable), new object[] { buttonLoad, true });
                buttonVersion.BeginInvoke(new ButtonEnableDelegate(ButtonEnable), new object[] { buttonVersion, true });
                buttonPortClose.BeginInvoke(new ButtonEnableDelegate(ButtonEnable), new object[] { buttonPortClose, true });
                listBoxPorts.BeginInvoke(new ButtonEnableDelegate(ButtonEnable), new object[] { listBoxPorts, true });
                return;
            }
            int count = picData.Length;

            labelStatus.BeginInvoke(new SetLabelTextDelegate(SetLabelText), new object[] { labelStatus, "Loading Device..." });

            // Example: 1300 words give loop = 2 and rem = 276, so 512-word blocks go to addresses
            // 0 and 1024 and the last 276 words to 2048. With fewer than 512 words loop is 0, only
            // the remainder write runs and the percentage division never runs with a zero divisor.
            int loop = count / 512;
            int rem = count % 512;
            uint[] flashData = new uint[512];
            int percent = 0;

            try
            {
                for (int i = 0; i < loop; i++)
                {
                    // pack 512 words
                    Array.Copy(picData, i * 512, flashData, 0, 512);
                    // write 512 words
                    if (!sentry.Write_Flash_Code((uint)(i * 512 * 2), flashData))
                    {
                        throw new CommunicationException();
                    }
                    // Uses i, not i + 1, so with loop = 4 the bar shows 0, 25, 50 and 75 during
                    // the writes and reaches 100 only after the start address is set; posting only
                    // on change cuts the BeginInvoke calls.
                    int p = 100 * i / loop;
                    if (p != percent)
                    {
                        progressBar1.BeginInvoke(new ProgressBarUpdateDelegate(ProgressBarUpdate), new object[] { progressBar1, p });
                        percent = p;
                    }
                }
                if (rem > 0)
                {
                    // A new array of exactly rem words is made, so the last write carries no words
                    // left over from the previous block.
                    flashData = new uint[rem];
                    // pack remaining words
                    Array.Copy(picData, loop * 512, flashData, 0, rem);
                    // write last words
                    if (!sentry.Write_Flash_Code((uint)(loop * 512 * 2), flashData))
                    {
                        throw new CommunicationException();
                    }
                }

                // set start address
                if (!sentry.Set_Program_Start(start))
                {
                    throw new CommunicationException();
                }

                labelStatus.BeginInvoke(new SetLabelTextDelegate(SetLabelText), new object[] { labelStatus, ""});
                progressBar1.BeginInvoke(new ProgressBarUpdateDelegate(ProgressBarUpdate), new object[] { progressBar1, 100 });
            }
            catch (CommunicationException)
            {
                labelStatus.BeginInvoke(new SetLabelTextDelegate(SetLabelText), new object[] { labelStatus, "Device Stopped Responding" });
            }

            // Reached after success and after CommunicationException, so the controls become
            // usable again either way.
            buttonLoad.BeginInvoke(new ButtonEnableDelegate(ButtonEnable), new object[] { buttonLoad, true });
            buttonVersion.BeginInvoke(new ButtonEnableDelegate(ButtonEnable), new object[] { buttonVersion, true });
            buttonPortClose.BeginInvoke(new ButtonEnableDelegate(ButtonEnable), new object[] { buttonPortClose, true });
            listBoxPorts.BeginInvoke(new ButtonEnableDelegate(ButtonEnable), new object[] { listBoxPorts, true });
        }

        // delegate for progress bar update
        private delegate void ProgressBarUpdateDelegate(ProgressBar bar, int percent);
        private void ProgressBarUpdate(ProgressBar bar, int percent)
        {
            bar.Value = percent;
        }

        // delegate for enable button
        private delegate void ButtonEnableDelegate(Control button, bool enable);
        /// <summary>
        /// Takes Control rather than Button so the same delegate can also re-enable listBoxPorts.
        /// </summary>
        private void ButtonEnable(Control button, bool enable)
        {
            button.Enabled = enable;
        }

        // delegate for set label text
        private delegate void SetLabelTextDelegate(Label label, string text);
        private void SetLabelText(Label label, string text)
        {
            label.Text = text;
        }

        // serial number set button
        private void buttonSNSet_Click(object sender, EventArgs e)
        {
            string serial_no = textBoxSN.Text;

            // Only the first 8 ASCII bytes of the text are sent, and nothing is sent if there are
            // fewer than 8.
            sentry.SetSerialNumber(serial_no);
        }

        // serial number get button
        private void buttonSNGet_Click(object sender, EventArgs e)
        {
            string serial_no;

            // A timeout shows "error"; a reply too short to hold 8 characters still counts as
            // success.
            if (sentry.Get_Serial_Number(out serial_no))
            {
                labelSNGet.Text = serial_no;
            }
            else
            {
                labelSNGet.Text = "error";
            }
        }

        // port close button
        private void buttonPortClose_Click(object sender, EventArgs e)
        {
            if (sentry.IsOpen())
            {
                // Clearing the selection raises SelectedIndexChanged, whose no-selection path
                // disables Load and Get Version.
                listBoxPorts.SelectedIndices.Clear();
                sentry.Close();
            }
        }

        // port change
        private void listBoxPorts_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Any open port is closed first, so a new selection replaces the old port.
            if (sentry.IsOpen())
            {
                sentry.Close();
            }

            string port;

            if (listBoxPorts.SelectedIndex >= 0)
            {
                port = (string)((string)listBoxPorts.Items[listBoxPorts.SelectedIndex]).Clone();
            }
            else
            {
                port = null;
                buttonLoad.Enabled = false;
                buttonVersion.Enabled = false;
                return;
            }

            // open port with baudrate for SentryHound
            if (sentry.Open(port, 57600))
            {
                buttonLoad.Enabled = true;
                buttonVersion.Enabled = true;
            }
            else
            {
                buttonLoad.Enabled = false;
                buttonVersion.Enabled = false;
            }
        }


        /// <summary>
        /// Thrown in LoadProcess when a device call returns false, so every failed write or
        /// start-address command ends at the same status message.
        /// </summary>
        private class CommunicationException : Exception
        {
            public CommunicationException()
                : base()
            {
            }
        }
    }
}
