// A stand-in of the Android platform for running the app on .NET: Android.Graphics, drawn by SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
	public class Bitmap : Java.Lang.Object
	{
		internal SKBitmap Pixels;

		internal Bitmap(SKBitmap pixels)
		{
			Pixels = pixels;
			Width = pixels.Width;
			Height = pixels.Height;
		}

		public int Width { get; }

		public int Height { get; }

		internal bool IsRecycled => Pixels == null;

		// At the source's own size the source itself comes back, as on Android.
		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
		{
			if (dstWidth == src.Width && dstHeight == src.Height)
				return src;
			var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None) : new SKSamplingOptions(SKFilterMode.Nearest);
			return new Bitmap(src.Pixels.Resize(new SKImageInfo(dstWidth, dstHeight, src.Pixels.ColorType, src.Pixels.AlphaType), sampling));
		}

		// The quality counts for JPEG only.
		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			if (IsRecycled)
				throw new Java.Lang.RuntimeException("Can't compress a recycled bitmap");
			using var image = SKImage.FromBitmap(Pixels);
			using var data = image.Encode(format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, quality);
			if (data == null)
				return false;
			data.SaveTo(stream);
			return true;
		}

		public void Recycle()
		{
			Pixels?.Dispose();
			Pixels = null;
		}

		public enum CompressFormat
		{
			Jpeg,
			Png
		}
	}

	public class BitmapFactory
	{
		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }

			public int InSampleSize { get; set; }

			public bool InPreferQualityOverSpeed { get; set; }

			public int OutWidth { get; set; }

			public int OutHeight { get; set; }

			public string OutMimeType { get; set; }
		}

		public static Bitmap DecodeFile(string pathName, Options opts)
		{
			// Android's DecodeFile accepts null options, but in this stub a null opts throws here,
			// before anything is decoded.
			opts.OutWidth = -1;
			opts.OutHeight = -1;
			opts.OutMimeType = null;
			using var codec = File.Exists(pathName) ? SKCodec.Create(pathName) : null;
			if (codec == null)
				return null;
			opts.OutMimeType = codec.EncodedFormat switch
			{
				SKEncodedImageFormat.Jpeg => "image/jpeg",
				SKEncodedImageFormat.Png => "image/png",
				SKEncodedImageFormat.Gif => "image/gif",
				SKEncodedImageFormat.Webp => "image/webp",
				SKEncodedImageFormat.Bmp => "image/bmp",
				var other => "image/" + other.ToString().ToLowerInvariant()
			};
			opts.OutWidth = codec.Info.Width;
			opts.OutHeight = codec.Info.Height;
			if (opts.InJustDecodeBounds)
				return null;
			var bitmap = Decode(SKBitmap.Decode(codec), opts.InSampleSize);
			if (bitmap != null)
			{
				opts.OutWidth = bitmap.Width;
				opts.OutHeight = bitmap.Height;
			}
			return bitmap;
		}

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
		{
			return Decode(SKBitmap.Decode(new ReadOnlySpan<byte>(data, offset, length)), 1);
		}

		// A sample size of n keeps every n-th pixel each way; below 1 it counts as 1.
		static Bitmap Decode(SKBitmap full, int sampleSize)
		{
			if (full == null)
				return null;
			if (sampleSize <= 1)
				return new Bitmap(full);
			// Android rounds a sample size down to a power of two, so 3 acts as 2 there. This stub
			// divides by the size as given, so a 3000-wide image at 3 comes out 1000 wide, not
			// 1500.
			var info = new SKImageInfo(Math.Max(1, full.Width / sampleSize), Math.Max(1, full.Height / sampleSize), full.ColorType, full.AlphaType);
			var sampled = full.Resize(info, new SKSamplingOptions(SKFilterMode.Nearest));
			full.Dispose();
			return new Bitmap(sampled);
		}
	}
}
