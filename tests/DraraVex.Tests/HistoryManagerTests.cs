using Lorvalor.Client.Module.Controls;
using Xunit;

namespace DraraVex.Tests
{
    public class HistoryManagerTests
    {
        [Fact]
        public void ForwardIsOfferedOnlyAfterANavigationAndNotAfterReset()
        {
            var history = new HistoryManager();
            Assert.False(history.CanGoForward);

            history.OnNavigateBack();
            Assert.True(history.CanGoForward);

            history.Reset();
            Assert.False(history.CanGoForward);

            history.OnNavigateNext();
            Assert.True(history.CanGoForward);
        }
    }
}
