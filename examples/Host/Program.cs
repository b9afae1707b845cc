// Does the kiosk client's part for the DraraVex module: creates it with its settings, initialises it,
// shows its display in a window, starts it once the window has loaded, and stops and unloads it on close.
// Usage: Host [homepage url] [homepage return time in s] [whitelist, comma separated] [barcode page url with {BARCODE}]
using System;
using System.Windows;
using Lorvalor.Client.Configuration.Types.Settings;
using Lorvalor.Client.Modules.Interfaces.Base.Interfaces;
using Lorvalor.Client.Modules.Interfaces.Base.Types;
using Lorvalor.Client.Modules.Interfaces.Media.Settings;
using KioskModule = Lorvalor.Client.Module.DraraVex;

namespace DraraVex.Host
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            var homepage = args.Length > 0 ? args[0] : "about:blank";
            var homepageReturnTime = args.Length > 1 ? int.Parse(args[1]) : 120;
            var whitelist = args.Length > 2 ? args[2].Split(',') : new string[0];
            var barcodeUrl = args.Length > 3 ? args[3] : null;

            var application = new Application();
            var module = new KioskModule(
                new SettingsParameters(),
                new BrowserContract { DefaultZoom = 100, HomepageReturnTime = homepageReturnTime },
                new PolicyContract { Whitelist = whitelist }) { BarcodeUrl = barcodeUrl };
            module.StateChangedObs.Subscribe(change => Console.WriteLine($"State: {change.OldState} -> {change.NewState}"));

            var result = module.Init(new MediaModuleSettings { Id = "host-1", Type = "DraraVex", Logger = new ConsoleLogger() }, homepage);
            Console.WriteLine($"Init: {result}");
            if (result != InitResult.Success)
                return 1;

            var window = new Window { Title = "DraraVex", Content = module.Display, WindowState = WindowState.Maximized };
            window.Loaded += (s, e) => module.Start(new PlayLength(TimeSpan.Zero));
            window.Closed += (s, e) =>
            {
                ((IContent)module).Stop();
                module.Unload();
            };
            return application.Run(window);
        }
    }
}
