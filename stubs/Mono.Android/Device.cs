// A stand-in of the Android platform for running the app on .NET: the device that runs the app, with
// its main thread, activities, dialogs, services, broadcasts, notifications, media store and storage.
// The launcher and the tests drive it as a user and the system would.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;

namespace Android.Host
{
	public class Device
	{
		public const int DisplayWidth = 1080;
		public const int DisplayHeight = 1920;

		internal static Device Current;

		readonly Assembly app;
		readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		readonly List<Activity> activities = new List<Activity>();
		readonly List<AlertDialog> dialogs = new List<AlertDialog>();
		readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
		readonly List<(Context context, BroadcastReceiver receiver, IntentFilter filter)> receivers = new List<(Context, BroadcastReceiver, IntentFilter)>();
		readonly List<(string tag, int id, Notification notification)> notifications = new List<(string, int, Notification)>();
		readonly List<string> reports = new List<string>();
		readonly Android.Text.ClipboardManager clipboardManager = new Android.Text.ClipboardManager();
		readonly NotificationManager notificationManager = new NotificationManager();
		(Activity caller, int requestCode, Intent intent)? request;
		int startId;

		internal readonly Thread MainThread = Thread.CurrentThread;
		internal readonly Application Application = new Application();
		internal readonly ContentResolver ContentResolver = new ContentResolver();
		internal readonly AppResources Resources;
		internal readonly string CacheDir;
		internal readonly string ExternalDir;
		internal string Clipboard { get; private set; }

		// The device runs on the calling thread, which becomes its main thread; its storage lies
		// under dataDir.
		public Device(Assembly app, string dataDir)
		{
			this.app = app;
			Resources = new AppResources(app);
			CacheDir = Path.Combine(dataDir, "cache");
			ExternalDir = Path.Combine(dataDir, "external");
			Directory.CreateDirectory(CacheDir);
			Directory.CreateDirectory(ExternalDir);
			Current = this;
		}

		public Activity Top => activities.LastOrDefault();

		// Whether an app answers the camera's request; a device may have none.
		public bool HasCameraApp { get; set; } = true;

		public bool IsRunning(Type service) => services.ContainsKey(service);

		AlertDialog OpenDialog => dialogs.LastOrDefault(d => d.Showing && d.Owner == Top);

		internal void Post(Action action)
		{
			queue.Add(action);
		}

		// Runs the main thread's queued work until the queue is empty.
		public void RunPending()
		{
			while (queue.TryTake(out var action))
				action();
		}

		// Runs the main thread until the screen shows text, and stops there; false when it has not
		// within the time.
		public bool WaitFor(string text, int seconds = 60)
		{
			var deadline = DateTime.UtcNow.AddSeconds(seconds);
			RunPending();
			while (!Screen().Contains(text))
			{
				var left = deadline - DateTime.UtcNow;
				if (left <= TimeSpan.Zero)
					return false;
				if (queue.TryTake(out var action, TimeSpan.FromMilliseconds(Math.Min(100, left.TotalMilliseconds))))
					action();
			}
			return true;
		}

		internal void Report(string line)
		{
			lock (reports)
				reports.Add(line);
		}

		#region user commands
		// Starts the activity marked MainLauncher.
		public void Launch()
		{
			var main = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
			StartActivity(null, new Intent(Application, main).SetAction(Intent.ActionMain), -1);
			RunPending();
		}

		// Clicks the open dialog's button with that text or its view with that id name; with no
		// dialog open, the top activity's view.
		public void Tap(string name)
		{
			var dialog = OpenDialog;
			if (dialog != null && dialog.PositiveText == name)
				dialog.ClickPositive();
			else
				ShownView<View>(name).PerformClick();
			RunPending();
		}

		public void Seek(string name, int progress)
		{
			ShownView<SeekBar>(name).Progress = progress;
			RunPending();
		}

		T ShownView<T>(string name) where T : View
		{
			var root = OpenDialog?.View ?? Top?.Content;
			var view = root?.Find(v => v.IdName == name) ?? throw new InvalidOperationException("no view " + name + " on the screen");
			if (!view.IsShown)
				throw new InvalidOperationException(name + " is not shown");
			return view as T ?? throw new InvalidOperationException(name + " is no " + typeof(T).Name);
		}

