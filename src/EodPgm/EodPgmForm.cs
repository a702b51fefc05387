/*
 * Drives a serial flash-programming session through an EodIsp object and keeps the window's
 * controls in step with it. On load the port is configured and the last COM port, offsets and
 * length are restored from user settings. "Enter programming mode" builds a fresh EodIsp, hooks
 * its four events and starts Connect. Its callbacks may arrive off the UI thread, so each one
 * re-posts itself with BeginInvoke before touching controls. Every button handler and callback
 * sets _state and then calls UpdateForm, which alone decides which controls are enabled.
 * Operations run from Connected to OperationInProgress and back to Connected when the result event
 * fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO.Ports;
using System.IO;

namespace EodPgm
{
    public partial class EodPgmForm : Form
    {
        /// <summary>
        /// Set only by the COM port drop-down's SelectedIndexChanged handler; stays null when no
        /// port has ever been selected.
        /// </summary>
        private string _serialPort;
        /// <summary>
        /// Single source of truth for UpdateForm; every state change must be followed by an
        /// UpdateForm call or the controls show stale enablement.
        /// </summary>
        private FormState _state;
        /// <summary>
        /// Set by the OperationChanged event; picks the status text during an operation and decides
        /// whether a successful result carries read data.
        /// </summary>
        private OperationType _lastOperationType;
        /// <summary>
        /// Replaced with a new instance on each "Enter programming mode"; handlers that use it are
        /// only reachable while the groups enabled in Connected state are active.
        /// </summary>
        private EodIsp _isp;

        /// <summary>
        /// Image parsed from the chosen HEX file; non-null enables "Program HEX file".
        /// </summary>
        private byte[] _hexToWrite;
        /// <summary>
        /// Raw bytes of the chosen BIN file; non-null enables "Write to flash".
        /// </summary>
        private byte[] _binToWrite;
        private byte[] _expandedExecutable;
        /// <summary>
        /// Holds the data from the last successful read until another read replaces it; non-null
        /// enables "Save as BIN".
        /// </summary>
        private byte[] _binJustRead;

        public EodPgmForm()
        {
            InitializeComponent();
            _state = FormState.Disconnected;
        }

        private void EodPgmForm_Load(object sender, EventArgs e)
        {
            // 115200 baud, 8 data bits, one stop bit, no flow control.
            serialPort.BaudRate = 115200;
            serialPort.Handshake = Handshake.None;
            serialPort.DataBits = 8;
            serialPort.StopBits = StopBits.One;

            // Ports are sorted so the list order, and the fallback choice of index 0, do not
            // depend on enumeration order.
            var portNames = SerialPort.GetPortNames().ToList();
            portNames.Sort();
            ddlSerialPorts.Items.AddRange(portNames.ToArray());
            // Must run after the list is filled, because it selects by searching the items.
            SelectComPort();
            // Offsets and length are shown in hex to match the hex parsing in SaveDefaults and the
            // read/write handlers; 4096 is shown as "1000".
            txtWriteOffset.Text = string.Format("{0:X}", Properties.Settings.Default.LastWriteOffset);
            txtReadOffset.Text = string.Format("{0:X}", Properties.Settings.Default.LastReadOffset);
            txtReadLen.Text = string.Format("{0:X}", Properties.Settings.Default.LastReadLen);
            UpdateForm();
        }

        private void SaveDefaults()
        {
            // Each field is parsed as hex independently; text that fails to parse, such as "xyz",
            // leaves that stored setting as it was while the others are still saved.
            int value;
            if (int.TryParse(txtWriteOffset.Text, System.Globalization.NumberStyles.HexNumber, null, out value))
                Properties.Settings.Default.LastWriteOffset = value;

            if (int.TryParse(txtReadOffset.Text, System.Globalization.NumberStyles.HexNumber, null, out value))
                Properties.Settings.Default.LastReadOffset= value;
            
            if (int.TryParse(txtReadLen.Text, System.Globalization.NumberStyles.HexNumber, null, out value))
                Properties.Settings.Default.LastReadLen = value;
            
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Setting SelectedIndex raises SelectedIndexChanged, which is what fills _serialPort and
        /// persists the choice; with no ports at all nothing is selected and _serialPort stays
        /// null.
        /// </summary>
        private void SelectComPort()
        {
            // First run: take the first listed port and store it so later starts find a saved
            // value.
            if (string.IsNullOrEmpty(Properties.Settings.Default.ComPort))
            {
                if (ddlSerialPorts.Items.Count > 0)
                    ddlSerialPorts.SelectedIndex = 0;
                Properties.Settings.Default.ComPort = ddlSerialPorts.Text;
                Properties.Settings.Default.Save();
                return;
            }

            // A saved port that is no longer present falls back to the first listed port.
            if (ddlSerialPorts.Items.Contains(Properties.Settings.Default.ComPort))
                ddlSerialPorts.SelectedIndex = ddlSerialPorts.Items.IndexOf(Properties.Settings.Default.ComPort);
            else
            {
                if (ddlSerialPorts.Items.Count > 0)
                    ddlSerialPorts.SelectedIndex = 0;
            }
        }

        private void ddlSerialPorts_SelectedIndexChanged(object sender, EventArgs e)
        {
            Properties.Settings.Default.ComPort = ddlSerialPorts.Text;
            Properties.Settings.Default.Save();
            _serialPort = ddlSerialPorts.Text;
        }

        private void btnEnterPgm_Click(object sender, EventArgs e)
        {
            // Guards against an empty port list, where no selection ever set _serialPort.
            if (string.IsNullOrEmpty(_serialPort))
            {
                MessageBox.Show("No serial port selected", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Start the connection process
            serialPort.PortName = _serialPort;
            // Handlers are attached before Connect so any event raised during the connection
            // attempt reaches the form.
            _isp = new EodIsp(serialPort);
            _isp.Connected += IspOnConnected;
            _isp.OperationResult += IspOnOperationResult;
            _isp.OperationProgress += IspOnOperationProgress;
            _isp.OperationChanged += IspOnOperationChanged;
            _isp.Connect();

            // While connecting, only "Start again" stays enabled, letting the user abandon the
            // wait.
            _state = FormState.Connecting;
            UpdateForm();
        }

        private void IspOnOperationChanged(OperationType type)
        {
            // Controls may only be touched on the UI thread; the call is re-posted there
            // asynchronously and this invocation returns.
            if (InvokeRequired)
            {
                BeginInvoke(new EodIsp.OperationChangedCallback(IspOnOperationChanged), new object[] { type });
                return;
            }
            _lastOperationType = type;
            UpdateForm();
        }

        private void IspOnOperationProgress(int percent)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EodIsp.OperationProgressCallback(IspOnOperationProgress), new object[] { percent });
                return;
            }

            // The value is assigned directly, so percent is expected within the bar's default 0 to
            // 100 range.
            prgOperation.Value = percent;
        }

        private void IspOnOperationResult(bool success, string failMessage)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EodIsp.OperationCompletedCallback(IspOnOperationResult), new object[] { success, failMessage });
                return;
            }

            if (success)
            {
                // Only a read produces data; write and erase results leave _binJustRead as it was.
                if (_lastOperationType == OperationType.Read)
                    _binJustRead = _isp.ReadData;
            }
            else
            {
                MessageBox.Show(failMessage, "Operation failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Success or failure, the session returns to Connected so the user can try again.
            _state = FormState.Connected;
            UpdateForm();
        }

        private void IspOnConnected(bool success, string failMessage)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EodIsp.ConnectedCallback(IspOnConnected), new object[] { success, failMessage });
                return;
            }

            if (success)
            {
                _state = FormState.Connected;
                // Size is formatted by BytesToString, e.g. 131072 bytes shows as "128KB"; the boot
                // offset is shown as five hex digits.
                lblFlashSize.Text = string.Format("Flash size: {0}", BytesToString(_isp.TargetParameters.FlashTotalSize));
                lblBootOffset.Text = string.Format("Boot area offset: 0x{0:X5}", _isp.TargetParameters.FlashBootOffset);
            }
            else
            {
                _state = FormState.Disconnected;
                // A failed connect closes the port so a later attempt can open it again; a null
                // message ends the attempt without a dialog.
                serialPort.Close();
                if (failMessage != null)
                    MessageBox.Show(failMessage, "Failed to connect", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            UpdateForm();
        }

        private void UpdateForm()
        {
            if (_state == FormState.Disconnected)
            {
                btnBoot.Enabled = false;
                btnReset.Enabled = false;
                ddlSerialPorts.Enabled = true;
                btnEnterPgm.Enabled = true;
                btnResetApp.Enabled = false;
                grpControl.Enabled = true;
                grpProgramBoot.Enabled = false;
                grpWriteBin.Enabled = false;
                grpReadBin.Enabled = false;
                lblStatus.Text = "Status: Disconnected";
            }
            else if (_state == FormState.Connecting)
            {
                btnBoot.Enabled = false;
                btnReset.Enabled = false;
                ddlSerialPorts.Enabled = false;
                btnEnterPgm.Enabled = false;
                btnResetApp.Enabled = true;
                grpControl.Enabled = false;
                grpProgramBoot.Enabled = false;
                grpWriteBin.Enabled = false;
                grpReadBin.Enabled = false;
                lblStatus.Text = "Status: Waiting for manual target reset";
            }
            else if (_state == FormState.Connected)
            {
                btnBoot.Enabled = true;
                btnReset.Enabled = true;
                btnEnterPgm.Enabled = false;
                ddlSerialPorts.Enabled = false;
                btnResetApp.Enabled = true;
                grpControl.Enabled = true;
                grpProgramBoot.Enabled = true;
                grpWriteBin.Enabled = true;
                grpReadBin.Enabled = true;
                // Within the Connected state, the action buttons depend on whether their data
                // buffer has been loaded or read.
                if (_binToWrite != null)
                    btnWriteBin.Enabled = true;
                else
                    btnWriteBin.Enabled = false;
                if (_hexToWrite != null)
                    btnProgramHexFile.Enabled = true;
                else
                    btnProgramHexFile.Enabled = false;
                if (_binJustRead != null)
                    btnSaveBin.Enabled = true;
                else
                    btnSaveBin.Enabled = false;

                lblStatus.Text = "Status: Connected";
            }
            else if (_state == FormState.OperationInProgress)
            {
                grpControl.Enabled = false;
                grpProgramBoot.Enabled = false;
                grpWriteBin.Enabled = false;
                grpReadBin.Enabled = false;
                btnResetApp.Enabled = false;

                // An operation type other than these three leaves the status text unchanged.
                switch (_lastOperationType)
                {
                    case OperationType.Read:
                        lblStatus.Text = "Status: Read in progress";
                        break;
                    case OperationType.Write:
                        lblStatus.Text = "Status: Write in progress";
                        break;
                    case OperationType.Erase:
                        lblStatus.Text = "Status: Erase in progress";
                        break;
                }
            }
        }

        private static string BytesToString(long byteCount)
        {
            string[] suf = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };
            // Zero is handled first because Math.Log(0) is negative infinity and would give an
            // invalid suffix index.
            if (byteCount == 0)
                return "0" + suf[0];
            long bytes = Math.Abs(byteCount);
            // The suffix index is the whole number of 1024 powers; for 1536, log base 1024 is
            // about 1.06, so place is 1 and num is 1.5, giving "1.5KB".
            int place = Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
            double num = Math.Round(bytes / Math.Pow(1024, place), 1);
            // The sign is reapplied after working on the absolute value, so -2048 gives "-2KB".
            return (Math.Sign(byteCount) * num).ToString() + suf[place];
        }

        private void btnOpenHexFile_Click(object sender, EventArgs e)
        {
            var ofd = new OpenFileDialog
            {
                Title = "Open HEX file",
                Filter = "HEX files|*.hex"
            };

            if(!string.IsNullOrEmpty(Properties.Settings.Default.LastHexOpenDir))
                ofd.InitialDirectory = Properties.Settings.Default.LastHexOpenDir;

            if (ofd.ShowDialog() == DialogResult.OK)
            {
                Properties.Settings.Default.LastHexOpenDir = Path.GetDirectoryName(ofd.FileName);
                Properties.Settings.Default.Save();

                try
                {
                    var ihex = new ConsoleApplication1.IntelHex();
                    ihex.Process(ofd.FileName);
                    // The parsed image becomes the data written by "Program HEX file"; the
                    // expanded copy is kept separately for the executable-saving path.
                    _hexToWrite = ihex.Image;
                    _expandedExecutable = ihex.MakeBinImage(458752, 255);
                }
                catch (Exception exception)
                {
                    // Parsing errors are reported and the form is not refreshed.
                    MessageBox.Show(exception.Message, "Error opening HEX file", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                UpdateForm();
            }
        }

        private void btnProgramHexFile_Click(object sender, EventArgs e)
        {
            _state = FormState.OperationInProgress;
            // The HEX image is always written starting at the target's boot area offset, for its
            // full length.
            _isp.Write(_hexToWrite, _isp.TargetParameters.FlashBootOffset, _hexToWrite.Length);
            prgOperation.Value = 0;
            UpdateForm();
            // Persists the current offset and length fields whenever an operation starts.
            SaveDefaults();
        }

        private void btnOpenBin_Click(object sender, EventArgs e)
        {
            var ofd = new OpenFileDialog
            {
                Title = "Open BIN file",
                Filter = "BIN files|*.bin|All files|*.*"
            };

            if (!string.IsNullOrEmpty(Properties.Settings.Default.LastBinOpenDir))
                ofd.InitialDirectory = Properties.Settings.Default.LastBinOpenDir;

            if (ofd.ShowDialog() == DialogResult.OK)
            {
                Properties.Settings.Default.LastBinOpenDir = Path.GetDirectoryName(ofd.FileName);
                Properties.Settings.Default.Save();

                var fileInfo = new FileInfo(ofd.FileName);
                // The file is checked against total flash size before its bytes are loaded; the
                // write offset is not part of this check.
                if (fileInfo.Length > _isp.TargetParameters.FlashTotalSize)
                {
                    MessageBox.Show("Selected file is larger than target flash device",
                                    "Error",
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                _binToWrite = File.ReadAllBytes(ofd.FileName);
                UpdateForm();
            }
        }

        private void btnWriteBin_Click(object sender, EventArgs e)
        {
            int offset;
            // The offset is hex text, so "10000" means 65536.
            if (!int.TryParse(txtWriteOffset.Text, System.Globalization.NumberStyles.HexNumber, null, out offset))
            {
                MessageBox.Show("Invalid offset entered", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            _state = FormState.OperationInProgress;
            _isp.Write(_binToWrite, offset, _binToWrite.Length);
            prgOperation.Value = 0;
            UpdateForm();
            SaveDefaults();
        }

        private void btnReadBin_Click(object sender, EventArgs e)
        {
            int offset, length;
            if (!int.TryParse(txtReadOffset.Text, System.Globalization.NumberStyles.HexNumber, null, out offset))
            {
                MessageBox.Show("Invalid offset entered", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (!int.TryParse(txtReadLen.Text, System.Globalization.NumberStyles.HexNumber, null, out length))
            {
                MessageBox.Show("Invalid length entered", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Offset plus length must fit in flash; with 128 KB of flash, offset 0x1F000 and
            // length 0x2000 end at 0x21000 and are rejected.
            if (offset + length > _isp.TargetParameters.FlashTotalSize)
            {
                MessageBox.Show("Specified read is larger than target flash device",
                                "Error",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The read is started before the state change; its data arrives through the
            // OperationResult callback.
            _isp.Read(offset, length);
            _state = FormState.OperationInProgress;
            prgOperation.Value = 0;
            UpdateForm();
            SaveDefaults();
        }

        private void btnSaveBin_Click(object sender, EventArgs e)
        {
            var sfd = new SaveFileDialog
                          {
                              Title = "Save BIN file",
                              Filter = "BIN files|*.bin|All files|*.*"
                          };
            // The last used file name and folder are offered again, with "data.bin" when nothing
            // has been saved yet.
            if (!string.IsNullOrEmpty(Properties.Settings.Default.LastSaveName))
                sfd.FileName = Properties.Settings.Default.LastSaveName;
            else
                sfd.FileName = "data.bin";

            if (!string.IsNullOrEmpty(Properties.Settings.Default.LastSaveDir))
                sfd.InitialDirectory = Properties.Settings.Default.LastSaveDir;

            if (sfd.ShowDialog() == DialogResult.OK)
            {
                // Settings are saved before the write, so the name and folder are remembered even
                // if writing fails.
                Properties.Settings.Default.LastSaveDir = Path.GetDirectoryName(sfd.FileName);
                Properties.Settings.Default.LastSaveName = Path.GetFileName(sfd.FileName);
                Properties.Settings.Default.Save();

                try
                {
                    File.WriteAllBytes(sfd.FileName, _binJustRead);
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.Message, "Error saving file", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void btnBoot_Click(object sender, EventArgs e)
        {
            // Only a true result ends the session; otherwise the form stays connected with no
            // message.
            if (_isp.BootTarget())
            {
                _state = FormState.Disconnected;
                UpdateForm();
                serialPort.Close();
            }
        }

        private void btnReset_Click(object sender, EventArgs e)
        {
            if (_isp.ResetTarget())
            {
                _state = FormState.Disconnected;
                UpdateForm();
                serialPort.Close();
            }
        }

        /// <summary>
        /// Returns to the start without contacting the target; the old EodIsp is left alone and
        /// replaced on the next connect.
        /// </summary>
        private void btnResetApp_Click(object sender, EventArgs e)
        {
            _state = FormState.Disconnected;
            serialPort.Close();
            lblFlashSize.Text = "Flash size: (Unknown)";
            lblBootOffset.Text = "Boot area offset: (Unknown)";
            UpdateForm();
        }

        private void btnSaveExecutable_Click(object sender, EventArgs e)
        {
            // Reached only if this button is made visible, since it starts hidden; the operation
            // completes through the usual result callback.
            _isp.LoadAndRead();
            _state = FormState.OperationInProgress;
            prgOperation.Value = 0;
            UpdateForm();
        }
    }
}
