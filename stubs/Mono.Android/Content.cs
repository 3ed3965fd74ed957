// A stand-in of the Android platform for running the app on .NET: Android.Content, Android.Database
// and Android.Provider.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Database;
using Android.Host;
using Android.OS;
using Android.Provider;

namespace Android.Content
{
	[Flags]
	public enum ActivityFlags
	{
		NoAnimation = 0x10000
	}

	public class Context : Java.Lang.Object
	{
		public const string ClipboardService = "clipboard";
		public const string NotificationService = "notification";

		public Context ApplicationContext => Device.Current.Application;

		public ContentResolver ContentResolver => Device.Current.ContentResolver;

		public Res.Resources Resources { get; } = new Res.Resources();

		public Java.IO.File CacheDir => new Java.IO.File(Device.Current.CacheDir);

		public string GetString(int resId)
		{
			return Device.Current.Resources.GetString(resId);
		}

		public Java.Lang.Object GetSystemService(string name)
		{
			return Device.Current.GetSystemService(name);
		}

		public virtual void StartActivity(Intent intent)
		{
			Device.Current.StartActivity(null, intent, -1);
		}

		public void StartService(Intent service)
		{
			Device.Current.StartService(service);
		}

		public void SendBroadcast(Intent intent)
		{
			Device.Current.SendBroadcast(intent);
		}

		public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			// The receiver is only added to the device's list, and null is returned even when a
			// sticky broadcast matches, unlike Android, which returns the latest sticky intent
			// that the filter takes.
			Device.Current.RegisterReceiver(this, receiver, filter);
			return null;
		}

