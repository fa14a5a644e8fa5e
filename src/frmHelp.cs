/*
 * A read-only text box that fills the window and shows the fixed, numbered usage guide.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SignOfflineV2._0
{
    // Cửa sổ hướng dẫn sử dụng: mở từ nút "Hướng dẫn sử dụng".
    public class frmHelp : Form
    {
        private TextBox txtHDan;

        public frmHelp()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.txtHDan = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // txtHDan
            // 
            this.txtHDan.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtHDan.Font = new System.Drawing.Font("Times New Roman", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtHDan.Multiline = true;
            this.txtHDan.Name = "txtHDan";
            this.txtHDan.ReadOnly = true;
            this.txtHDan.Text = "1. Bấm \"Chọn file ký\" và chọn một hoặc nhiều file pdf, doc, docx, xls, xlsx.\r\n" +
                "2. Chọn \"Yes\" để chọn thư mục chứa file đã ký (khác thư mục của file gốc); chọn \"No\" thì file đã ký nằm cùng thư mục với chương trình.\r\n" +
                "3. Chọn Certificate dùng để ký. File doc và xls được chuyển sang docx và xlsx rồi mới ký.\r\n" +
                "4. File ký thành công nằm ở danh sách bên trái, file ký thất bại ở danh sách bên phải; các số đếm nằm ở thanh trạng thái.\r\n" +
                "5. Chọn một file trong danh sách thất bại, bấm chuột phải: \"Xóa\" để bỏ file khỏi danh sách, \"Ký lại\" để ký lại file đó.";
            // 
            // frmHelp
            // 
            this.ClientSize = new System.Drawing.Size(480, 200);
            this.Controls.Add(this.txtHDan);
            this.Name = "frmHelp";
            this.Text = "Hướng dẫn sử dụng";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
