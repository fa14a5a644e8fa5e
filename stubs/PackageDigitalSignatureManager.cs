// Stand-in for WindowsBase's PackageDigitalSignatureManager, whose Sign Mono leaves unimplemented (it throws
// NotImplementedException). Only the members that Class1.DigiSign calls. It writes a real package signature as
// ECMA-376 Part 2 lays it out: a signature origin part, and an XML signature part whose SignedXml signs a manifest
// of the parts' digests (relationship parts through the relationship transform) and the signing time.
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace System.IO.Packaging
{
    public class PackageDigitalSignatureManager
    {
        private const string DsigNs = SignedXml.XmlDsigNamespaceUrl;
        private const string MdssiNs = "http://schemas.openxmlformats.org/package/2006/digital-signature";
        private const string RelsNs = "http://schemas.openxmlformats.org/package/2006/relationships";
        private const string RelsContentType = "application/vnd.openxmlformats-package.relationships+xml";
        private const string Sha256 = "http://www.w3.org/2001/04/xmlenc#sha256";

        private readonly Package package;

        public CertificateEmbeddingOption CertificateOption { get; set; }

        public PackageDigitalSignatureManager(Package package)
        {
            this.package = package;
        }

        /// <summary>
        /// Returns nothing here, while the WindowsBase Sign returns the PackageDigitalSignature it
        /// created.
        /// </summary>
        public void Sign(IEnumerable<Uri> parts, X509Certificate certificate)
        {
            // A null parts fails here with NullReferenceException from GetEnumerator; the
            // WindowsBase method throws ArgumentNullException.
            if (!parts.GetEnumerator().MoveNext()) throw new ArgumentException("Nothing to sign.", "parts");
            // Mono's Package rewrites the core properties part when it saves; saving first digests the parts as written.
            package.Flush();
            X509Certificate2 cert = certificate as X509Certificate2 ?? new X509Certificate2(certificate);
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            XmlElement packageObject = doc.CreateElement("Object", DsigNs);
            packageObject.SetAttribute("Id", "idPackageObject");
            XmlElement manifest = Append(packageObject, "Manifest", DsigNs);
            foreach (Uri uri in parts)
            {
                PackagePart part = package.GetPart(uri);
                byte[] data;
                using (Stream s = part.GetStream(FileMode.Open, FileAccess.Read))
                using (MemoryStream m = new MemoryStream())
                {
                    s.CopyTo(m);
                    data = m.ToArray();
                }
                XmlElement reference = Append(manifest, "Reference", DsigNs);
                reference.SetAttribute("URI", uri.OriginalString + "?ContentType=" + part.ContentType);
                if (part.ContentType == RelsContentType)
                {
                    XmlElement transforms = Append(reference, "Transforms", DsigNs);
                    XmlElement relTransform = Append(transforms, "Transform", DsigNs);
                    relTransform.SetAttribute("Algorithm", "http://schemas.openxmlformats.org/package/2006/RelationshipTransform");
                    Append(transforms, "Transform", DsigNs).SetAttribute("Algorithm", SignedXml.XmlDsigC14NTransformUrl);
                    data = TransformRelationships(data, relTransform);
                }
                Append(reference, "DigestMethod", DsigNs).SetAttribute("Algorithm", Sha256);
                using (SHA256 sha = SHA256.Create())
                    Append(reference, "DigestValue", DsigNs).InnerText = Convert.ToBase64String(sha.ComputeHash(data));
            }

            XmlElement properties = Append(packageObject, "SignatureProperties", DsigNs);
            XmlElement property = Append(properties, "SignatureProperty", DsigNs);
            property.SetAttribute("Id", "idSignatureTime");
            property.SetAttribute("Target", "#SignatureIdValue");
            XmlElement time = Append(property, "mdssi:SignatureTime", MdssiNs);
            Append(time, "mdssi:Format", MdssiNs).InnerText = "YYYY-MM-DDThh:mm:ssTZD";
            Append(time, "mdssi:Value", MdssiNs).InnerText = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");

            SignedXml signedXml = new SignedXml(doc);
            signedXml.SigningKey = cert.PrivateKey;
            signedXml.Signature.Id = "SignatureIdValue";
            signedXml.SignedInfo.SignatureMethod = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
            DataObject dataObject = new DataObject();
            dataObject.LoadXml(packageObject);
            signedXml.AddObject(dataObject);
            Reference objectReference = new Reference("#idPackageObject");
            objectReference.Type = "http://www.w3.org/2000/09/xmldsig#Object";
            objectReference.DigestMethod = Sha256;
            objectReference.AddTransform(new XmlDsigC14NTransform());
            signedXml.AddReference(objectReference);
            // With InCertificatePart or NotEmbedded the certificate is left out entirely here; for
            // InCertificatePart WindowsBase stores it in its own certificate part.
            if (CertificateOption == CertificateEmbeddingOption.InSignaturePart)
            {
                signedXml.KeyInfo = new KeyInfo();
                signedXml.KeyInfo.AddClause(new KeyInfoX509Data(cert));
            }
            signedXml.ComputeSignature();

            Uri originUri = PackUriHelper.CreatePartUri(new Uri("/_xmlsignatures/origin.sigs", UriKind.Relative));
            PackagePart origin;
            if (package.PartExists(originUri)) origin = package.GetPart(originUri);
            else
            {
                origin = package.CreatePart(originUri, "application/vnd.openxmlformats-package.digital-signature-origin");
                package.CreateRelationship(originUri, TargetMode.Internal, "http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/origin");
            }
            int n = 1;
            while (package.PartExists(PackUriHelper.CreatePartUri(new Uri("/_xmlsignatures/sig" + n + ".xml", UriKind.Relative)))) n++;
            Uri signatureUri = PackUriHelper.CreatePartUri(new Uri("/_xmlsignatures/sig" + n + ".xml", UriKind.Relative));
            PackagePart signaturePart = package.CreatePart(signatureUri, "application/vnd.openxmlformats-package.digital-signature-xmlsignature+xml");
            origin.CreateRelationship(signatureUri, TargetMode.Internal, "http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/signature");
            using (Stream s = signaturePart.GetStream(FileMode.Create, FileAccess.Write))
            {
                XmlDocument signature = new XmlDocument();
                signature.PreserveWhitespace = true;
                signature.AppendChild(signature.ImportNode(signedXml.GetXml(), true));
                signature.Save(s);
            }
        }

        // The relationship transform: the relationships listed as RelationshipReference elements, sorted by Id,
        // with TargetMode made explicit, canonicalized.
        private static byte[] TransformRelationships(byte[] data, XmlElement transform)
        {
            XmlDocument source = new XmlDocument();
            source.Load(new MemoryStream(data));
            SortedDictionary<string, XmlElement> relationships = new SortedDictionary<string, XmlElement>(StringComparer.Ordinal);
            foreach (XmlElement r in source.GetElementsByTagName("Relationship", RelsNs)) relationships[r.GetAttribute("Id")] = r;
            XmlDocument result = new XmlDocument();
            XmlElement root = (XmlElement)result.AppendChild(result.CreateElement("Relationships", RelsNs));
            foreach (XmlElement r in relationships.Values)
            {
                Append(transform, "mdssi:RelationshipReference", MdssiNs).SetAttribute("SourceId", r.GetAttribute("Id"));
                XmlElement copy = Append(root, "Relationship", RelsNs);
                foreach (string name in new[] { "Id", "Type", "Target" }) copy.SetAttribute(name, r.GetAttribute(name));
                copy.SetAttribute("TargetMode", r.HasAttribute("TargetMode") ? r.GetAttribute("TargetMode") : "Internal");
            }
            XmlDsigC14NTransform c14n = new XmlDsigC14NTransform();
            c14n.LoadInput(result);
            using (MemoryStream m = new MemoryStream())
            {
                ((Stream)c14n.GetOutput(typeof(Stream))).CopyTo(m);
                return m.ToArray();
            }
        }

        private static XmlElement Append(XmlElement parent, string name, string ns)
        {
            return (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name, ns));
        }
    }
}
