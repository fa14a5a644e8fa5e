// Stand-in for System.Security's X509Certificate2UI.SelectFromCollection, which Mono leaves unimplemented
// (it throws NotImplementedException). A small modal list of the certificates' subjects with OK and Cancel.
using System.Windows.Forms;

namespace System.Security.Cryptography.X509Certificates
{
    public static class X509Certificate2UI
    {
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message, X509SelectionFlag selectionFlag)
        {
            X509Certificate2Collection selected = new X509Certificate2Collection();
            using (Form form = new Form())
            {
                Label label = new Label { Text = message, Dock = DockStyle.Top };
                ListBox list = new ListBox { Dock = DockStyle.Fill };
                if (selectionFlag == X509SelectionFlag.MultiSelection) list.SelectionMode = SelectionMode.MultiExtended;
                // Each row shows only the certificate's Subject here, while the Windows dialog
                // lists issuer, expiry and other columns as well.
                foreach (X509Certificate2 cert in certificates) list.Items.Add(cert.Subject);
                if (list.Items.Count > 0) list.SelectedIndex = 0;
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
                Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 28 };
                buttons.Controls.Add(ok);
                buttons.Controls.Add(cancel);
                form.Controls.Add(list);
                form.Controls.Add(label);
                form.Controls.Add(buttons);
                form.Text = title;
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                form.StartPosition = FormStartPosition.CenterScreen;
                if (form.ShowDialog() == DialogResult.OK)
                    foreach (int i in list.SelectedIndices) selected.Add(certificates[i]);
            }
            return selected;
        }
    }
}
