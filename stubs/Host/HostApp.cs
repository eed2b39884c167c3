// Stand-in for the phone that runs the app: boots the platform stand-in, starts the app, raises
// Appearing/Disappearing as a device's renderer would and writes what is shown to standard output.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace mPass.Host
{
    public static class HostApp
    {
        public static readonly List<Exception> Errors = new List<Exception>();
        static List<Page> shown = new List<Page>();
        static string screen, popup;

        // The page on the screen (under any popup), after its Appearing.
        public static Page Shown => shown.LastOrDefault();

        public static void Boot()
        {
            Device.PlatformServices = new Platform();
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, PropertiesFile>();
        }

        public static Task<App> Start() => Device.InvokeOnMainThreadAsync(() =>
        {
            var app = new App();
            app.SendStart();
            return app;
        });

        // Sleep saves Application.Properties.
        public static Task Stop() => Device.InvokeOnMainThreadAsync(() => Application.Current.SendSleepAsync());

        // The pages a device shows: the top modal or MainPage, down through the current pages.
        internal static void Refresh()
        {
            var now = new List<Page>();
            var app = Application.Current;
            for (var page = app?.NavigationProxy.ModalStack.LastOrDefault() ?? app?.MainPage; page != null;
                page = (page as NavigationPage)?.CurrentPage ?? (page as MasterDetailPage)?.Detail)
            {
                now.Add(page);
                if (page is MasterDetailPage menu)
                    now.Add(menu.Master);
            }
            foreach (var page in Enumerable.Reverse(shown).Except(now))
                page.SendDisappearing();
            foreach (var page in now.Except(shown))
                page.SendAppearing();
            shown = now;
            var top = now.LastOrDefault();
            var line = top == null ? null : $"screen: {top.GetType().Name} \"{top.Title}\"";
            var popupLine = Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.LastOrDefault() is Page p ? $"popup: {p.GetType().Name}" : null;
            if (line != screen)
                Console.WriteLine(line);
            if (popupLine != popup && (popupLine != null || line == screen))
                Console.WriteLine(popupLine ?? line);
            (screen, popup) = (line, popupLine);
        }

        static void Main()
        {
            // The data folder's base (XDG_DATA_HOME) must exist, or .NET gives no LocalApplicationData.
            System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify));
            Boot();
            Start().Wait();
            using var stop = new ManualResetEventSlim();
            Action<PosixSignalContext> exit = c => { c.Cancel = true; stop.Set(); };
            using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, exit);
            using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, exit);
            stop.Wait();
            Stop().Wait();
        }
    }
}
