using System.Linq;
using Lorvalor.Client.Module;
using Xunit;

namespace DraraVex.Tests
{
    public class LogHelperTests
    {
        [Fact]
        public void MessageNamesTheCallingMethodNotLogHelper()
        {
            var logger = new RecordingLogger();
            LogHelper.Log = logger;

            LogHelper.Error("Open browser error");

            var message = logger.Messages.Single();
            Assert.StartsWith("Open browser error ## ", message);
            Assert.Contains(typeof(LogHelperTests).FullName + "." + nameof(MessageNamesTheCallingMethodNotLogHelper), message);
        }
    }
}
