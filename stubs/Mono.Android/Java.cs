// A stand-in of the Android platform for running the app on .NET: the Java types that the app names.
using System;
using System.IO;
using System.Linq;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		// There is no Java peer behind a .NET object here, so there is no handle to release.
		public void Dispose()
		{
		}
	}

	public class RuntimeException : Exception
	{
		public RuntimeException(string message) : base(message)
		{
		}
	}
}

namespace Java.IO
{
	public class IOException : Exception
	{
		public IOException(string message) : base(message)
		{
		}
	}

	public class FileNotFoundException : IOException
	{
		public FileNotFoundException(string message) : base(message)
		{
		}
	}

	public class File : Java.Lang.Object
	{
		public File(string path)
		{
			Path = path;
		}

		public File(File parent, string child)
		{
			Path = parent == null ? child : System.IO.Path.Combine(parent.Path, child);
		}

		public string Path { get; }

		public string AbsolutePath => System.IO.Path.GetFullPath(Path);

		public bool Exists()
		{
			return System.IO.File.Exists(Path) || Directory.Exists(Path);
		}

		public bool Mkdirs()
		{
			if (Exists())
				return false;
			Directory.CreateDirectory(Path);
			return true;
		}

		public File[] ListFiles()
		{
			if (!Directory.Exists(Path))
				return null;
			return Directory.GetFileSystemEntries(Path).Select(p => new File(p)).ToArray();
		}

		public bool Delete()
		{
			if (System.IO.File.Exists(Path))
				System.IO.File.Delete(Path);
			else if (Directory.Exists(Path) && !Directory.EnumerateFileSystemEntries(Path).Any())
				Directory.Delete(Path);
			else
				return false;
			return true;
		}
	}
}

namespace Java.Util
{
	public class ArrayList : System.Collections.ArrayList
	{
		public ArrayList(System.Collections.ICollection items) : base(items)
		{
		}
	}
}
