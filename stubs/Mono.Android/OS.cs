// A stand-in of the Android platform for running the app on .NET: Android.OS, Android.Net and Android.Util.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Host;

namespace Android.OS
{
	public interface IBinder
	{
	}

	public interface IParcelable
	{
	}

	public class Bundle : Java.Lang.Object
	{
		internal readonly Dictionary<string, object> Values;

		internal Bundle(Dictionary<string, object> values)
		{
			Values = new Dictionary<string, object>(values);
		}

		public bool ContainsKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public ICollection<string> KeySet()
		{
			// A copy is returned, so removing keys from it leaves the bundle as it was, unlike
			// Android, whose key set is backed by the bundle's map.
			return Values.Keys.ToList();
		}

		public string GetString(string key)
		{
			return Values.TryGetValue(key, out var value) ? value as string : null;
		}

		public string[] GetStringArray(string key)
		{
			return Values.TryGetValue(key, out var value) ? value as string[] : null;
		}

		public void PutString(string key, string value)
		{
			Values[key] = value;
		}
	}

	public static class Environment
	{
		public const string MediaMounted = "mounted";
		public const string DirectoryPictures = "Pictures";

		public static string ExternalStorageState => Directory.Exists(Device.Current.ExternalDir) ? MediaMounted : "removed";

		public static Java.IO.File GetExternalStoragePublicDirectory(string type)
		{
			return new Java.IO.File(Path.Combine(Device.Current.ExternalDir, type));
		}
	}

	public class ParcelFileDescriptor : Java.Lang.Object
	{
		readonly FileStream stream;

		internal ParcelFileDescriptor(string path)
		{
			stream = new FileStream(path, FileMode.Open, FileAccess.Read);
		}

		public long StatSize => stream.Length;

		public void Close()
		{
			stream.Dispose();
		}
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object, Android.OS.IParcelable
	{
		readonly string text;
		readonly System.Uri parsed;

		Uri(string text)
		{
			this.text = text;
			// A relative string such as "a/b" throws UriFormatException here, while Android's
			// Uri.parse accepts any string without checking it.
			parsed = new System.Uri(text, UriKind.Absolute);
		}

		public static Uri Parse(string uriString)
		{
			return new Uri(uriString);
		}

		public static Uri FromFile(Java.IO.File file)
		{
			return new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);
		}

		public string Scheme => parsed.Scheme;

		public string Host => parsed.Host == "" ? null : parsed.Host;

		public string Path => System.Uri.UnescapeDataString(parsed.AbsolutePath);

		public string LastPathSegment
		{
			get
			{
				var segments = parsed.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
				return segments.Length == 0 ? null : System.Uri.UnescapeDataString(segments[segments.Length - 1]);
			}
		}

		public override string ToString()
		{
			return text;
		}
	}
}

namespace Android.Util
{
	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; internal set; }

		public int HeightPixels { get; internal set; }
	}
}

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		public Android.Util.DisplayMetrics DisplayMetrics => new Android.Util.DisplayMetrics { WidthPixels = Device.DisplayWidth, HeightPixels = Device.DisplayHeight };
	}
}

namespace Android.Content.PM
{
	public enum ScreenOrientation
	{
		Unspecified = -1,
		Landscape = 0,
		Portrait = 1
	}
}

namespace Android.Text
{
	public class ClipboardManager : Java.Lang.Object
	{
		public string Text
		{
			get => Device.Current.Clipboard;
			set => Device.Current.SetClipboard(value);
		}
	}
}

namespace Android.Webkit
{
	public class MimeTypeMap : Java.Lang.Object
	{
		/// <summary>
		/// Only these seven extensions give a type, and any other gives null, where Android's map
		/// knows many more.
		/// </summary>
		static readonly Dictionary<string, string> types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg", ["png"] = "image/png", ["gif"] = "image/gif",
			["webp"] = "image/webp", ["bmp"] = "image/bmp", ["txt"] = "text/plain"
		};

		public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

		public static string GetFileExtensionFromUrl(string url)
		{
			return System.IO.Path.GetExtension(url).TrimStart('.');
		}

		public string GetMimeTypeFromExtension(string extension)
		{
			return types.TryGetValue(extension, out var type) ? type : null;
		}
	}
}