		// Answers the open gallery picker with the file as a media store item, or the open camera
		// request by copying the file to the output that it named.
		public void Pick(string file)
		{
			var intent = (request ?? throw new InvalidOperationException("no picker or camera is open")).intent;
			if (!File.Exists(file))
				throw new InvalidOperationException("no file " + file);
			Intent data = null;
			if (intent.Action == MediaStore.ActionImageCapture)
			{
				var output = (Android.Net.Uri)intent.GetParcelableExtra(MediaStore.ExtraOutput);
				File.Copy(file, output.Path, true);
			}
			else
				data = new Intent().SetData(ContentResolver.AddMedia(Path.GetFullPath(file)));
			Answer(Result.Ok, data);
		}

		public void Cancel()
		{
			if (request == null)
				throw new InvalidOperationException("no picker or camera is open");
			Answer(Result.Canceled, null);
		}

		void Answer(Result result, Intent data)
		{
			var (caller, requestCode, _) = request.Value;
			request = null;
			caller.PerformActivityResult(requestCode, result, data);
			ResumeTop();
			RunPending();
		}

		// Another app shares the files, as SEND for one and SEND_MULTIPLE for several, with the
		// activity whose intent filter takes them.
		public void Share(params string[] files)
		{
			var uris = files.Select(f => File.Exists(f) ? ContentResolver.AddMedia(Path.GetFullPath(f)) : throw new InvalidOperationException("no file " + f)).ToList();
			var types = files.Select(f => Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(Android.Webkit.MimeTypeMap.GetFileExtensionFromUrl(f)) ?? "*/*").Distinct().ToList();
			string type = types.Count == 1 ? types[0] : types.Select(t => t.Split('/')[0]).Distinct().Count() == 1 ? types[0].Split('/')[0] + "/*" : "*/*";
			var intent = new Intent(files.Length == 1 ? Intent.ActionSend : Intent.ActionSendMultiple).SetType(type);
			if (files.Length == 1)
				intent.PutExtra(Intent.ExtraStream, uris[0]);
			else
				intent.PutParcelableArrayListExtra(Intent.ExtraStream, new Java.Util.ArrayList(uris));
			var target = Resources.ActivityFor(intent) ?? throw new InvalidOperationException("no activity takes " + intent.Action + " of " + type);
			intent.Component = target;
			StartActivity(null, intent, -1);
			RunPending();
		}

		// Cancels the open dialog, or the open picker, else finishes the top activity.
		public void Back()
		{
			var dialog = OpenDialog;
			if (dialog != null)
			{
				if (dialog.Cancelable)
					dialog.Cancel();
				RunPending();
			}
			else if (request != null)
				Cancel();
			else if (Top != null)
			{
				Top.Finish();
				RunPending();
			}
		}

		// Taps the n-th notification shown, counted from 1, and sends its intent.
		public void TapNotification(int n)
		{
			(string tag, int id, Notification notification) entry;
			lock (notifications)
			{
				if (n < 1 || n > notifications.Count)
					throw new InvalidOperationException("no notification " + n);
				entry = notifications[n - 1];
				if (entry.notification.Flags.HasFlag(NotificationFlags.AutoCancel))
					notifications.RemoveAt(n - 1);
			}
			if (entry.notification.ContentIntent != null)
				StartActivity(null, entry.notification.ContentIntent.Intent, -1);
			RunPending();
		}

		// The screen as text: the top activity's shown views, the open dialog, then what was reported
		// since the last Show.
		public string Screen()
		{
			var screen = new StringBuilder();
			var top = Top;
			screen.AppendLine(top == null ? "(no activity)" : top.GetType().Name);
			top?.Content?.Describe(screen, "  ");
			var dialog = OpenDialog;
			if (dialog != null)
			{
				screen.AppendLine("dialog \"" + dialog.Title + "\"");
				if (dialog.Message != null)
					screen.AppendLine("  " + dialog.Message);
				dialog.View?.Describe(screen, "  ");
				if (dialog.PositiveText != null)
					screen.AppendLine("  [" + dialog.PositiveText + "]");
			}
			if (request != null)
				screen.AppendLine("waiting for an answer to " + Describe(request.Value.intent));
			lock (reports)
				reports.ForEach(line => screen.AppendLine(line));
			return screen.ToString();
		}

