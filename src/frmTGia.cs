using System;
using System.Drawing;
using System.Windows.Forms;

namespace SignOfflineV2._0
{
    // Cửa sổ liên hệ: mở từ nhãn "Liên hệ" trên thanh trạng thái.
    public class frmTGia : Form
    {
        private Label lbBQuyen;
        /// <summary>
        /// Its DialogResult closes the dialog, so it needs no Click handler.
        /// </summary>
        private Button btnDong;

        public frmTGia()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lbBQuyen = new System.Windows.Forms.Label();
            this.btnDong = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lbBQuyen
            // 
            this.lbBQuyen.AutoSize = true;
            this.lbBQuyen.Font = new System.Drawing.Font("Times New Roman", 9.75F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbBQuyen.Location = new System.Drawing.Point(40, 20);
            this.lbBQuyen.Name = "lbBQuyen";
            this.lbBQuyen.Text = "Bản quyền của DRASATRA";
            // 
            // btnDong
            // 
            this.btnDong.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnDong.Location = new System.Drawing.Point(80, 55);
            this.btnDong.Name = "btnDong";
            this.btnDong.Size = new System.Drawing.Size(75, 23);
            this.btnDong.Text = "Đóng";
            // 
            // frmTGia
            // 
            this.AcceptButton = this.btnDong;
            this.ClientSize = new System.Drawing.Size(240, 95);
            this.Controls.Add(this.lbBQuyen);
            this.Controls.Add(this.btnDong);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmTGia";
            this.Text = "Liên hệ";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
