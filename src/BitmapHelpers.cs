/*
 * Static image helpers that read bitmap dimensions, decode files at a reduced sample size, turn
 * content or file URIs into file-system paths, download a bitmap over HTTP, and write scaled JPEG
 * or PNG copies into a directory. The file-based sizing methods start with a bounds-only decode,
 * so dimensions and MIME type are known before any pixel memory is allocated. The array overloads
 * apply the single-item method to each element and keep the input order. The resize methods report
 * each written file through a BitmapHelpersImageInfo.
 */
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Widget;
using Java.Util;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace FPUploader
{
    public static class BitmapHelpers
{
    
        /// <summary>
        /// Describes one written resize: the scaled pixel size and the byte length of the
        /// compressed output file.
        /// </summary>
        public struct BitmapHelpersImageInfo
        {
            public int Width;
            public int Height;
            public long FileSize;
            public BitmapHelpersImageInfo(int width, int height, long filesize)
            {
                this.Width = width;
                this.Height = height;
                this.FileSize = filesize;
            }
        };

        /// <summary>
        /// Decodes only the header, so no pixel memory is allocated. BitmapFactory sets the
        /// reported width and height to -1 when the file cannot be decoded.
        /// </summary>
        public static void GetBitmapSize(string fileName, ref int originalWidth, ref int originalHeight)
    {
        var options = new BitmapFactory.Options { InJustDecodeBounds = true };
        BitmapFactory.DecodeFile(fileName, options);

        originalWidth = options.OutWidth;
        originalHeight = options.OutHeight;
    }

    /// <summary>
    /// Extension method that decodes a file downsampled toward the requested box and also reports
    /// the stored dimensions through the ref parameters. The sample size is a whole-number divisor
    /// taken from one side only, so the result is only roughly the requested size, not an exact
    /// fit.
    /// </summary>
    public static Bitmap LoadAndResizeBitmap(this string fileName, int width, int height, ref int originalWidth, ref int originalHeight)
    {
        // First we get the the dimensions of the file on disk
        var options = new BitmapFactory.Options
                          {
                              InJustDecodeBounds = true
                          };
        BitmapFactory.DecodeFile(fileName, options);

        int outHeight = options.OutHeight;
        int outWidth = options.OutWidth;
        
        originalWidth = outWidth;
        originalHeight = outHeight;
        
        // Next we calculate the ratio that we need to resize the image by
        // in order to fit the requested dimensions.
        int inSampleSize = 1;

        // Missing sizes are filled in. When both are zero or negative the box is 160x160, and when
        // one side is missing it copies the other, so width 0 with height 300 becomes 300x300.
        if (width <= 0)
        {
            if (height <= 0)
            {
                width = 160;
                height = 160;
            }
            else
                width = height;
        }
        else
        {
            if (height <= 0)
            {
                height = width;
            }
        }


        if (outHeight > height || outWidth > width)
        {
            // The image's shorter side is divided by the matching request. A 4000x3000 file with a
            // 160x160 request gets 3000/160 = 18 as the sample size.
            inSampleSize = outWidth > outHeight
                               ? outHeight / height
                               : outWidth / width;
        }

        // Now we will load the image and have BitmapFactory resize it for us.
        options.InSampleSize = inSampleSize;
        options.InJustDecodeBounds = false;
        // The second decode uses the same options but now loads pixels, subsampled by
        // InSampleSize. It returns null if the file cannot be decoded.
        Bitmap resizedBitmap = BitmapFactory.DecodeFile(fileName, options);

        return resizedBitmap;
    }

    /// <summary>
    /// Resolves each URI through the single-URI overload, so the output lines up index for index
    /// with the input. It holds an empty string for any URI that could not be resolved.
    /// </summary>
    public static string[] GetRealPathFromURI(Context context, Android.Net.Uri[] contentUri)
    {
        string[] realPath = new string[contentUri.Length];
        for (int i = 0; i < contentUri.Length; i++)
        {
            realPath[i] = GetRealPathFromURI(context, contentUri[i]);
        }
        return realPath;
    }
    /// <summary>
    /// Returns a file-system path for a URI, or an empty string for null input or a failed lookup.
    /// Content URIs, and URIs whose host mentions media, are queried through the ContentResolver
    /// for the image Data column. Anything else, such as a file URI, yields its Path directly.
    /// </summary>
    public static string GetRealPathFromURI(Context context, Android.Net.Uri contentUri)
        {
            if (contentUri == null) return "";

            string path = "";

            if (contentUri.Scheme.Contains("content") || (contentUri.Host != null && contentUri.Host.Contains("media")))  
            {
                CursorWrapper cursor = null;
                try
                {
                    // Document URIs carry "type:id" in the last segment. The id after the colon is
                    // looked up against the image table's _ID, first on external storage, then on
                    // internal storage if that query returns no cursor or no row.
                    if (contentUri.Host.Contains("android.providers.media.documents"))
                    {
                        String document_id = contentUri.LastPathSegment.Split(':')[1];

                        String[] column = { MediaStore.Images.Media.InterfaceConsts.Data };
                        String sel = MediaStore.Images.Media.InterfaceConsts.Id + "=?";

                        cursor = (CursorWrapper)context.ContentResolver.Query(MediaStore.Images.Media.ExternalContentUri, column, sel, new string[] { document_id }, null);

                        if (cursor == null || !cursor.MoveToFirst()) //had no result, so look in internal
                        {
                            if (cursor != null)
                                cursor.Close();
                            cursor = (CursorWrapper)context.ContentResolver.Query(MediaStore.Images.Media.InternalContentUri, column, sel, new string[] { document_id }, null);
                        }
                        
                    }
                    else
                    {
                        string[] proj = { MediaStore.Images.Media.InterfaceConsts.Data };

                        // Other content URIs are queried directly for the Data column, with no
                        // selection.
                        cursor = (CursorWrapper)context.ContentResolver.Query(contentUri, proj, null, null, null);

                    }
                    // Any exception from here back to the query, such as a null cursor or a
                    // missing column, lands in the catch below and yields an empty string. A
                    // cursor with no rows also leaves the path empty.
                    int column_index = cursor.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.Data);
                    if (cursor.MoveToFirst())
                    {
                        path = cursor.GetString(column_index);
                    }
                }
                catch (Exception)
                {
                    path = "";
                }
                finally
                {
                    // Closes whichever cursor is still open, including the internal-storage one
                    // after a fallback.
                    if (cursor != null)
                        cursor.Close();
                }
            }
            else
            {
                path = contentUri.Path;
            }
            return path;
        }

    /// <summary>
    /// Downloads the URL's bytes and decodes them in memory. Any download exception, including
    /// cancellation, returns null, and so do empty data or bytes BitmapFactory cannot decode. The
    /// WebClient is disposed on every path out of the using block.
    /// </summary>
    public static async Task<Bitmap> GetImageBitmapFromUrl(string url)
    {
        Bitmap imageBitmap = null;
        byte[] bitmapData = null;

        using (var webClient = new WebClient())
        {
            try
            {
                bitmapData = await webClient.DownloadDataTaskAsync(url);
            }
            catch (TaskCanceledException)
            {
                
                return null;
            }
            catch (Exception)
            {
                return null;
            }

            if (bitmapData != null && bitmapData.Length > 0)
            {
                imageBitmap = BitmapFactory.DecodeByteArray(bitmapData, 0, bitmapData.Length);
            }
        }

        return imageBitmap;
    }

    /// <summary>
    /// Each element is resized into its own slot of a new info array, passed by ref, so each result
    /// is filled in place. The whole array then replaces outInfo. A skipped file gives an empty
    /// path and an all-zero info entry at its index.
    /// </summary>
    public static string[] ResizeBitmapSaveToDirectory(string[] ImageToResizePath, int ResizePixels, string FilePathToSave, ref BitmapHelpersImageInfo[] outInfo)
    {
        string[] resizedPath = new string[ImageToResizePath.Length];
        BitmapHelpersImageInfo[] info = new BitmapHelpersImageInfo[ImageToResizePath.Length];
        for (int i = 0; i < ImageToResizePath.Length; i++)
        {
            resizedPath[i] = ResizeBitmapSaveToDirectory(ImageToResizePath[i], ResizePixels, FilePathToSave, ref info[i]);
        }
        outInfo = info;
        return resizedPath;
    }


    /// <summary>
    /// Writes a scaled copy of one image into FilePathToSave under a new GUID name and returns its
    /// path, filling outInfo. It returns an empty string and leaves outInfo unchanged in three
    /// cases: the image is a GIF, it already fits within ResizePixels on both sides, or any step of
    /// decoding or writing throws.
    /// </summary>
    public static string ResizeBitmapSaveToDirectory(string ImageToResizePath, int ResizePixels, string FilePathToSave, ref BitmapHelpersImageInfo outInfo)
    {
        var options = new BitmapFactory.Options
        {
            InJustDecodeBounds = true
        };

        // read bitmap size
        BitmapFactory.DecodeFile(ImageToResizePath, options);

        bool resizeBitmap = false;
        int originalHeight = options.OutHeight;
        int originalWidth = options.OutWidth;

        string resizedPath = "";

        //check mime-type for determining to continue or not
        string mimeType = options.OutMimeType;

        String mimeTypeExtension = "jpg";
        Bitmap.CompressFormat compressFormat = Bitmap.CompressFormat.Jpeg;
        // The MIME type from the bounds decode picks the output format. PNG stays PNG and GIF is
        // not resized. JPEG and any other type, including a null type from a file the decoder
        // cannot identify, are written as JPEG.
        switch (mimeType)
        {
            case "image/jpeg":
                mimeTypeExtension = "jpg";
                resizeBitmap = true;
                compressFormat = Bitmap.CompressFormat.Jpeg;
                break;
            case "image/gif":
                mimeTypeExtension = "gif";
                resizeBitmap = false; //no editing for gif
                break;
            case "image/png":
                mimeTypeExtension = "png";
                resizeBitmap = true; 
                compressFormat = Bitmap.CompressFormat.Png;
                break;
            default:
                mimeTypeExtension = "jpg";
                resizeBitmap = true;
                compressFormat = Bitmap.CompressFormat.Jpeg;
                break;

        }
        // A zero or negative limit falls back to 160 pixels on the longer side.
        if (ResizePixels <= 0)
            ResizePixels = 160;

        // If we're under the resize amount, we'll leave it alone.
        if ((ResizePixels < originalWidth || ResizePixels < originalHeight) && resizeBitmap)
        {

            //get scale factor
            double imageScale = 1;
            int newHeight = originalHeight;
            int newWidth = originalWidth;
            int inSampleSize = 1;

            // The longer side sets both the coarse decode divisor and the exact scale. For a
            // 4000x3000 image and 1024 pixels, inSampleSize = 4000/1024 = 3 and imageScale =
            // 0.256, which gives a 1024x768 output.
            if (originalWidth > originalHeight)
            {
                //initial resize to not waste memory not using full Bitmap decoding?
                inSampleSize = originalWidth / ResizePixels;
                imageScale = (double)ResizePixels / originalWidth;
            }
            else
            {
                inSampleSize = originalHeight / ResizePixels;
                imageScale = (double)ResizePixels / originalHeight;
            }

            // Both sides use the same scale, so the aspect ratio is kept within a rounding pixel.
            newWidth = (int)System.Math.Round(imageScale * originalWidth);
            newHeight = (int)System.Math.Round(imageScale * originalHeight);

            options.InSampleSize = inSampleSize;
            options.InJustDecodeBounds = false;
            options.InPreferQualityOverSpeed = true;

            Bitmap resizedBitmap = null;
            FileStream outStream = null;

            //create temp resized image
            try
            {
                Bitmap tempResized = BitmapFactory.DecodeFile(ImageToResizePath, options);
                // Filtered scaling of the subsampled decode produces the exact target size
                // computed above.
                resizedBitmap = Bitmap.CreateScaledBitmap(tempResized, newWidth, newHeight, true);
                // The full decode is recycled at once, so only the scaled copy stays in memory
                // while compressing. When the decode already has the new size, scaling returns it
                // as it is, and it is kept.
                if (resizedBitmap != tempResized)
                    tempResized.Recycle();

                resizedPath = System.IO.Path.Combine(FilePathToSave, String.Format("FastPicResize_{0}.{1}", Guid.NewGuid(),mimeTypeExtension));

                outStream = System.IO.File.Create(resizedPath);

                // Quality 90 applies to JPEG. PNG output is lossless and ignores the quality
                // value.
                resizedBitmap.Compress(compressFormat, 90, outStream);

                outInfo.Width = newWidth;
                outInfo.Height = newHeight;
                // The stream length is read after Compress, so FileSize is the number of bytes
                // written to the new file.
                outInfo.FileSize = outStream.Length;

                resizedBitmap.Recycle();


                try
                {
                    if (outStream != null)
                    {
                        outStream.Close();
                    }
                }
                catch (Java.IO.IOException){ }
            }
            catch (Exception)
            {
                // Closes the stream if it was opened, then reports failure with an empty path.
                if (outStream != null)
                    outStream.Close();
                return "";
            }
        }

        return resizedPath;
    }


    }

}
