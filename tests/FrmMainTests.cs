/*
 * Tests the main window's signing through reflection. A shared fixture makes source documents once
 * with LibreOffice, and each test copies one to a fresh name and calls frmMain's private signFile
 * or a click handler. It then checks the output, the success and failure lists and the status-bar
 * counters. PDF output goes through iTextSharp's signature check, and packages go through their
 * XML signature and manifest digests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Windows.Forms;
using System.Xml;
using iTextSharp.text.pdf;
using SignOfflineV2._0;
using Xunit;

// Sources made once by LibreOffice: a.docx, c.doc, d.xls and e.pdf.
public class Sources : IDisposable
{
    /// <summary>
    /// Unique for each fixture, and Dispose deletes it with everything the tests wrote inside.
    /// </summary>
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "signtests-" + Guid.NewGuid().ToString("N"));

    public Sources()
    {
        Directory.CreateDirectory(Dir);
        File.WriteAllText(Path.Combine(Dir, "a.txt"), "Xin chao");
        File.WriteAllText(Path.Combine(Dir, "b.csv"), "1,2\n3,4\n");
        // Each row gives source, format and final name. soffice names its output after the source,
        // so each conversion gets its own work folder and is then renamed: a.txt with doc writes
        // c/a.doc, which is moved to c.doc.
        foreach (string[] c in new[] { new[] { "a.txt", "docx", "a" }, new[] { "a.txt", "doc", "c" }, new[] { "b.csv", "xls", "d" }, new[] { "a.txt", "pdf", "e" } })
        {
            string work = Path.Combine(Dir, c[2]);
            Directory.CreateDirectory(work);
            Process.Start(new ProcessStartInfo("soffice", "--headless --convert-to " + c[1] + " --outdir " + work + " " + Path.Combine(Dir, c[0])) { UseShellExecute = false }).WaitForExit();
            File.Move(Path.Combine(work, Path.GetFileNameWithoutExtension(c[0]) + "." + c[1]), Path.Combine(Dir, c[2] + "." + c[1]));
        }
    }

    public void Dispose() => Directory.Delete(Dir, true);
}

public class FrmMainTests : IClassFixture<Sources>, IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with a fresh form and fresh
    /// counters.
    /// </summary>
    readonly frmMain form = new frmMain();
    readonly string src, outDir;
    static readonly X509Certificate2 cert = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test.pfx"), "1234");

    public FrmMainTests(Sources sources)
    {
        src = sources.Dir;
        outDir = Path.Combine(src, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(outDir);
    }

    public void Dispose() => form.Dispose();

    /// <summary>
    /// If a private member is renamed, GetField returns null and the test fails with
    /// NullReferenceException.
    /// </summary>
    T Field<T>(string name) => (T)typeof(frmMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

    /// <summary>
    /// An exception from the invoked method arrives wrapped in TargetInvocationException, so the
    /// failure tests pass only if signFile handles its errors itself.
    /// </summary>
    void Call(string name, params object[] args) => typeof(frmMain).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);

    // As btnChonFile_Click joins them: the output folder, a backslash, the input's name.
    void Sign(string fileInput) => Call("signFile", fileInput, outDir + "\\" + Path.GetFileName(fileInput), cert);

    /// <summary>
    /// The three status-bar label texts joined by spaces; one success is expected to give 1 1 0 and
    /// one failure 1 0 1.
    /// </summary>
    string Counts => Field<ToolStripStatusLabel>("ttTSo").Text + " " + Field<ToolStripStatusLabel>("ttTCSo").Text + " " + Field<ToolStripStatusLabel>("ttTBSo").Text;

    string Copy(string name, string content = null)
    {
        // A GUID name with the requested extension, so each test signs its own input and the
        // fixture files stay untouched; when content is given, the named file need not exist.
        string path = Path.Combine(src, Guid.NewGuid().ToString("N") + Path.GetExtension(name));
        if (content == null) File.Copy(Path.Combine(src, name), path); else File.WriteAllText(path, content);
        return path;
    }

    // The package signature checks with the embedded certificate, and every plain part's digest in its manifest matches.
    static void AssertPackageSigned(string path)
    {
        using (Package package = Package.Open(path, FileMode.Open, FileAccess.Read))
        {
            // Single throws unless the package holds exactly one signature part.
            PackagePart sigPart = package.GetParts().Single(p => p.ContentType.EndsWith("digital-signature-xmlsignature+xml"));
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(sigPart.GetStream());
            SignedXml signedXml = new SignedXml(doc);
            signedXml.LoadXml(doc.DocumentElement);
            // The parameterless CheckSignature takes the key from the signature's KeyInfo, so this
            // also requires the certificate to be embedded there.
            Assert.True(signedXml.CheckSignature());
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("d", SignedXml.XmlDsigNamespaceUrl);
            // References with Transforms are relationship parts digested after the relationship
            // transform, so only the others can match a plain SHA-256 of the part's stream.
            XmlNodeList refs = doc.SelectNodes("//d:Manifest/d:Reference[not(d:Transforms)]", ns);
            Assert.NotEmpty(refs.Cast<XmlElement>());
            foreach (XmlElement r in refs)
                using (Stream s = package.GetPart(new Uri(r.GetAttribute("URI").Split('?')[0], UriKind.Relative)).GetStream())
                    Assert.Equal(r.SelectSingleNode("d:DigestValue", ns).InnerText, Convert.ToBase64String(SHA256.Create().ComputeHash(s)));
        }
    }

    [Fact]
    public void MainWindowStartsWithImagesAndOpensGuide()
    {
        Assert.NotNull(form.Icon);
        Assert.NotNull(Field<Button>("btnChonFile").Image);
        Assert.NotNull(Field<ToolStripMenuItem>("ttKLai").Image);
        // Single below throws unless exactly one guide window is open, so the handler must show it
        // without blocking.
        Call("btHelp_Click", Field<Button>("btnHDSDung"), EventArgs.Empty);
        Form guide = Application.OpenForms.OfType<frmHelp>().Single();
        guide.Close();
    }

    [Fact]
    public void PdfIsSignedListedAndCounted()
    {
        string pdf = Copy("e.pdf");
        Sign(pdf);
        string output = Path.Combine(outDir, Path.GetFileName(pdf));
        AcroFields fields = new PdfReader(output).AcroFields;
        PdfPkcs7 pkcs7 = fields.VerifySignature(fields.GetSignatureNames()[0]);
        Assert.True(pkcs7.Verify());
        Assert.Equal("CN=Nguyen Van Thu", pkcs7.SigningCertificate.SubjectDN.ToString());
        Assert.Single(Field<ListBox>("lsbDSFKy").Items);
        Assert.Equal("1 1 0", Counts);
    }

    [Theory]
    [InlineData("x.pdf")]
    [InlineData("x.docx")]
    public void FileThatCannotBeSignedFailsWithNoOutput(string name)
    {
        // Plain text under a document extension, so it cannot be opened as a document.
        string broken = Copy(name, "not a document");
        Sign(broken);
        Assert.Equal(broken, Field<ListBox>("lsbTBai").Items[0]);
        Assert.Empty(Directory.GetFiles(outDir));
        Assert.Equal("1 0 1", Counts);
    }

    // With no folder chosen, a source beside the executable is its own output: the signing fails and the source stays.
    [Theory]
    [InlineData("e.pdf")]
    [InlineData("a.docx")]
    public void SourceThatIsItsOwnOutputFailsAndIsKept(string name)
    {
        string input = Copy(name);
        byte[] before = File.ReadAllBytes(input);
        // Joined with the source folder instead of outDir, the output path equals the input path.
        Call("signFile", input, src + "\\" + Path.GetFileName(input), cert);
        Assert.Equal(before, File.ReadAllBytes(input));
        Assert.Equal("1 0 1", Counts);
    }

    [Theory]
    [InlineData("a.docx", ".docx")]
    [InlineData("c.doc", ".docx")]
    [InlineData("d.xls", ".xlsx")]
    public void WordAndExcelAreSignedAfterCopyOrConversion(string name, string extension)
    {
        string input = Copy(name);
        byte[] before = File.ReadAllBytes(input);
        Sign(input);
        // A .doc or .xls source is expected back as .docx or .xlsx under the same base name.
        string output = Path.Combine(outDir, Path.GetFileNameWithoutExtension(input) + extension);
        AssertPackageSigned(output);
        Assert.Equal(before, File.ReadAllBytes(input));
        // GetFullPath normalizes the backslash-joined entry so that it equals Path.Combine's
        // result.
        Assert.Equal(output, Path.GetFullPath((string)Field<ListBox>("lsbDSFKy").Items[0]));
        Assert.Equal("1 1 0", Counts);
    }

    [Fact]
    public void RemoveTakesFailedFileOutOfListAndCounts()
    {
        Sign(Copy("x.pdf", "not a pdf"));
        ListBox failed = Field<ListBox>("lsbTBai");
        failed.SelectedIndex = 0;
        Call("ttXoa_Click", Field<ToolStripMenuItem>("ttXoa"), EventArgs.Empty);
        Assert.Empty(failed.Items);
        // Removing the entry also takes it off the total and failed counters.
        Assert.Equal("0 0 0", Counts);
    }
}
