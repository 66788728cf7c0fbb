// Stand-in for the UWP head's entry point: starts the app (HostApp) and reads typed actions from
// standard input (see the README's Start section): show, tap, type, pick, item, link, back, quit.
using System;
using MinoVan.Client.Host;

var host = HostApp.Start();
host.Ui.Print();
string line;
while ((line = Console.ReadLine()) != null)
{
    if (Console.IsInputRedirected) Console.WriteLine("> " + line);
    if (!host.Ui.Do(line)) break;
}
