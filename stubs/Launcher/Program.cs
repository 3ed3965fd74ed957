// The host's part of the stand-in of the Android platform: starts the app's launcher activity on a
// device, then reads one command a line from standard input and runs it there.
using System;
using System.IO;
using System.Linq;
using Android.Host;

string dataDir = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "fpuploader-" + Environment.ProcessId);
var device = new Device(typeof(FPUploader.MainActivity).Assembly, dataDir);
Console.WriteLine("data folder: " + dataDir);
string line = "";
Run(device.Launch);

while ((line = Console.ReadLine()) != null)
{
	var words = line.Trim().Split(' ', 2);
	string rest = words.Length > 1 ? words[1].Trim() : "";
	switch (words[0])
	{
		case "":
			break;
		case "show":
			Run(() => Console.Write(device.Show()));
			break;
		case "tap":
			Run(() => device.Tap(rest));
			break;
		case "seek":
			var seek = rest.Split(' ');
			Run(() => device.Seek(seek[0], int.Parse(seek[1])));
			break;
		case "pick":
			Run(() => device.Pick(rest));
			break;
		case "cancel":
			Run(device.Cancel);
			break;
		case "share":
			Run(() => device.Share(rest.Split(' ', StringSplitOptions.RemoveEmptyEntries)));
			break;
		case "back":
			Run(device.Back);
			break;
		case "notification":
			Run(() => device.TapNotification(int.Parse(rest)));
			break;
		case "wait":
			Run(() => Console.WriteLine(device.WaitFor(rest) ? "shown: " + rest : "not shown within 60 s: " + rest));
			break;
		case "quit":
			return;
		default:
			Console.WriteLine("commands: show, tap NAME, seek NAME N, pick FILE, cancel, share FILE..., back, notification N, wait TEXT, quit");
			break;
	}
}

// A wrong command says why; an exception from the app is its crash, reported as such.
void Run(Action command)
{
	try
	{
		command();
	}
	catch (InvalidOperationException e) when (e.Source == typeof(Device).Assembly.GetName().Name)
	{
		Console.WriteLine(e.Message);
	}
	catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
	{
		Console.WriteLine("usage: " + line);
	}
	catch (Exception e)
	{
		Console.WriteLine("the app crashed: " + e);
	}
}
