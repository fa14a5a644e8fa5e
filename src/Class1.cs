using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Security.Cryptography.X509Certificates;

namespace SignOfflineV2._0
{
    public class Class1
    {
        /// <summary>
        /// Cho người dùng chọn một Certificate trong kho "My"; trả về null khi không chọn.
        /// </summary>
        public X509Certificate2 GetCertificate()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection sel = X509Certificate2UI.SelectFromCollection(store.Certificates,
                "Chọn Certificate", "Chọn một Certificate để ký", X509SelectionFlag.SingleSelection);
            store.Close();
            return sel.Count > 0 ? sel[0] : null;
        }

        /// <summary>
        /// Ký tất cả các part và relationship của file docx, xlsx; Certificate nằm trong part chữ ký.
        /// </summary>
        public void DigiSign(String path, X509Certificate2 cert)
        {
            using (Package package = Package.Open(path, FileMode.Open, FileAccess.ReadWrite))
            {
                List<Uri> parts = new List<Uri>();
                foreach (PackagePart part in package.GetParts()) parts.Add(part.Uri);
                PackageDigitalSignatureManager dsm = new PackageDigitalSignatureManager(package);
                dsm.CertificateOption = CertificateEmbeddingOption.InSignaturePart;
                dsm.Sign(parts, cert);
            }
        }

        public void convertWTo2007File(String fileInput, String fileOutput)
        {
            convert(fileInput, fileOutput, "docx");
        }

        public void convertExTo2007File(String fileInput, String fileOutput)
        {
            convert(fileInput, fileOutput, "xlsx");
        }

        // LibreOffice chuyển file sang định dạng mới, ghi vào thư mục của fileOutput.
        private void convert(String fileInput, String fileOutput, String type)
        {
            String dir = Path.GetDirectoryName(Path.GetFullPath(fileOutput));
            ProcessStartInfo psi = new ProcessStartInfo("soffice",
                "--headless --convert-to " + type + " --outdir \"" + dir + "\" \"" + fileInput + "\"");
            psi.UseShellExecute = false;
            using (Process p = Process.Start(psi)) p.WaitForExit();
            if (!File.Exists(fileOutput)) throw new IOException("Không chuyển được file " + fileInput);
        }
    }
}
