/*
 * Checks BitmapHelpers against images written by AppTest's helpers: loading under a size limit,
 * resizing into a cache folder under the test's data folder, and mapping file and content URIs to
 * real paths. Sizes are read back through the stub BitmapFactory, so the expected numbers follow
 * its decoder. The URI test goes through the gallery picker first to put an image into the media
 * store.
 */
using Android.App;
using Android.Graphics;
using SkiaSharp;
using Xunit;

namespace FPUploader.Tests
{
	public class BitmapHelpersTests : AppTest
	{
		/// <summary>
		/// This folder lies under Data, so AppTest's Dispose removes it along with every resized
		/// file.
		/// </summary>
		string Cache => System.IO.Path.Combine(Data, "cache");

		[Fact]
		public void LoadAndResizeBitmapSamplesByTheShorterSide()
		{
			int width = 0, height = 0;
			var bitmap = Image("big.jpg", 3000, 2000).LoadAndResizeBitmap(800, 800, ref width, ref height);
			Assert.Equal((3000, 2000), (width, height));
			// 1500x1000 is what a sample size of 2 gives in the stub decoder (3000/2 by 2000/2),
			// while the reported size stays that of the file.
			Assert.Equal((1500, 1000), (bitmap.Width, bitmap.Height));
		}

		[Fact]
		public void ResizeLeavesGifsAndImagesWithinTheSizeAlone()
		{
			int width = 0, height = 0;
			BitmapHelpers.GetBitmapSize(Gif(), ref width, ref height);
			// The GIF's longer side, 1000, exceeds the limit of 800, yet below it is left alone,
			// just like the 700x500 JPEG, which already fits.
			Assert.Equal((1000, 800), (width, height));

			BitmapHelpers.BitmapHelpersImageInfo[] info = null;
			var paths = BitmapHelpers.ResizeBitmapSaveToDirectory(new[] { Gif(), Image("small.jpg", 700, 500) }, 800, Cache, ref info);
			Assert.Equal(new[] { "", "" }, paths);
			Assert.All(info, i => Assert.Equal(0, i.FileSize));
			// Directory.GetFiles throws when the folder is missing, so this also requires the call
			// to have created Cache even though nothing was saved to it.
			Assert.Empty(Directory.GetFiles(Cache));
		}

		[Theory]
		[InlineData(SKEncodedImageFormat.Jpeg, "image/jpeg", ".jpg")]
		[InlineData(SKEncodedImageFormat.Png, "image/png", ".png")]
		public void ResizeScalesTheLongerSideToTheSizeInTheImagesFormat(SKEncodedImageFormat format, string mimeType, string extension)
		{
			var info = new BitmapHelpers.BitmapHelpersImageInfo();
			string path = BitmapHelpers.ResizeBitmapSaveToDirectory(Image("tall" + extension, 1000, 1500, format), 640, Cache, ref info);
			Assert.EndsWith(extension, path);
			var options = new BitmapFactory.Options { InJustDecodeBounds = true };
			BitmapFactory.DecodeFile(path, options);
			// Scaling 1000 by 640/1500 gives 426.67, which comes out as 427. Reading with
			// InJustDecodeBounds returns no bitmap but still fills in the size and the MIME type.
			Assert.Equal((427, 640, mimeType), (options.OutWidth, options.OutHeight, options.OutMimeType));
			Assert.Equal((427, 640, new FileInfo(path).Length), (info.Width, info.Height, info.FileSize));
		}

		[Fact]
		public void ResizeToHalfSavesTheSampledImage()
		{
			var info = new BitmapHelpers.BitmapHelpersImageInfo();
			string path = BitmapHelpers.ResizeBitmapSaveToDirectory(Image("two.jpg", 1280, 960), 640, Cache, ref info);
			Assert.NotEqual("", path);
			// 1280x960 at a limit of 640 is exactly half, 640x480, and the recorded file size must
			// match the length of the file that was written.
			Assert.Equal((640, 480, new FileInfo(path).Length), (info.Width, info.Height, info.FileSize));
		}

		[Fact]
		public void RealPathOfFileMediaAndDocumentUris()
		{
			string image = Image("a.jpg", 10, 10);
			var context = Application.Context;
			// A file URI maps straight back to the file's own path.
			Assert.Equal(image, BitmapHelpers.GetRealPathFromURI(context, Android.Net.Uri.FromFile(new Java.IO.File(image))));

			// The picked file becomes the media store's first item.
			Device.Tap("btnUseGallery");
			Device.Pick(image);
			Assert.Equal(image, BitmapHelpers.GetRealPathFromURI(context, Android.Net.Uri.Parse("content://media/external/images/media/1")));
			// %3A is an escaped colon, so this document id names image item 1.
			Assert.Equal(image, BitmapHelpers.GetRealPathFromURI(context, Android.Net.Uri.Parse("content://com.android.providers.media.documents/document/image%3A1")));
			// An item that was never picked and a URI from another provider both give an empty
			// string, not null.
			Assert.Equal("", BitmapHelpers.GetRealPathFromURI(context, Android.Net.Uri.Parse("content://media/external/images/media/2")));
			Assert.Equal("", BitmapHelpers.GetRealPathFromURI(context, Android.Net.Uri.Parse("content://com.example.files/a.jpg")));
		}
	}
}
