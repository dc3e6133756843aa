/*
 * Tests signature removal and the prompt's resource strings. RemoveSignatureOf runs
 * utils.RemoveSignature into a fresh temp file, reads it back as UTF-8 and deletes it in finally.
 * One test expects the signed fixture to yield exactly SignedContent. Another feeds the same text
 * unsigned and expects an empty result. The last test checks the English label and message
 * strings.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace KeyManagerCtrlCS.Tests
{
    public class UtilsTests
    {
        // data/signed.mobileconfig: 下記の内容を openssl cms -sign -binary -nodetach -outform DER で署名したもの
        const string SignedContent =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
            "<plist version=\"1.0\"><dict><key>PayloadDisplayName</key><string>証明書プロファイル</string></dict></plist>\n";

        static string RemoveSignatureOf(string pathIn)
        {
            // GetTempFileName creates the file empty, so an empty read means nothing was written
            // to it.
            string pathPlist = Path.GetTempFileName();
            try
            {
                utils.RemoveSignature(new StringBuilder(pathIn), new StringBuilder(pathPlist));
                return File.ReadAllText(pathPlist, Encoding.UTF8);
            }
            finally
            {
                File.Delete(pathPlist);
            }
        }

        [Fact]
        public void RemoveSignature_WritesSignedContent()
        {
            // The fixture is resolved from the test output directory, so the data folder must be
            // copied there at build.
            string pathSigned = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "signed.mobileconfig");
            Assert.Equal(SignedContent, RemoveSignatureOf(pathSigned));
        }

        [Fact]
        public void RemoveSignature_NotCms_WritesEmptyPlist()
        {
            string pathIn = Path.GetTempFileName();
            try
            {
                // Plain XML with no CMS wrapper is the non-signed input whose expected output is
                // empty.
                File.WriteAllText(pathIn, SignedContent);
                Assert.Equal("", RemoveSignatureOf(pathIn));
            }
            finally
            {
                File.Delete(pathIn);
            }
        }

        // Prompt ウィンドウが表示する文言
        [Fact]
        public void PromptTexts_ResolveFromEmbeddedResources()
        {
            Assert.Equal("Request computer certificate", Properties.Resources.messageRequestComputerCertificate);
            Assert.Equal("Request user certificate", Properties.Resources.messageRequestUserCertificate);
            Assert.Equal("User ID", Properties.Resources.labelUserID);
            Assert.Equal("Password", Properties.Resources.labelPassword);
            Assert.Equal("OK", Properties.Resources.labelOK);
            Assert.Equal("Cancel", Properties.Resources.labelCancel);
        }
    }
}
