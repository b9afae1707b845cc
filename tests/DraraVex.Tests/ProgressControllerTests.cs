/*
 * Checks that the PDF conversion progress controller's cancel command records a cancel request,
 * and that setting cancelled and then completed raises change notifications named exactly
 * "IsCancelled" and "IsCompleted", in that order.
 */
using System.Collections.Generic;
using Lorvalor.Client.DraraVex.Controls.PdfViewer;
using Xunit;

namespace DraraVex.Tests
{
    public class ProgressControllerTests
    {
        [Fact]
        public void CancelCommandRequestsTheCancel()
        {
            var controller = new PdfConvertProgressController();

            controller.Cancel.Execute(null);

            Assert.True(controller.Cancel.IsCancelRequested);
        }

        [Fact]
        public void CancelledAndCompletedRaiseTheNamesKioskBrowserListensFor()
        {
            var controller = new PdfConvertProgressController();
            var names = new List<string>();
            // Both the controller and its Cancel object write into one list, so the assertion
            // checks the order of notifications across the two sources.
            controller.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            controller.Cancel.PropertyChanged += (s, e) => names.Add(e.PropertyName);

            controller.Cancel.IsCancelled = true;
            controller.IsCompleted = true;

            Assert.Equal(new[] { "IsCancelled", "IsCompleted" }, names);
        }
    }
}
