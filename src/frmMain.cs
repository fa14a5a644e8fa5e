/*
 * Lets a user pick PDF, Word and Excel files, choose an output folder (the executable's folder by
 * default) and a certificate, then signs each file into that folder. btnChonFile_Click runs a
 * batch: setPath fills arrFileInput and pathOutput, then signFile is called once per file and puts
 * it in the success or failure list. The three status-strip counters are stored only as label text
 * and are parsed back each time they change. A right-click menu on the failure list either removes
 * an entry or signs it again through signFile, then adjusts the counters. Two handlers keep the
 * failure-list label lined up with the splitter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography.X509Certificates;


namespace SignOfflineV2._0
{
    public class frmMain : Form
    {
      
        private Button btnChonFile;
        private GroupBox groupBox1;
        private TextBox txtPath;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel ttTSFKy;
        private ToolStripStatusLabel ttTSTKTCong;
        private ToolStripStatusLabel ttTSFKTBai;
        private ToolStripStatusLabel ttTSo;
        private ToolStripStatusLabel ttTCSo;
        private ToolStripStatusLabel ttTBSo;
        private ContextMenuStrip ctmTBai;
        private ToolStripMenuItem ttXoa;
        private ToolStripMenuItem ttKLai;
        private Label label3;
        private ToolStripStatusLabel ttTTBQuyen;
        private ListBox lsbTBai;
        private Button btnHDSDung;
        private Label label1;
        private ListBox lsbDSFKy;
        private Label lbDSTBai;
        private SplitContainer splitContainer1;
        /// <summary>
        /// Files picked in the latest open dialog; this is an empty array when the dialog was
        /// cancelled.
        /// </summary>
        private String[] arrFileInput;

        #region Khoi tao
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.btnChonFile = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnHDSDung = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.txtPath = new System.Windows.Forms.TextBox();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.ttTSFKy = new System.Windows.Forms.ToolStripStatusLabel();
            this.ttTSo = new System.Windows.Forms.ToolStripStatusLabel();
            this.ttTSTKTCong = new System.Windows.Forms.ToolStripStatusLabel();
            this.ttTCSo = new System.Windows.Forms.ToolStripStatusLabel();
            this.ttTSFKTBai = new System.Windows.Forms.ToolStripStatusLabel();
            this.ttTBSo = new System.Windows.Forms.ToolStripStatusLabel();
            this.ttTTBQuyen = new System.Windows.Forms.ToolStripStatusLabel();
            this.ctmTBai = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.ttXoa = new System.Windows.Forms.ToolStripMenuItem();
            this.ttKLai = new System.Windows.Forms.ToolStripMenuItem();
            this.label1 = new System.Windows.Forms.Label();
            this.lbDSTBai = new System.Windows.Forms.Label();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.lsbDSFKy = new System.Windows.Forms.ListBox();
            this.lsbTBai = new System.Windows.Forms.ListBox();
            this.groupBox1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.ctmTBai.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnChonFile
            // 
            this.btnChonFile.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnChonFile.Image = global::SignOfflineV2._0.Properties.Resources._1318305134_check;
            this.btnChonFile.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnChonFile.Location = new System.Drawing.Point(343, 57);
            this.btnChonFile.Name = "btnChonFile";
            this.btnChonFile.Size = new System.Drawing.Size(88, 26);
            this.btnChonFile.TabIndex = 0;
            this.btnChonFile.Text = "Chọn file ký";
            this.btnChonFile.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnChonFile.UseVisualStyleBackColor = true;
            this.btnChonFile.Click += new System.EventHandler(this.btnChonFile_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnHDSDung);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.txtPath);
            this.groupBox1.Controls.Add(this.btnChonFile);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(736, 88);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            // 
            // btnHDSDung
            // 
            this.btnHDSDung.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnHDSDung.Image = global::SignOfflineV2._0.Properties.Resources._1318305134_check;
            this.btnHDSDung.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnHDSDung.Location = new System.Drawing.Point(588, 57);
            this.btnHDSDung.Name = "btnHDSDung";
            this.btnHDSDung.Size = new System.Drawing.Size(124, 26);
            this.btnHDSDung.TabIndex = 8;
            this.btnHDSDung.Text = "Hướng dẫn sử dụng";
            this.btnHDSDung.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnHDSDung.UseVisualStyleBackColor = true;
            this.btnHDSDung.Click += new System.EventHandler(this.btHelp_Click);
            // 
            // label3
            // 
            this.label3.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Times New Roman", 9.75F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.ForeColor = System.Drawing.SystemColors.Desktop;
            this.label3.Location = new System.Drawing.Point(323, 12);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(128, 15);
            this.label3.TabIndex = 7;
            this.label3.Text = "Bản quyền của DRASATRA";
            // 
            // txtPath
            // 
            this.txtPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtPath.Font = new System.Drawing.Font("Times New Roman", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtPath.Location = new System.Drawing.Point(29, 32);
            this.txtPath.Name = "txtPath";
            this.txtPath.Size = new System.Drawing.Size(683, 21);
            this.txtPath.TabIndex = 1;
            this.txtPath.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtPath_KeyPress);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ttTSFKy,
            this.ttTSo,
            this.ttTSTKTCong,
            this.ttTCSo,
            this.ttTSFKTBai,
            this.ttTBSo,
            this.ttTTBQuyen});
            this.statusStrip1.Location = new System.Drawing.Point(0, 474);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(736, 24);
            this.statusStrip1.TabIndex = 4;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // ttTSFKy
            // 
            this.ttTSFKy.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)(((System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom | System.Windows.Forms.ToolStripStatusLabelBorderSides.Left) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top)));
            this.ttTSFKy.Font = new System.Drawing.Font("Times New Roman", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ttTSFKy.Name = "ttTSFKy";
            this.ttTSFKy.Size = new System.Drawing.Size(99, 19);
            this.ttTSFKy.Text = "Tổng Số file ký: ";
            // 
            // ttTSo
            // 
            this.ttTSo.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)(((System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right)
                        | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top)));
            this.ttTSo.Font = new System.Drawing.Font("Times New Roman", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ttTSo.ForeColor = System.Drawing.Color.DarkRed;
            this.ttTSo.Name = "ttTSo";
            this.ttTSo.Size = new System.Drawing.Size(17, 19);
            this.ttTSo.Text = "0";
            // 
            // ttTSTKTCong
            // 
            this.ttTSTKTCong.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)(((System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom | System.Windows.Forms.ToolStripStatusLabelBorderSides.Left) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top)));
            this.ttTSTKTCong.Font = new System.Drawing.Font("Times New Roman", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ttTSTKTCong.Name = "ttTSTKTCong";
            this.ttTSTKTCong.Size = new System.Drawing.Size(157, 19);
            this.ttTSTKTCong.Text = "Tổng số file ký thành công: ";
            // 
            // ttTCSo
            // 
            this.ttTCSo.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)(((System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right)
                        | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top)));
            this.ttTCSo.Font = new System.Drawing.Font("Times New Roman", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ttTCSo.ForeColor = System.Drawing.Color.DarkRed;
            this.ttTCSo.Name = "ttTCSo";
            this.ttTCSo.Size = new System.Drawing.Size(17, 19);
            this.ttTCSo.Text = "0";
            // 
            // ttTSFKTBai
            // 
            this.ttTSFKTBai.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)(((System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom | System.Windows.Forms.ToolStripStatusLabelBorderSides.Left) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top)));
            this.ttTSFKTBai.Font = new System.Drawing.Font("Times New Roman", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ttTSFKTBai.Name = "ttTSFKTBai";
            this.ttTSFKTBai.Size = new System.Drawing.Size(139, 19);
            this.ttTSFKTBai.Text = "Tổng số file ký thất bại: ";
            // 
            // ttTBSo
            // 
            this.ttTBSo.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)(((System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right)
                        | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top)));
            this.ttTBSo.Font = new System.Drawing.Font("Times New Roman", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ttTBSo.ForeColor = System.Drawing.Color.DarkRed;
            this.ttTBSo.Name = "ttTBSo";
            this.ttTBSo.Size = new System.Drawing.Size(17, 19);
            this.ttTBSo.Text = "0";
            // 
            // ttTTBQuyen
            // 
            this.ttTTBQuyen.Image = global::SignOfflineV2._0.Properties.Resources._1320372436_mypc_help;
            this.ttTTBQuyen.Name = "ttTTBQuyen";
            this.ttTTBQuyen.Size = new System.Drawing.Size(57, 19);
            this.ttTTBQuyen.Text = "Liên hệ";
            this.ttTTBQuyen.Click += new System.EventHandler(this.btHelp_Click);
            // 
            // ctmTBai
            // 
            this.ctmTBai.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ttXoa,
            this.ttKLai});
            this.ctmTBai.Name = "contextMenuStrip1";
            this.ctmTBai.Size = new System.Drawing.Size(111, 48);
            this.ctmTBai.Text = "Ký lại";
            // 
            // ttXoa
            // 
            this.ttXoa.Image = global::SignOfflineV2._0.Properties.Resources._1318336242_edit_trash;
            this.ttXoa.Name = "ttXoa";
            this.ttXoa.Size = new System.Drawing.Size(110, 22);
            this.ttXoa.Text = "Xóa";
            this.ttXoa.Click += new System.EventHandler(this.ttXoa_Click);
            // 
            // ttKLai
            // 
            this.ttKLai.Image = global::SignOfflineV2._0.Properties.Resources._1318305180_refresh;
            this.ttKLai.Name = "ttKLai";
            this.ttKLai.Size = new System.Drawing.Size(110, 22);
            this.ttKLai.Text = "Ký lại";
            this.ttKLai.Click += new System.EventHandler(this.ttXoa_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Times New Roman", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(7, 97);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(167, 15);
            this.label1.TabIndex = 8;
            this.label1.Text = "Danh sach file ký thành công: ";
            // 
            // lbDSTBai
            // 
            this.lbDSTBai.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lbDSTBai.AutoSize = true;
            this.lbDSTBai.Font = new System.Drawing.Font("Times New Roman", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbDSTBai.Location = new System.Drawing.Point(390, 97);
            this.lbDSTBai.Name = "lbDSTBai";
            this.lbDSTBai.Size = new System.Drawing.Size(149, 15);
            this.lbDSTBai.TabIndex = 9;
            this.lbDSTBai.Text = "Danh sách file ký thất bại: ";
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.Location = new System.Drawing.Point(10, 122);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.splitContainer1.Panel1.Controls.Add(this.lsbDSFKy);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.lsbTBai);
            this.splitContainer1.Size = new System.Drawing.Size(716, 349);
            this.splitContainer1.SplitterDistance = 382;
            this.splitContainer1.TabIndex = 11;
            this.splitContainer1.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitContainer1_SplitterMoved);
            // 
            // lsbDSFKy
            // 
            this.lsbDSFKy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lsbDSFKy.Font = new System.Drawing.Font("Times New Roman", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lsbDSFKy.FormattingEnabled = true;
            this.lsbDSFKy.ItemHeight = 15;
            this.lsbDSFKy.Location = new System.Drawing.Point(0, 0);
            this.lsbDSFKy.Name = "lsbDSFKy";
            this.lsbDSFKy.Size = new System.Drawing.Size(382, 349);
            this.lsbDSFKy.TabIndex = 7;
            // 
            // lsbTBai
            // 
            this.lsbTBai.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lsbTBai.Font = new System.Drawing.Font("Times New Roman", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lsbTBai.FormattingEnabled = true;
            this.lsbTBai.ItemHeight = 15;
            this.lsbTBai.Location = new System.Drawing.Point(0, 0);
            this.lsbTBai.Name = "lsbTBai";
            this.lsbTBai.Size = new System.Drawing.Size(330, 349);
            this.lsbTBai.TabIndex = 7;
            this.lsbTBai.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lsbTBai_MouseDown);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(736, 498);
            this.Controls.Add(this.lbDSTBai);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.groupBox1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Drasatra Offline Sign";
            this.Resize += new System.EventHandler(this.frmMain_Resize);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ctmTBai.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        public frmMain()
        {
            InitializeComponent();
            // Prefix that the file names of each batch are appended after.
            txtPath.Text = "Các file ký: ";

        }
        private IContainer components = null;
        /// <summary>
        /// Output folder for the batch or retry in progress; both entry points first reset it to
        /// the executable's folder.
        /// </summary>
        private string pathOutput = "";
        /// <summary>
        /// Stays 0 until the first batch has written its names into txtPath, so only that batch
        /// drops the leading separator.
        /// </summary>
        private int flag = 0;
        #endregion


        #region set Path
        private Boolean setPath()
        {
            OpenFileDialog fileOpenfileDialog = new OpenFileDialog();
            fileOpenfileDialog.Filter = "Các loại file pdf,excel,word |*.pdf;*.xls;*.xlsx;*.doc;*.docx";
            fileOpenfileDialog.InitialDirectory = "Desktop";
            fileOpenfileDialog.Multiselect = true;
            fileOpenfileDialog.ShowDialog();
            arrFileInput = fileOpenfileDialog.FileNames;
            // A cancelled open dialog yields no FileNames, which ends the batch here before any
            // counter changes.
            if (arrFileInput == null || arrFileInput.Length == 0) return false;


            DialogResult result;
            result = MessageBox.Show("Bạn có muốn chọn thư mục chứa không?", "Nhắc nhở!",
                                                      MessageBoxButtons.YesNo,
                                                      MessageBoxIcon.Question,
                                                      MessageBoxDefaultButton.Button2);

            if (result == DialogResult.Yes)
            {
                
                // Choosing the source folder and answering Yes reopens the folder dialog;
                // answering No abandons the batch.
                while (true)
                {
                    FolderBrowserDialog fd = new FolderBrowserDialog();
                    // Cancelling the folder dialog cancels the batch: its empty path would put the outputs
                    // at the root of the drive.
                    if (fd.ShowDialog() != DialogResult.OK) return false;
                    pathOutput = fd.SelectedPath;
                    // Only the first file's folder is compared.
                    if (pathOutput.Equals(Path.GetDirectoryName(arrFileInput[0])))
                    {
                        DialogResult result1 = MessageBox.Show("Bạn phải chọn thư mục khác với thư mục hiện tại. Bạn có muốn tiếp tục không?", "Nhắc nhở!", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                        if (result1 == DialogResult.No) return false;
                    }
                    else break;
                }
            }
            // Also reached when the user declines to pick a folder, leaving pathOutput as the
            // caller set it.
            return true;
        }

        private void btnChonFile_Click(object sender, EventArgs e)
        {
            // This must run before setPath, which overwrites pathOutput only when a folder is
            // chosen; otherwise an earlier batch's folder would be reused.
            pathOutput = Path.GetDirectoryName(Application.ExecutablePath); 
            if (!setPath()) return;

            // The certificate is asked for after the files, so a null result stops the whole batch
            // with no counter changed.
            X509Certificate2 certificate = new Class1().GetCertificate();
            if (certificate == null)
            {
                MessageBox.Show("Bạn phải chọn một Certifile để thực hiện việc ký", "Nhắc nhở");
            }
            else
            {
                String TenFileKy = "";
                // signFile catches its own errors, so one failing file does not stop the files
                // after it.
                foreach (String fileInput in arrFileInput)
                {
                    TenFileKy += "; " + Path.GetFileName(fileInput);
                    String fileOutput = pathOutput + "\\" + Path.GetFileName(fileInput);                    
                    signFile(fileInput, fileOutput, certificate);
                }
                // For a.pdf and b.docx, TenFileKy is "; a.pdf; b.docx". The first batch trims the
                // leading ';' to give " a.pdf; b.docx". Later batches keep "; " so that their
                // names stay separated from earlier ones.
                if (this.flag == 0)
                {
                    txtPath.Text = txtPath.Text + TenFileKy.TrimStart(';');
                    this.flag = 1;
                }
                else txtPath.Text = txtPath.Text + TenFileKy;                
            }
        }
        #endregion


        #region xử lý file gốc

        private void signFile(String fileInput, String fileOutput, X509Certificate2 cert)
        {
            // This runs before the try, so every call counts toward the total.
            ttTSo.Text = (int.Parse(ttTSo.Text) + 1).ToString();
            try
            {
                if (fileInput == null || fileInput.Length == 0) return;
                String typeFile = Path.GetExtension(fileInput).ToLowerInvariant();
                // With no folder chosen, a source beside the executable is its own output, and writing it would
                // empty it. It fails instead and stays as it was. A .doc or .xls gets a new name, so it is signed.
                if (!typeFile.Equals(".doc") && !typeFile.Equals(".xls") && Path.GetFullPath(fileOutput).Equals(Path.GetFullPath(fileInput)))
                    throw new IOException("Không thể ký đè lên file gốc " + fileInput);

                // Extensions were lower-cased above, so a file named ".PDF" also matches.
                if (typeFile.Equals(".pdf"))
                {
                    SignPDF.SignHashed(cert, fileInput, fileOutput);
                }

                if (typeFile.Equals(".doc"))
                {
                    // For example, "report.doc" becomes "report.docx" in the output folder, and
                    // the converted copy is what gets signed.
                    fileOutput = fileOutput + "x";
                    new Class1().convertWTo2007File(fileInput, fileOutput);
                    new Class1().DigiSign(fileOutput, cert);                    
                }
                if (typeFile.Equals(".docx"))
                {
                    // With overwrite set, an earlier output of the same name is replaced. The
                    // signing then works on this copy and leaves the source untouched.
                    File.Copy(fileInput, fileOutput, true);
                    new Class1().DigiSign(fileOutput, cert);                   
                }

                if (typeFile.Equals(".xls"))
                {
                    fileOutput = fileOutput + "x";
                    new Class1().convertExTo2007File(fileInput, fileOutput);
                    new Class1().DigiSign(fileOutput, cert);                    
                }
                if (typeFile.Equals(".xlsx"))
                {
                    File.Copy(fileInput, fileOutput, true);
                    new Class1().DigiSign(fileOutput, cert);                   
                }
                // The output path is listed, so a .doc shows up under its new .docx name.
                lsbDSFKy.Items.Add(fileOutput);
                ttTCSo.Text = (int.Parse(ttTCSo.Text) + 1).ToString();                
            }            
            catch (Exception)
            {
                ttTBSo.Text = (int.Parse(ttTBSo.Text) + 1).ToString();
                // The input path goes into the failure list, so a retry starts again from the
                // source file.
                lsbTBai.Items.Add(fileInput);
                // This removes any partial output, including a half-converted .docx or .xlsx. An output
                // that is the source itself (inputs beside the executable, no folder chosen) is kept.
                if (File.Exists(fileOutput) && !Path.GetFullPath(fileOutput).Equals(Path.GetFullPath(fileInput))) File.Delete(fileOutput);    
            }
        }       

        #endregion

        private void txtPath_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Every typed character is swallowed, so the text only changes from code.
            e.Handled = true;
        }

        private void btHelp_Click(object sender, EventArgs e)
        {
            // Both controls share this handler. The contact form opens modally, and the help form
            // opens modelessly so the main form stays usable.
            if (sender.Equals(ttTTBQuyen))
            {
                frmTGia frmTGia = new frmTGia();
                frmTGia.StartPosition = FormStartPosition.CenterScreen;
                frmTGia.ShowDialog();
            }
            else if (sender.Equals(btnHDSDung))
            {
                frmHelp frmHelp = new frmHelp();
                frmHelp.StartPosition = FormStartPosition.CenterScreen;
                frmHelp.Show();
            }
        }

        private void lsbTBai_MouseDown(object sender, MouseEventArgs e)
        {
            // Both menu actions use the current selection, so the menu opens only when an item is
            // selected.
            if (e.Button == MouseButtons.Right && lsbTBai.Items.Count > 0 && lsbTBai.SelectedIndex >=0)
            {
                ctmTBai.Show(lsbTBai, e.Location);
            }
        }

        private void ttXoa_Click(object sender, EventArgs e)
        {
            // Both menu items are wired here; the sender decides between removing the entry and
            // signing it again.
            if (sender.Equals(ttXoa))
            {
                lsbTBai.Items.RemoveAt(lsbTBai.SelectedIndex);
            }
            else
            {
                pathOutput = Path.GetDirectoryName(Application.ExecutablePath);
                DialogResult result;
                result = MessageBox.Show("Bạn có muốn chọn thư mục chứa không?", "Nhắc nhở!",
                                                          MessageBoxButtons.YesNo,
                                                          MessageBoxIcon.Question,
                                                          MessageBoxDefaultButton.Button2);

                if (result == DialogResult.Yes)
                {

                    while (true)
                    {
                        FolderBrowserDialog fd = new FolderBrowserDialog();
                        if (fd.ShowDialog() != DialogResult.OK) return;
                        pathOutput = fd.SelectedPath;
                        // The retried file's own folder is compared, not the latest batch's.
                        if (pathOutput.Equals(Path.GetDirectoryName(lsbTBai.SelectedItem.ToString())))
                        {
                            DialogResult result1 = MessageBox.Show("Bạn phải chọn thư mục khác với thư mục hiện tại. Bạn có muốn tiếp tục không?", "Nhắc nhở!", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                            if (result1 == DialogResult.No) return;
                        }
                        else break;
                    }
                }

                // This early return, like the returns in the folder loop, leaves the entry and the
                // counters unchanged.
                X509Certificate2 certificate = new Class1().GetCertificate();
                if (certificate == null)
                {
                    MessageBox.Show("Bạn phải chọn một Certifile để thực hiện việc ký", "Nhắc nhở");
                    return;
                }
                String fileInput = lsbTBai.SelectedItem.ToString();
                String fileOutput = pathOutput + "\\" + Path.GetFileName(fileInput);
                // signFile adds one to the total and one to success or failure. On failure it also
                // appends the input again at the end of the list.
                signFile(fileInput, fileOutput, certificate);
                // Appending does not shift earlier indices, so this removes the original selected
                // entry, not the one signFile just added.
                lsbTBai.Items.RemoveAt(lsbTBai.SelectedIndex);
            }
            // Take total 5, success 3, failure 2. A successful retry moves these to 6/4/2 in
            // signFile and to 5/4/1 here. A failed retry moves them to 6/3/3, then back to 5/3/2.
            // A delete gives 4/3/1. Each path keeps total equal to success plus failure.
            ttTBSo.Text = (int.Parse(ttTBSo.Text) - 1).ToString();
            ttTSo.Text = (int.Parse(ttTSo.Text) - 1).ToString();
        }

        private void frmMain_Resize(object sender, EventArgs e)
        {
            // The label is placed 6 pixels past the left list's right edge, at the same height as
            // label1.
            Point p = new Point(lsbDSFKy.Location.X + lsbDSFKy.Size.Width + 6, 97);
            lbDSTBai.Location = p;
        }

        private void splitContainer1_SplitterMoved(object sender, SplitterEventArgs e)
        {
            // The label tracks the new splitter position, 4 pixels to its right, at the same fixed
            // height.
            Point p = new Point(e.X+4, 97);
            lbDSTBai.Location = p;
        }
    }   
}
