using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using mPass.Host;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace mPass.Tests
{
    // The phone for job tests: the Host's platform booted once, the VaultServer in-process, each Start a new phone.
    public static class AppHarness
    {
        public static readonly string Api;

        static AppHarness()
        {
            HostApp.Boot();
            var server = VaultServer.Server.Create(new[] { "--urls", "http://127.0.0.1:0" });
            server.StartAsync().Wait();
            Api = server.Urls.First();
        }

        // A fresh data folder, the server's address and unpaid, sensorless stand-ins, then the app started on it (leftover popups and message subscribers go).
        public static async Task<App> Start()
        {
            Environment.SetEnvironmentVariable("MPASS_API_URL", Api);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("mpass-").FullName);
            await Ui(async () =>
            {
                while (PopupNavigation.PopupStack.Count > 0)
                    await PopupNavigation.PopAsync();
                typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                HostApp.Errors.Clear();
            });
            (Plugin.InAppBilling.CrossInAppBilling.Current.PurchaseResult, Plugin.InAppBilling.CrossInAppBilling.Current.Products) = (null, null);
            Plugin.InAppBilling.CrossInAppBilling.Current.Purchases = new Plugin.InAppBilling.Abstractions.InAppBillingPurchase[0];
            (Plugin.Fingerprint.CrossFingerprint.Current.Available, Plugin.Fingerprint.CrossFingerprint.Current.Authenticates) = (false, false);
            return await HostApp.Start();
        }

        // Sleep, then the app started again on the same data folder.
        public static async Task<App> Restart()
        {
            await HostApp.Stop();
            return await HostApp.Start();
        }

        public static Task Ui(Action action) => Device.InvokeOnMainThreadAsync(action);
        public static Task Ui(Func<Task> action) => Device.InvokeOnMainThreadAsync(action);
        public static Task<T> Ui<T>(Func<T> func) => Device.InvokeOnMainThreadAsync(func);

        // Polls on the main thread until the probe gives a value that is not null/false/0.
        public static async Task<T> Until<T>(Func<T> probe, int seconds = 20)
        {
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; await Task.Delay(50))
            {
                var value = await Ui(probe);
                if (!EqualityComparer<T>.Default.Equals(value, default))
                    return value;
            }
            throw new TimeoutException($"shown: {HostApp.Shown}, popup: {PopupNavigation.PopupStack.LastOrDefault()}\n{string.Join("\n", HostApp.Errors)}");
        }

        // The page on the screen once it has appeared; the top popup.
        public static Task<T> WaitPage<T>() where T : Page => Until(() => HostApp.Shown as T);
        public static Task<T> WaitPopup<T>() where T : PopupPage => Until(() => PopupNavigation.PopupStack.LastOrDefault() as T);

        // The first element of type T under root (root included) whose Text is text, when given.
        public static T Find<T>(Element root, string text = null) where T : Element =>
            Tree(root).OfType<T>().FirstOrDefault(e => text == null || e.GetType().GetProperty("Text")?.GetValue(e) as string == text);

        // root and the elements under it, a label's spans included.
        public static IEnumerable<Element> Tree(Element root) => ((IElementController)root).LogicalChildren
            .Concat<Element>((root as Label)?.FormattedText?.Spans ?? new List<Span>()).SelectMany(Tree).Prepend(root);

        // A button is clicked; anything else is tapped through the first tap gesture on, under or above it.
        public static Task Press(Element element) => Ui(() =>
        {
            if (element is IButtonController button)
                button.SendClicked();
            else
            {
                var owner = Tree(element).Concat(Ancestors(element)).OfType<IGestureRecognizers>().First(e => e.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
                foreach (var tap in owner.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    tap.SendTapped(owner as View);
            }
        });

        static IEnumerable<Element> Ancestors(Element e)
        {
            while ((e = e.Parent) != null)
                yield return e;
        }

        // The view a renderer makes for item of a CollectionView or ListView: its ItemTemplate's content bound to item.
        public static Task<View> Item(Element list, object item) => Ui(() =>
        {
            var template = (DataTemplate)list.GetType().GetProperty("ItemTemplate").GetValue(list);
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, list);
            var content = (Element)template.CreateContent();
            content.BindingContext = item;
            content.Parent = list;
            return content as View ?? ((ViewCell)content).View;
        });

        // The last mail the server sent to the address, or null.
        public static string Mail(string to) => VaultServer.Store.Mails.LastOrDefault(m => m.To == to).Text;
    }
}
