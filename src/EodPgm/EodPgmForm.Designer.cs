namespace EodPgm
{
    partial class EodPgmForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnEnterPgm = new System.Windows.Forms.Button();
            this.grpControl = new System.Windows.Forms.GroupBox();
            this.lblBootOffset = new System.Windows.Forms.Label();
            this.lblFlashSize = new System.Windows.Forms.Label();
            this.btnReset = new System.Windows.Forms.Button();
            this.btnBoot = new System.Windows.Forms.Button();
            this.btnResetApp = new System.Windows.Forms.Button();
            this.lblStatus = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.ddlSerialPorts = new System.Windows.Forms.ComboBox();
            this.serialPort = new System.IO.Ports.SerialPort(this.components);
            this.grpProgramBoot = new System.Windows.Forms.GroupBox();
            this.btnSaveExecutable = new System.Windows.Forms.Button();
            this.btnProgramHexFile = new System.Windows.Forms.Button();
            this.btnOpenHexFile = new System.Windows.Forms.Button();
            this.grpWriteBin = new System.Windows.Forms.GroupBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtWriteOffset = new System.Windows.Forms.TextBox();
            this.btnWriteBin = new System.Windows.Forms.Button();
            this.btnOpenBin = new System.Windows.Forms.Button();
            this.prgOperation = new System.Windows.Forms.ProgressBar();
            this.grpReadBin = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.txtReadLen = new System.Windows.Forms.TextBox();
            this.txtReadOffset = new System.Windows.Forms.TextBox();
            this.btnSaveBin = new System.Windows.Forms.Button();
            this.btnReadBin = new System.Windows.Forms.Button();
            this.grpControl.SuspendLayout();
            this.grpProgramBoot.SuspendLayout();
            this.grpWriteBin.SuspendLayout();
            this.grpReadBin.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnEnterPgm
            // 
            this.btnEnterPgm.Location = new System.Drawing.Point(16, 50);
            this.btnEnterPgm.Name = "btnEnterPgm";
            this.btnEnterPgm.Size = new System.Drawing.Size(121, 39);
            this.btnEnterPgm.TabIndex = 0;
            this.btnEnterPgm.Text = "Enter programming mode";
            this.btnEnterPgm.UseVisualStyleBackColor = true;
            this.btnEnterPgm.Click += new System.EventHandler(this.btnEnterPgm_Click);
            // 
            // grpControl
            // 
            this.grpControl.Controls.Add(this.lblBootOffset);
            this.grpControl.Controls.Add(this.btnEnterPgm);
            this.grpControl.Controls.Add(this.lblFlashSize);
            this.grpControl.Controls.Add(this.btnReset);
            this.grpControl.Controls.Add(this.btnBoot);
            this.grpControl.Location = new System.Drawing.Point(12, 75);
            this.grpControl.Name = "grpControl";
            this.grpControl.Size = new System.Drawing.Size(368, 104);
            this.grpControl.TabIndex = 1;
            this.grpControl.TabStop = false;
            this.grpControl.Text = "Target Control";
            // 
            // lblBootOffset
            // 
            this.lblBootOffset.AutoSize = true;
            this.lblBootOffset.Location = new System.Drawing.Point(149, 22);
            this.lblBootOffset.Name = "lblBootOffset";
            this.lblBootOffset.Size = new System.Drawing.Size(140, 13);
            this.lblBootOffset.TabIndex = 7;
            this.lblBootOffset.Text = "Boot area offset: (Unknown)";
            // 
            // lblFlashSize
            // 
            this.lblFlashSize.AutoSize = true;
            this.lblFlashSize.Location = new System.Drawing.Point(18, 22);
            this.lblFlashSize.Name = "lblFlashSize";
            this.lblFlashSize.Size = new System.Drawing.Size(111, 13);
            this.lblFlashSize.TabIndex = 6;
            this.lblFlashSize.Text = "Flash size: (Unknown)";
            // 
            // btnReset
            // 
            this.btnReset.Location = new System.Drawing.Point(254, 50);
            this.btnReset.Name = "btnReset";
            this.btnReset.Size = new System.Drawing.Size(100, 39);
            this.btnReset.TabIndex = 5;
            this.btnReset.Text = "Hard reset";
            this.btnReset.UseVisualStyleBackColor = true;
            this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
            // 
            // btnBoot
            // 
            this.btnBoot.Location = new System.Drawing.Point(146, 50);
            this.btnBoot.Name = "btnBoot";
            this.btnBoot.Size = new System.Drawing.Size(100, 39);
            this.btnBoot.TabIndex = 1;
            this.btnBoot.Text = "Boot";
            this.btnBoot.UseVisualStyleBackColor = true;
            this.btnBoot.Click += new System.EventHandler(this.btnBoot_Click);
            // 
            // btnResetApp
            // 
            this.btnResetApp.Location = new System.Drawing.Point(267, 19);
            this.btnResetApp.Name = "btnResetApp";
            this.btnResetApp.Size = new System.Drawing.Size(99, 39);
            this.btnResetApp.TabIndex = 8;
            this.btnResetApp.Text = "Start again";
            this.btnResetApp.UseVisualStyleBackColor = true;
            this.btnResetApp.Click += new System.EventHandler(this.btnResetApp_Click);
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(19, 16);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(109, 13);
            this.lblStatus.TabIndex = 4;
            this.lblStatus.Text = "Status: Disconnected";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(19, 41);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(56, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "COM Port:";
            // 
            // ddlSerialPorts
            // 
            this.ddlSerialPorts.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ddlSerialPorts.FormattingEnabled = true;
            this.ddlSerialPorts.Location = new System.Drawing.Point(81, 38);
            this.ddlSerialPorts.Name = "ddlSerialPorts";
            this.ddlSerialPorts.Size = new System.Drawing.Size(87, 21);
            this.ddlSerialPorts.TabIndex = 2;
            this.ddlSerialPorts.SelectedIndexChanged += new System.EventHandler(this.ddlSerialPorts_SelectedIndexChanged);
            // 
            // grpProgramBoot
            // 
            this.grpProgramBoot.Controls.Add(this.btnSaveExecutable);
            this.grpProgramBoot.Controls.Add(this.btnProgramHexFile);
            this.grpProgramBoot.Controls.Add(this.btnOpenHexFile);
            this.grpProgramBoot.Location = new System.Drawing.Point(12, 185);
            this.grpProgramBoot.Name = "grpProgramBoot";
            this.grpProgramBoot.Size = new System.Drawing.Size(368, 76);
            this.grpProgramBoot.TabIndex = 2;
            this.grpProgramBoot.TabStop = false;
            this.grpProgramBoot.Text = "Program target software";
            // 
            // btnSaveExecutable
            // 
            this.btnSaveExecutable.Location = new System.Drawing.Point(255, 22);
            this.btnSaveExecutable.Name = "btnSaveExecutable";
            this.btnSaveExecutable.Size = new System.Drawing.Size(98, 39);
            this.btnSaveExecutable.TabIndex = 2;
            this.btnSaveExecutable.Text = "Save parsed executable...";
            this.btnSaveExecutable.UseVisualStyleBackColor = true;
            this.btnSaveExecutable.Visible = false;
            this.btnSaveExecutable.Click += new System.EventHandler(this.btnSaveExecutable_Click);
            // 
            // btnProgramHexFile
            // 
            this.btnProgramHexFile.Location = new System.Drawing.Point(146, 22);
            this.btnProgramHexFile.Name = "btnProgramHexFile";
            this.btnProgramHexFile.Size = new System.Drawing.Size(99, 39);
            this.btnProgramHexFile.TabIndex = 1;
            this.btnProgramHexFile.Text = "Program HEX file";
            this.btnProgramHexFile.UseVisualStyleBackColor = true;
            this.btnProgramHexFile.Click += new System.EventHandler(this.btnProgramHexFile_Click);
            // 
            // btnOpenHexFile
            // 
            this.btnOpenHexFile.Location = new System.Drawing.Point(16, 22);
            this.btnOpenHexFile.Name = "btnOpenHexFile";
            this.btnOpenHexFile.Size = new System.Drawing.Size(121, 39);
            this.btnOpenHexFile.TabIndex = 0;
            this.btnOpenHexFile.Text = "Open HEX file...";
            this.btnOpenHexFile.UseVisualStyleBackColor = true;
            this.btnOpenHexFile.Click += new System.EventHandler(this.btnOpenHexFile_Click);
            // 
            // grpWriteBin
            // 
            this.grpWriteBin.Controls.Add(this.label5);
            this.grpWriteBin.Controls.Add(this.label2);
            this.grpWriteBin.Controls.Add(this.txtWriteOffset);
            this.grpWriteBin.Controls.Add(this.btnWriteBin);
            this.grpWriteBin.Controls.Add(this.btnOpenBin);
            this.grpWriteBin.Location = new System.Drawing.Point(13, 267);
            this.grpWriteBin.Name = "grpWriteBin";
            this.grpWriteBin.Size = new System.Drawing.Size(367, 76);
            this.grpWriteBin.TabIndex = 3;
            this.grpWriteBin.TabStop = false;
            this.grpWriteBin.Text = "Write arbitrary data to flash";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(169, 53);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(32, 13);
            this.label5.TabIndex = 4;
            this.label5.Text = "(Hex)";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(129, 33);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(38, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Offset:";
            // 
            // txtWriteOffset
            // 
            this.txtWriteOffset.Location = new System.Drawing.Point(172, 30);
            this.txtWriteOffset.Name = "txtWriteOffset";
            this.txtWriteOffset.Size = new System.Drawing.Size(72, 20);
            this.txtWriteOffset.TabIndex = 2;
            this.txtWriteOffset.Text = "0";
            // 
            // btnWriteBin
            // 
            this.btnWriteBin.Location = new System.Drawing.Point(252, 20);
            this.btnWriteBin.Name = "btnWriteBin";
            this.btnWriteBin.Size = new System.Drawing.Size(100, 39);
            this.btnWriteBin.TabIndex = 1;
            this.btnWriteBin.Text = "Write to flash";
            this.btnWriteBin.UseVisualStyleBackColor = true;
            this.btnWriteBin.Click += new System.EventHandler(this.btnWriteBin_Click);
            // 
            // btnOpenBin
            // 
            this.btnOpenBin.Location = new System.Drawing.Point(15, 20);
            this.btnOpenBin.Name = "btnOpenBin";
            this.btnOpenBin.Size = new System.Drawing.Size(98, 39);
            this.btnOpenBin.TabIndex = 0;
            this.btnOpenBin.Text = "Open BIN file...";
            this.btnOpenBin.UseVisualStyleBackColor = true;
            this.btnOpenBin.Click += new System.EventHandler(this.btnOpenBin_Click);
            // 
            // prgOperation
            // 
            this.prgOperation.Location = new System.Drawing.Point(13, 440);
            this.prgOperation.Name = "prgOperation";
            this.prgOperation.Size = new System.Drawing.Size(367, 23);
            this.prgOperation.TabIndex = 4;
            // 
            // grpReadBin
            // 
            this.grpReadBin.Controls.Add(this.label4);
            this.grpReadBin.Controls.Add(this.label3);
            this.grpReadBin.Controls.Add(this.txtReadLen);
            this.grpReadBin.Controls.Add(this.txtReadOffset);
            this.grpReadBin.Controls.Add(this.btnSaveBin);
            this.grpReadBin.Controls.Add(this.btnReadBin);
            this.grpReadBin.Location = new System.Drawing.Point(13, 349);
            this.grpReadBin.Name = "grpReadBin";
            this.grpReadBin.Size = new System.Drawing.Size(367, 81);
            this.grpReadBin.TabIndex = 5;
            this.grpReadBin.TabStop = false;
            this.grpReadBin.Text = "Read arbitrary data from flash";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(124, 48);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(38, 13);
            this.label4.TabIndex = 5;
            this.label4.Text = "Offset:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(129, 23);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(43, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Length:";
            // 
            // txtReadLen
            // 
            this.txtReadLen.Location = new System.Drawing.Point(172, 20);
            this.txtReadLen.Name = "txtReadLen";
            this.txtReadLen.Size = new System.Drawing.Size(72, 20);
            this.txtReadLen.TabIndex = 3;
            this.txtReadLen.Text = "0";
            // 
            // txtReadOffset
            // 
            this.txtReadOffset.Location = new System.Drawing.Point(172, 46);
            this.txtReadOffset.Name = "txtReadOffset";
            this.txtReadOffset.Size = new System.Drawing.Size(72, 20);
            this.txtReadOffset.TabIndex = 2;
            this.txtReadOffset.Text = "0";
            // 
            // btnSaveBin
            // 
            this.btnSaveBin.Location = new System.Drawing.Point(254, 20);
            this.btnSaveBin.Name = "btnSaveBin";
            this.btnSaveBin.Size = new System.Drawing.Size(98, 38);
            this.btnSaveBin.TabIndex = 1;
            this.btnSaveBin.Text = "Save as BIN...";
            this.btnSaveBin.UseVisualStyleBackColor = true;
            this.btnSaveBin.Click += new System.EventHandler(this.btnSaveBin_Click);
            // 
            // btnReadBin
            // 
            this.btnReadBin.Location = new System.Drawing.Point(15, 20);
            this.btnReadBin.Name = "btnReadBin";
            this.btnReadBin.Size = new System.Drawing.Size(98, 38);
            this.btnReadBin.TabIndex = 0;
            this.btnReadBin.Text = "Read from flash";
            this.btnReadBin.UseVisualStyleBackColor = true;
            this.btnReadBin.Click += new System.EventHandler(this.btnReadBin_Click);
            // 
            // EodPgmForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(394, 475);
            this.Controls.Add(this.btnResetApp);
            this.Controls.Add(this.grpReadBin);
            this.Controls.Add(this.prgOperation);
            this.Controls.Add(this.grpWriteBin);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.grpProgramBoot);
            this.Controls.Add(this.ddlSerialPorts);
            this.Controls.Add(this.grpControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "EodPgmForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "8OD Serial Programmer";
            this.Load += new System.EventHandler(this.EodPgmForm_Load);
            this.grpControl.ResumeLayout(false);
            this.grpControl.PerformLayout();
            this.grpProgramBoot.ResumeLayout(false);
            this.grpWriteBin.ResumeLayout(false);
            this.grpWriteBin.PerformLayout();
            this.grpReadBin.ResumeLayout(false);
            this.grpReadBin.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnEnterPgm;
        private System.Windows.Forms.GroupBox grpControl;
        private System.Windows.Forms.Button btnBoot;
        private System.IO.Ports.SerialPort serialPort;
        private System.Windows.Forms.ComboBox ddlSerialPorts;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.GroupBox grpProgramBoot;
        private System.Windows.Forms.Button btnProgramHexFile;
        private System.Windows.Forms.Button btnOpenHexFile;
        private System.Windows.Forms.GroupBox grpWriteBin;
        private System.Windows.Forms.TextBox txtWriteOffset;
        private System.Windows.Forms.Button btnWriteBin;
        private System.Windows.Forms.Button btnOpenBin;
        private System.Windows.Forms.ProgressBar prgOperation;
        private System.Windows.Forms.GroupBox grpReadBin;
        private System.Windows.Forms.TextBox txtReadOffset;
        private System.Windows.Forms.Button btnSaveBin;
        private System.Windows.Forms.Button btnReadBin;
        private System.Windows.Forms.TextBox txtReadLen;
        private System.Windows.Forms.Button btnReset;
        private System.Windows.Forms.Label lblFlashSize;
        private System.Windows.Forms.Label lblBootOffset;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btnResetApp;
        private System.Windows.Forms.Button btnSaveExecutable;
    }
}
