using Lorvalor.Client.Configuration.Types.Log;
using Lorvalor.Client.Module;
using Lorvalor.Client.Modules.Interfaces.Base.Interfaces;

namespace Lorvalor.Client.DraraVex.Cef
{
    /// <summary>
    /// Switches the kiosk page to one of its routes.
    /// </summary>
    internal class KioskApiProvider
    {
        private readonly Controller _controller;
        private readonly ILogger _logger;

        public KioskApiProvider(Controller controller, ILogger logger)
        {
            _controller = controller;
            _logger = logger;
        }

        public void SwitchTarget(string target)
        {
            _logger?.LogClientMsg(this, LogCriteria.Type.Debug, "SwitchTarget(" + target + ")");
            _controller.LoadPage("index.html#/" + target);
        }
    }
}
