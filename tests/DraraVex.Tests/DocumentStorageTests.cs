using System;
using System.IO;
using Lorvalor.Client.DraraVex.Cef;
using Xunit;

namespace DraraVex.Tests
{
    public class DocumentStorageTests
    {
        [Fact]
        public void ConversionsKeepApartFromDownloadsAndFromEachOther()
        {
            string download = DocumentStorage.GetDownloadPath("report.pdf");
            string conversion = DocumentStorage.GetPdfConversionPath(new Uri("http://localhost/a/report.docx"));
            string otherConversion = DocumentStorage.GetPdfConversionPath(new Uri("http://localhost/b/report.docx"));

            // ModernPdfViewer.ConvertDocument lets the converter write <conversion folder>/<base name>.pdf, then moves it.
            var converterOutput = Path.Combine(Path.GetDirectoryName(conversion), "report.pdf");

            Assert.NotEqual(download, converterOutput);
            Assert.NotEqual(converterOutput, conversion);
            Assert.NotEqual(conversion, otherConversion);
        }
    }
}