		public string Show()
		{
			string screen = Screen();
			lock (reports)
				reports.Clear();
			return screen;
		}
		#endregion

		#region the system's work
		internal void StartActivity(Activity caller, Intent intent, int requestCode)
		{
			// An intent with no component is never resolved to another app here: a request for a
			// result waits for Pick or Cancel, and any other intent is only reported. Only a
			// camera request on a device without a camera app throws ActivityNotFoundException,
			// unlike Android, which throws whenever nothing handles the intent.
			if (intent.Component == null)
			{
				if (intent.Action == MediaStore.ActionImageCapture && !HasCameraApp)
					throw new ActivityNotFoundException("No activity found to handle " + Describe(intent));
				if (requestCode >= 0)
					Post(() => { request = (caller, requestCode, intent); caller.PerformPause(); });
				else
					Report("intent: " + Describe(intent));
				return;
			}
			Post(() =>
			{
				var activity = (Activity)Activator.CreateInstance(intent.Component);
				activity.Intent = intent;
				activity.Caller = caller;
				activity.RequestCode = requestCode;
				Top?.PerformPause();
				activities.Add(activity);
				activity.PerformCreate();
				ResumeTop();
			});
		}

		void ResumeTop()
		{
			var top = Top;
			if (request == null && top != null && !top.Resumed && !top.Finishing)
				top.PerformResume();
		}

		/// <summary>
		/// Finishing only pauses the activity, detaches its views and sends its result, with no
		/// stop or destroy step, unlike Android, which also calls onStop and onDestroy.
		/// </summary>
		internal void FinishActivity(Activity activity)
		{
			if (!activities.Remove(activity))
				return;
			activity.PerformPause();
			if (activity.Content != null)
				activity.Content.Attached = false;
			if (activity.Caller != null && activity.RequestCode >= 0)
				activity.Caller.PerformActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
			ResumeTop();
		}

		internal void ShowDialog(AlertDialog dialog)
		{
			dialogs.Remove(dialog);
			dialogs.Add(dialog);
		}

		internal void StartService(Intent intent)
		{
			Post(() =>
			{
				if (!services.TryGetValue(intent.Component, out var service))
				{
					service = (Service)Activator.CreateInstance(intent.Component);
					services[intent.Component] = service;
					service.OnCreate();
				}
				// One counter serves every service, so start ids keep rising across services,
				// unlike Android, where each service counts its own starts from 1.
				service.LastStartId = ++startId;
				service.OnStartCommand(intent, 0, startId);
			});
		}

		internal void StopService(Service service)
		{
			services.Remove(service.GetType());
			int n = -1;
			if (service.ForegroundId >= 0)
				lock (notifications)
				{
					n = notifications.FindIndex(e => e.tag == null && e.id == service.ForegroundId);
					if (n >= 0)
						notifications.RemoveAt(n);
				}
			// Those after it move up one place.
			if (n >= 0)
				Report("notification " + (n + 1) + " removed");
		}

		internal IBinder PeekService(Intent intent)
		{
			return intent.Component != null && services.TryGetValue(intent.Component, out var service) ? service.OnBind(intent) : null;
		}

		internal void RegisterReceiver(Context context, BroadcastReceiver receiver, IntentFilter filter)
		{
			receivers.Add((context, receiver, filter));
		}

		internal void UnregisterReceiver(BroadcastReceiver receiver)
		{
			receivers.RemoveAll(r => r.receiver == receiver);
		}

		internal void SendBroadcast(Intent intent)
		{
			Post(() =>
			{
				foreach (var (context, receiver, filter) in receivers.Where(r => r.filter.Matches(intent)).ToList())
					receiver.OnReceive(context, intent);
			});
		}

		internal Java.Lang.Object GetSystemService(string name)
		{
			return name switch
			{
				Context.ClipboardService => clipboardManager,
				Context.NotificationService => notificationManager,
				_ => null
			};
		}

