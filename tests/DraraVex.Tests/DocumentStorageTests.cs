using System.IO;
using Lorvalor.Client.DraraVex.Cef;
using Xunit;

namespace DraraVex.Tests
{
    public class DocumentStorageTests
    {
        [Theory]
        [InlineData("report.docx")]
        [InlineData("report")]
        public void ConversionPathDiffersFromTheConvertersOutput(string suggestedName)
        {
            string download = DocumentStorage.GetDownloadPath(suggestedName);
            string conversion = DocumentStorage.GetPdfConversionPath(download);

            // ModernPdfViewer.ConvertDocument lets the converter write <conversion folder>/<base name>.pdf, then moves it.
            var converterOutput = Path.Combine(Path.GetDirectoryName(conversion), Path.GetFileNameWithoutExtension(download) + ".pdf");

            Assert.Equal(DocumentStorage.Folder, Path.GetDirectoryName(download));
            Assert.NotEqual(converterOutput, conversion);
        }
    }
}
