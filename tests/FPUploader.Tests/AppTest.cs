using Android.Host;
using Microsoft.Extensions.Hosting;
using FPUploader;
using SkiaSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FPUploader.Tests
{
	// Each test runs the app on a new device, started as the launcher starts it, with its own storage.
	public abstract class AppTest : IDisposable
	{
		/// <summary>
		/// Port 0 lets the system pick a free port, so the real address can be read from app.Urls
		/// only after Start has bound it. The Lazy starts the server on the first UseServer call,
		/// and later calls reuse it.
		/// </summary>
		static readonly Lazy<string> server = new Lazy<string>(() =>
		{
			var app = UploadServer.Build(new[] { "--urls", "http://127.0.0.1:0", "--data", Directory.CreateTempSubdirectory("uploadserver-test").FullName, "--Logging:LogLevel:Default=Warning" });
			app.Start();
			return app.Urls.First();
		});

		protected readonly string Data = Directory.CreateTempSubdirectory("fpuploader-test").FullName;
		protected readonly Device Device;

		protected AppTest()
		{
			Device = new Device(typeof(MainActivity).Assembly, Data);
			Device.Launch();
		}

		protected string Screen => Device.Screen();

		// Points the app at the upload server stand-in, started once for all tests.
		protected static string UseServer()
		{
			// The variable stays set for the rest of the process, so tests that run after this one
			// also see it.
			Environment.SetEnvironmentVariable("UPLOAD_URL", server.Value + "/uploadmulti?api=1");
			return server.Value;
		}

		protected string Image(string name, int width, int height, SKEncodedImageFormat format = SKEncodedImageFormat.Jpeg)
		{
			using var bitmap = new SKBitmap(width, height);
			// The canvas fills the whole bitmap with one colour, so the encoded file is a plain
			// image of exactly width by height.
			using (var canvas = new SKCanvas(bitmap))
				canvas.Clear(SKColors.SkyBlue);
			using var image = SKImage.FromBitmap(bitmap);
			string path = Path.Combine(Data, name);
			File.WriteAllBytes(path, image.Encode(format, 90).ToArray());
			return path;
		}

		// A 1000x800 GIF whose one frame is a single pixel.
		protected string Gif()
		{
			string path = Path.Combine(Data, "anim.gif");
			File.WriteAllBytes(path, new byte[] { 0x47, 0x49, 0x46, 0x38, 0x39, 0x61, 0xE8, 0x03, 0x20, 0x03, 0x80, 0, 0, 0, 0, 0, 0xFF, 0xFF, 0xFF,
				0x2C, 0, 0, 0, 0, 1, 0, 1, 0, 0, 0x02, 0x02, 0x44, 0x01, 0, 0x3B });
			return path;
		}

		protected string TextFile(string name)
		{
			string path = Path.Combine(Data, name);
			File.WriteAllText(path, "not an image");
			return path;
		}

		protected static SKBitmap Download(string address)
		{
			using var client = new HttpClient();
			// This call blocks until the download finishes. A failed request surfaces from Result
			// as an AggregateException, and bytes that are not an image give null.
			return SKBitmap.Decode(client.GetByteArrayAsync(address).Result);
		}

		protected void Wait(string text)
		{
			// On failure, the message carries the screen as the device describes it at that
			// moment, to show what was visible instead.
			Assert.True(Device.WaitFor(text, 30), "not shown: " + text + "\n" + Screen);
		}

		public void Dispose()
		{
			Directory.Delete(Data, true);
		}
	}
}