		internal void SetClipboard(string text)
		{
			Clipboard = text;
			Report("clipboard: " + text);
		}

		// The same tag and id replace the notification shown before.
		internal void PostNotification(string tag, int id, Notification notification)
		{
			int n;
			lock (notifications)
			{
				n = notifications.FindIndex(e => e.tag == tag && e.id == id);
				if (n < 0)
				{
					notifications.Add((tag, id, notification));
					n = notifications.Count - 1;
				}
				else
					notifications[n] = (tag, id, notification);
			}
			Report("notification " + (n + 1) + ": " + notification.Title + ": " + notification.Text);
		}

		static string Describe(Intent intent)
		{
			var inner = intent.GetIntentExtra(Intent.ExtraIntent);
			if (intent.Action == Intent.ActionChooser && inner != null)
				return "chooser \"" + intent.GetStringExtra(Intent.ExtraTitle) + "\" for " + Describe(inner);
			var text = new StringBuilder(intent.Action ?? "(no action)");
			if (intent.Type != null)
				text.Append(" type=").Append(intent.Type);
			if (intent.Data != null)
				text.Append(" data=").Append(intent.Data);
			foreach (var extra in intent.ExtrasMap)
				text.Append(' ').Append(extra.Key).Append('=').Append(extra.Value);
			return text.ToString();
		}
		#endregion
	}

	// The app's resources as the platform finds them: the Resource class that the assembly's
	// ResourceDesigner attribute names, the layouts and strings beside the assembly, and the manifest.
	class AppResources
	{
		static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
		readonly Assembly app;
		readonly Type resource;
		readonly string folder;
		readonly Dictionary<string, string> strings;
		readonly XDocument manifest;

		internal AppResources(Assembly app)
		{
			this.app = app;
			resource = app.GetType(app.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>().FullName);
			folder = Path.GetDirectoryName(app.Location);
			strings = XDocument.Load(Path.Combine(folder, "Resources", "values", "Strings.xml")).Root.Elements("string")
				.ToDictionary(e => (string)e.Attribute("name"), e => e.Value.Replace("\\'", "'").Replace("\\n", "\n"));
			manifest = XDocument.Load(Path.Combine(folder, "Properties", "AndroidManifest.xml"));
		}

		internal int IdOf(string kind, string name)
		{
			var field = resource.GetNestedType(kind).GetField(name) ?? throw new InvalidOperationException("no resource " + kind + "." + name);
			return (int)field.GetValue(null);
		}

		string NameOf(string kind, int id)
		{
			return resource.GetNestedType(kind).GetFields().FirstOrDefault(f => (int)f.GetValue(null) == id)?.Name ?? throw new InvalidOperationException("no " + kind + " resource " + id);
		}

		internal string GetString(string name)
		{
			return strings.TryGetValue(name, out var text) ? text : throw new InvalidOperationException("no string " + name + " in Strings.xml");
		}

		internal string GetString(int id)
		{
			return GetString(NameOf("String", id));
		}

		internal XElement Layout(int id)
		{
			return XDocument.Load(Path.Combine(folder, "Resources", "layout", NameOf("Layout", id) + ".xml")).Root;
		}

		// The activity whose manifest intent filter takes the intent's action and type.
		internal Type ActivityFor(Intent intent)
		{
			// A filter is chosen by its action and its data mimeType alone, and categories are not
			// checked, unlike Android, which also requires the DEFAULT category for an activity
			// started by an implicit intent.
			var element = manifest.Descendants("activity").FirstOrDefault(a => a.Elements("intent-filter").Any(f =>
				f.Elements("action").Any(e => (string)e.Attribute(android + "name") == intent.Action) &&
				f.Elements("data").Any(e => TypeMatches((string)e.Attribute(android + "mimeType"), intent.Type))));
			string name = (string)element?.Attribute(android + "name");
			return name == null ? null : app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.Name == name || t.FullName == name);
		}

		static bool TypeMatches(string filter, string type)
		{
			return filter == type || filter.EndsWith("/*") && type.StartsWith(filter.Substring(0, filter.Length - 1));
		}
	}
}
