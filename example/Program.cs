// Does the host program's part: gets the engine and calls it through IInetEngine.
using System;
using System.Threading.Tasks;
using Autodesk.AutoCAD.AcInfoCenterConn;
using Autodesk.InfoCenter;

// With no arguments the program prints usage and exits before any engine is created.
if (args.Length == 0)
{
    Console.WriteLine("usage: dotnet run --project example -- <url> [<login> <password>]");
    return;
}
Uri url = new Uri(args[0]);
// A login is used only when both login and password are given; with a URL and a single extra
// argument, login stays null and the plain TransferFile path is taken.
string login = args.Length > 2 ? args[1] : null;
string password = args.Length > 2 ? args[2] : null;

InetEngine engine = new InetEngine().GetInstance();
IInetEngine host = engine;

// Both the blocking and the background calls go through this helper, so they use the same
// credentials.
InetStatus Transfer(bool isASync, out string localFilename) => login == null
    ? host.TransferFile(url, out localFilename, isASync)
    : host.TransferFileEx(url, out localFilename, isASync, login, password);

Console.WriteLine($"IsValidUrl: {host.IsValidUrl(url)}");
InetStatus status = Transfer(false, out string path);
Console.WriteLine($"blocking transfer: {status} {path}");

var done = new TaskCompletionSource<InetEngine.TransferEventArgs>();
// The handler is attached before the background transfer starts, so a quick callback is not
// missed; TrySetResult ignores any later callback.
engine.TransferCallback += (sender, e) => done.TrySetResult(e);
status = Transfer(true, out _);
Console.WriteLine($"background transfer: {status}");
// A refused request raises no callback, so the program leaves here instead of blocking on Result
// below.
if (status != InetStatus.ACEDINET_SUCCESS)
    return;
InetEngine.TransferEventArgs evt = done.Task.Result;
Console.WriteLine($"event: {(AcInetStatus)evt.Status} {evt.RemoteUrl} {evt.LocalFilename}");