		public void UnregisterReceiver(BroadcastReceiver receiver)
		{
			Device.Current.UnregisterReceiver(receiver);
		}
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which)
		{
			Which = which;
		}

		public int Which { get; }
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);

		// The binder of the service that the intent names, where it is running.
		public virtual IBinder PeekService(Context myContext, Intent service)
		{
			return Device.Current.PeekService(service);
		}
	}

	public class ActivityNotFoundException : Java.Lang.RuntimeException
	{
		public ActivityNotFoundException(string message) : base(message)
		{
		}
	}

	public class IntentFilter : Java.Lang.Object
	{
		readonly string action;

		public IntentFilter(string action)
		{
			this.action = action;
		}

		/// <summary>
		/// Only the action is compared, unlike Android, where the intent's categories, data and
		/// type must match the filter as well.
		/// </summary>
		internal bool Matches(Intent intent)
		{
			return intent.Action == action;
		}
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
		public const string ExtraStream = "android.intent.extra.STREAM";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraTitle = "android.intent.extra.TITLE";

		internal readonly Dictionary<string, object> ExtrasMap = new Dictionary<string, object>();

		public Intent()
		{
		}

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(Context packageContext, Type type)
		{
			Component = type;
		}

		internal Type Component { get; set; }

		public string Action { get; private set; }

		public string Type { get; private set; }

		public Android.Net.Uri Data { get; private set; }

		public ActivityFlags Flags { get; private set; }

		public Bundle Extras => ExtrasMap.Count == 0 ? null : new Bundle(ExtrasMap);

		public static Intent CreateChooser(Intent target, string title)
		{
			return new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);
		}

		public Intent SetAction(string action)
		{
			Action = action;
			return this;
		}

		// As on Android, a type and data replace each other.
		public Intent SetType(string type)
		{
			Type = type;
			Data = null;
			return this;
		}

		public Intent SetData(Android.Net.Uri data)
		{
			Data = data;
			Type = null;
			return this;
		}

		public Intent AddFlags(ActivityFlags flags)
		{
			Flags |= flags;
			return this;
		}

		Intent Put(string name, object value)
		{
			ExtrasMap[name] = value;
			return this;
		}

		public Intent PutExtra(string name, string value) => Put(name, value);

		public Intent PutExtra(string name, string[] value) => Put(name, value);

		public Intent PutExtra(string name, bool value) => Put(name, value);

		public Intent PutExtra(string name, int value) => Put(name, value);

		public Intent PutExtra(string name, long value) => Put(name, value);

		public Intent PutExtra(string name, IParcelable value) => Put(name, value);

		public Intent PutExtra(string name, Intent value) => Put(name, value);

		public Intent PutParcelableArrayListExtra(string name, IList value) => Put(name, value);

		public bool HasExtra(string name)
		{
			return ExtrasMap.ContainsKey(name);
		}

		public void RemoveExtra(string name)
		{
			ExtrasMap.Remove(name);
		}

		T Get<T>(string name, T defaultValue)
		{
			return ExtrasMap.TryGetValue(name, out var value) && value is T typed ? typed : defaultValue;
		}

		public string GetStringExtra(string name) => Get<string>(name, null);

		public string[] GetStringArrayExtra(string name) => Get<string[]>(name, null);

		public int GetIntExtra(string name, int defaultValue) => Get(name, defaultValue);

		public long GetLongExtra(string name, long defaultValue) => Get(name, defaultValue);

		public IParcelable GetParcelableExtra(string name) => Get<IParcelable>(name, null);

		public IList GetParcelableArrayListExtra(string name) => Get<IList>(name, null);

		internal Intent GetIntentExtra(string name) => Get<Intent>(name, null);
	}

	public class ContentResolver : Java.Lang.Object
	{
		// The media store's rows: _id is the position plus one, _data the file's path.
		readonly List<string> media = new List<string>();

		internal Android.Net.Uri AddMedia(string path)
		{
			lock (media)
			{
				media.Add(path);
				return Android.Net.Uri.Parse(MediaStore.Images.Media.ExternalContentUri + "/" + media.Count);
			}
		}

		// A media URI names a row by its last segment or by the selection; any other provider is
		// unknown and answers null.
		public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
		{
			if (uri.Host != "media")
				return null;
			string[] columns = { MediaStore.Images.Media.InterfaceConsts.Id, MediaStore.Images.Media.InterfaceConsts.Data };
			List<string[]> rows;
			lock (media)
				rows = media.Select((path, i) => new[] { (i + 1).ToString(), path }).ToList();
			var segments = uri.Path.Split('/', StringSplitOptions.RemoveEmptyEntries);
			if (segments[0] != "external")
				rows.Clear();
			if (segments.Length > 3)
				rows = rows.Where(row => row[0] == segments[3]).ToList();
			// Only a selection of the form column = ? is understood: the text before '=' names the
			// column, and the first argument is compared with it as text, unlike Android's media
			// provider, which evaluates the selection as an SQL WHERE clause.
			if (selection != null)
			{
				int column = Array.IndexOf(columns, selection.Split('=')[0].Trim());
				rows = rows.Where(row => row[column] == selectionArgs[0]).ToList();
			}
			projection = projection ?? columns;
			// sortOrder is not applied, so rows come in the order they were added, unlike Android,
			// which sorts them as the sort order asks.
			return new CursorWrapper(projection, rows.Select(row => projection.Select(name => row[Array.IndexOf(columns, name)]).ToArray()).ToList());
		}

		internal string PathOf(Android.Net.Uri uri)
		{
			if (uri.Scheme == "file")
				return uri.Path;
			var cursor = Query(uri, null, null, null, null);
			return cursor != null && cursor.MoveToFirst() ? cursor.GetString(1) : null;
		}

		/// <summary>
		/// The mode is ignored and only the file's existence is checked, unlike Android, which
		/// opens the file for reading or writing as the mode asks.
		/// </summary>
		public ParcelFileDescriptor OpenFileDescriptor(Android.Net.Uri uri, string mode)
		{
			string path = PathOf(uri);
			if (path == null || !System.IO.File.Exists(path))
				throw new Java.IO.FileNotFoundException("No file for " + uri);
			return new ParcelFileDescriptor(path);
		}
	}
}

namespace Android.Database
{
	public interface ICursor
	{
		int GetColumnIndexOrThrow(string columnName);

		bool MoveToFirst();

		string GetString(int columnIndex);

		void Close();
	}

	public class CursorWrapper : Java.Lang.Object, ICursor
	{
		readonly string[] columns;
		readonly List<string[]> rows;
		int position = -1;

		internal CursorWrapper(string[] columns, List<string[]> rows)
		{
			this.columns = columns;
			this.rows = rows;
		}

		public int GetColumnIndexOrThrow(string columnName)
		{
			int index = Array.IndexOf(columns, columnName);
			if (index < 0)
				throw new ArgumentException("column '" + columnName + "' does not exist");
			return index;
		}

		public bool MoveToFirst()
		{
			position = 0;
			return rows.Count > 0;
		}

		public string GetString(int columnIndex)
		{
			return rows[position][columnIndex];
		}

		public void Close()
		{
			rows.Clear();
		}
	}
}

namespace Android.Provider
{
	public static class MediaStore
	{
		public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
		public const string ExtraOutput = "output";

		public static class Images
		{
			public static class Media
			{
				public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");

				public static Android.Net.Uri InternalContentUri { get; } = Android.Net.Uri.Parse("content://media/internal/images/media");

				public static class InterfaceConsts
				{
					public const string Id = "_id";
					public const string Data = "_data";
				}
			}
		}
	}
}
