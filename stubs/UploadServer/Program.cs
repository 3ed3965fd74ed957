// A stand-in of the image host's upload server, for ImageUploadService.UploadFileToRemoteUrl: it
// stores each uploaded image, scales it where asked, makes a thumbnail, and answers with the
// addresses of the image, the thumbnail, a page showing it and the upload's session, each of which
// answers a GET. Start: dotnet run --project stubs/UploadServer -- --urls http://127.0.0.1:5080 [--data DIR]
using System.Collections.Concurrent;
using System.Xml.Linq;
using SkiaSharp;

UploadServer.Build(args).Run();

public static class UploadServer
{
	const int ThumbSize = 150;

	public static WebApplication Build(string[] args)
	{
		var builder = WebApplication.CreateBuilder(args);
		var app = builder.Build();
		string dataDir = builder.Configuration["data"] ?? Path.Combine(Path.GetTempPath(), "uploadserver-" + Environment.ProcessId);
		string images = Directory.CreateDirectory(Path.Combine(dataDir, "images")).FullName;
		string thumbs = Directory.CreateDirectory(Path.Combine(dataDir, "thumbs")).FullName;
		var sessions = new ConcurrentDictionary<string, string>();

		// Addresses are built from the server's own listening address: the app sends the host
		// without the port.
		string Address(string path) => app.Urls.First().TrimEnd('/') + path;

		app.MapPost("/uploadmulti", async (HttpRequest request) =>
		{
			var form = request.HasFormContentType ? await request.ReadFormAsync() : null;
			var file = form?.Files["file2"];
			if (file == null)
				return Answer(new XElement("status", "error"), new XElement("error", "No file was sent"));
			using var upload = new MemoryStream();
			await file.CopyToAsync(upload);
			using var codec = SKCodec.Create(new MemoryStream(upload.ToArray()));
			using var bitmap = codec == null ? null : SKBitmap.Decode(codec);
			if (bitmap == null)
				return Answer(new XElement("status", "error"), new XElement("error", "The file is not an image"));

			string id = Guid.NewGuid().ToString("N").Substring(0, 12);
			var format = codec.EncodedFormat;
			byte[] stored = upload.ToArray();
			if (form["check_orig_resize"] == "1" && int.TryParse(form["orig_resize"], out int size) && size > 0 && Math.Max(bitmap.Width, bitmap.Height) > size)
			{
				format = format == SKEncodedImageFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg;
				stored = Encode(Scale(bitmap, size), format);
			}
			string name = id + "." + (format == SKEncodedImageFormat.Jpeg ? "jpg" : format.ToString().ToLowerInvariant());
			File.WriteAllBytes(Path.Combine(images, name), stored);
			File.WriteAllBytes(Path.Combine(thumbs, id + ".jpg"), Encode(Scale(bitmap, ThumbSize), SKEncodedImageFormat.Jpeg));
			string session = Guid.NewGuid().ToString("N");
			sessions[session] = name;
			return Answer(
				new XElement("status", "ok"),
				new XElement("imageid", id),
				new XElement("imagepath", Address("/images/" + name)),
				new XElement("thumbpath", Address("/thumbs/" + id + ".jpg")),
				new XElement("viewurl", Address("/view/" + name)),
				new XElement("viewfullurl", Address("/view/" + name + "?full=1")),
				new XElement("session", session),
				new XElement("sessionurl", Address("/session/" + session)));
		});

		app.MapGet("/images/{name}", (string name) => Stored(images, name));
		app.MapGet("/thumbs/{name}", (string name) => Stored(thumbs, name));
		app.MapGet("/view/{name}", (string name, string full) => File.Exists(Path.Combine(images, Path.GetFileName(name)))
			? Page("<img src=\"" + Address("/images/" + Path.GetFileName(name)) + "\"" + (full == null ? " style=\"max-width:100%\"" : "") + ">")
			: Results.NotFound());
		app.MapGet("/session/{session}", (string session) => sessions.TryGetValue(session, out var name)
			? Page("<a href=\"" + Address("/view/" + name) + "\"><img src=\"" + Address("/thumbs/" + Path.GetFileNameWithoutExtension(name) + ".jpg") + "\"></a>")
			: Results.NotFound());
		return app;
	}

	// One element a line under one root, as the app's reader expects.
	static IResult Answer(params XElement[] elements)
	{
		return Results.Text(new XElement("upload", elements).ToString(), "text/xml");
	}

	static IResult Page(string body)
	{
		return Results.Content("<!DOCTYPE html><html><body>" + body + "</body></html>", "text/html");
	}

	static IResult Stored(string folder, string name)
	{
		string path = Path.Combine(folder, Path.GetFileName(name));
		string type = Path.GetExtension(path) == ".jpg" ? "image/jpeg" : "image/" + Path.GetExtension(path).TrimStart('.');
		return File.Exists(path) ? Results.File(path, type) : Results.NotFound();
	}

	// Scales the image so that its longer side is size, where it is longer.
	static SKBitmap Scale(SKBitmap bitmap, int size)
	{
		double scale = Math.Min(1.0, (double)size / Math.Max(bitmap.Width, bitmap.Height));
		var info = new SKImageInfo((int)Math.Round(bitmap.Width * scale), (int)Math.Round(bitmap.Height * scale));
		return bitmap.Resize(info, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None));
	}

	static byte[] Encode(SKBitmap bitmap, SKEncodedImageFormat format)
	{
		using (bitmap)
		using (var image = SKImage.FromBitmap(bitmap))
			return image.Encode(format, 90).ToArray();
	}
}
