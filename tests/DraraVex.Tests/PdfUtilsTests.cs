using System;
using System.IO;
using Lorvalor.Client.DraraVex.Controls.PdfViewer;
using Lorvalor.Client.Module;
using Xunit;

namespace DraraVex.Tests
{
    public class PdfUtilsTests
    {
        [Fact]
        public void IsPdfChecksTheFileSignature()
        {
            var pdf = Path.GetTempFileName();
            var docx = Path.GetTempFileName();
            File.WriteAllText(pdf, "%PDF-1.7\n%...");
            File.WriteAllBytes(docx, new byte[] { 0x50, 0x4B, 0x03, 0x04, 0x14 });

            Assert.True(PdfUtils.IsPdf(pdf));
            Assert.False(PdfUtils.IsPdf(docx));
            Assert.False(PdfUtils.IsPdf(pdf + ".missing"));
        }

        [Fact]
        public void StartConversionReturnsNullWithoutLibreOffice()
        {
            var logger = new RecordingLogger();
            LogHelper.Log = logger;
            var path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", Path.GetTempPath());
            try
            {
                Assert.Null(PdfUtils.StartConversion("report.docx", Path.GetTempPath()));
                Assert.Single(logger.Messages);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }
    }
}
