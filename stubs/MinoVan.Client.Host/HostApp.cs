// Stand-in for 002's App.xaml.cs, MainPage.xaml.cs and Startup.cs (the UWP head): Forms.Init, the
// dependency registrations, `new App()` and LoadApplication, on this machine's platform stand-ins.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.UWP.PlatformServices;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Control.Helpers;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using ClientApp = MinoVan.Client.App.App;

namespace MinoVan.Client.Host
{
    public sealed class HostApp
    {
        public ClientApp App { get; private set; }
        /// <summary>The UI thread: Run(action) runs on it and Settle() lets pending work and timers finish.</summary>
        public UiLoop Loop { get; private set; }
        /// <summary>The text renderer: Print(), Do(line), PendingDialog.</summary>
        public ConsoleUi Ui { get; private set; }

        /// <summary>Starts the app as the UWP head does and lets it settle; its first page is then shown.</summary>
        public static HostApp Start(TextWriter output = null)
        {
            output = output ?? Console.Out;
            var host = new HostApp { Loop = FormsPlatform.Init() };
            host.Ui = new ConsoleUi(host.Loop, output);
            PdfViewerConsole.Register(host.Ui, output);
            // SfListView's rows are the ListViewItems its stub realizes; a tap on one is the user's tap on the item.
            host.Ui.Lists[typeof(SfListView)] = e => SfListViewHelper.GetVisualContainer((SfListView)e).Children.Select(v => v is ListViewItem row
                ? ((Element)row.Content, (Action)(() => ((SfListView)e).TapItem(row.BindingContext)), Equals(row.BindingContext, ((SfListView)e).SelectedItem))
                : (v, null, false));
            host.Ui.Describe[typeof(SfSwitch)] = e => ((SfSwitch)e).IsOn == true ? "on" : "off";
            host.Ui.Describe[typeof(SfSegmentedControl)] = e =>
            {
                var all = Segments(e);
                var i = ((SfSegmentedControl)e).SelectedIndex;
                return $"{(i >= 0 && i < all.Count ? all[i] : "-")} [{string.Join("|", all)}]";
            };
            host.Ui.Picks[typeof(SfSegmentedControl)] = (e, choice) =>
            {
                var index = Segments(e).FindIndex(s => string.Equals(s, choice, StringComparison.OrdinalIgnoreCase));
                ((SfSegmentedControl)e).SelectedIndex = index >= 0 ? index : int.Parse(choice);
            };
            host.Loop.Run(() =>
            {
                initializeDependencyInjection();
                host.App = new ClientApp();
                // LoadApplication: the app (current since its constructor) starts; OnStart sets MainPage.
                host.App.SendStart();
            });
            return host;
        }

        static List<string> Segments(Element e) =>
            (((SfSegmentedControl)e).ItemsSource as IEnumerable)?.Cast<object>().Select(o => o?.ToString()).ToList() ?? new List<string>();

        static void initializeDependencyInjection()
        {
            var dependencyManager = ClientApp.DependencyManager;
            if (dependencyManager.ContainerBuilt)
                return;
            dependencyManager.RegisterSharedLibraryTypes();
            dependencyManager.RegisterType<IAuthenticatorPlatformService, AuthenticatorPlatformService>();
            dependencyManager.RegisterType<ILocalizationPlatformService, LocalizationPlatformService>();
            dependencyManager.RegisterType<IHttpMessageHandlerProvider, UWPHttpMessageHandlerProvider>();
            dependencyManager.BuildContainer();
        }
    }
}
