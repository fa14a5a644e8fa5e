/*
 * Signs a PDF with a Windows certificate. iTextSharp opens a signature with a fixed-size hole for
 * the signature value, and the bytes around that hole are hashed with SHA-1. SignedCms then wraps
 * that hash in a PKCS#7 blob, which is written into the hole.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.util;
using iTextSharp.text.pdf;

namespace SignOfflineV2._0
{
    public class SignPDF
    {
        /// <summary>
        /// Ký file pdf: băm các đoạn byte của file rồi ký giá trị băm bằng SignedCms (adbe.pkcs7.sha1).
        /// </summary>
        public static void SignHashed(X509Certificate2 cert, String fileInput, String fileOutput)
        {
            Org.BouncyCastle.X509.X509Certificate[] chain = { new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(cert.RawData) };
            PdfReader reader = new PdfReader(fileInput);
            using (FileStream fout = new FileStream(fileOutput, FileMode.Create))
            {
                // '\0' keeps the input's PDF version.
                PdfStamper stp = PdfStamper.CreateSignature(reader, fout, '\0');
                PdfSignatureAppearance sap = stp.SignatureAppearance;
                sap.SetCrypto(null, chain, null, PdfSignatureAppearance.WincerSigned);
                sap.SignDate = DateTime.Now;
                PdfSignature dic = new PdfSignature(PdfName.AdobePpkms, PdfName.AdbePkcs7Sha1);
                dic.Date = new PdfDate(sap.SignDate);
                dic.Name = cert.GetNameInfo(X509NameType.SimpleName, false);
                sap.CryptoDictionary = dic;

                int csize = 8192;
                NullValueDictionary<PdfName, int> exc = new NullValueDictionary<PdfName, int>();
                // The hole holds csize bytes as hex, at two characters per byte plus the two angle
                // brackets, so 8192 gives 16386.
                exc[PdfName.Contents] = csize * 2 + 2;
                sap.PreClose(exc);

                byte[] hash;
                // RangeStream yields the whole output except that hole, so this is the hash the
                // signature covers.
                using (SHA1 sha = SHA1.Create()) hash = sha.ComputeHash(sap.RangeStream);
                SignedCms signedCms = new SignedCms(new ContentInfo(hash), false);
                signedCms.ComputeSignature(new CmsSigner(cert), false);
                byte[] pk = signedCms.Encode();

                byte[] outc = new byte[csize];
                // The rest of outc stays zero and pads the hole; a PKCS#7 blob longer than csize
                // makes Array.Copy throw.
                Array.Copy(pk, 0, outc, 0, pk.Length);
                PdfDictionary dic2 = new PdfDictionary();
                dic2.Put(PdfName.Contents, new PdfString(outc).SetHexWriting(true));
                sap.Close(dic2);
            }
        }
    }
}
