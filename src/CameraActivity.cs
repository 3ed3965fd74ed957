/*
 * Activity that launches the system camera to take one photo, saved as a uniquely named JPEG in a
 * Fastpic folder under the public Pictures directory. It then hands the photo's file URI back to
 * the caller. The URI is built before launch and kept in imgUri, which goes into the saved
 * instance state so a recreated activity can still report it. When the camera returns OK, the file
 * is sent to the media scanner and set as the result data. The activity finishes after every
 * camera result.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using Android.Net;
using Java.IO;
using Java.Util;

namespace FPUploader
{
	[Activity]
	public class CameraActivity : Activity
	{
        public File imgFile;
        public File imgDir;
        public Android.Net.Uri imgUri;

        public Android.Graphics.Bitmap bitmap;

        private const int REQCODECAMERA = 100;

        private void CreateDirectoryForPictures()
        {
            // If storage is not mounted, imgDir stays as it was, possibly null, and StartCamera
            // builds the photo file from it anyway.
            if (Android.OS.Environment.ExternalStorageState == Android.OS.Environment.MediaMounted)
            {
                imgDir = new File(
                      Android.OS.Environment.GetExternalStoragePublicDirectory(
                        Android.OS.Environment.DirectoryPictures), "Fastpic");
                if (!imgDir.Exists())
                {
                    imgDir.Mkdirs();
                }
            }
        }

        protected void StartCamera()
        {
            CreateDirectoryForPictures();

            Intent intent = new Intent(MediaStore.ActionImageCapture);

            // The GUID in the name keeps each capture from overwriting an earlier one.
            imgFile = new File(imgDir, String.Format("FastpicPhoto_{0}.jpg", Guid.NewGuid()));
            imgUri = Android.Net.Uri.FromFile(imgFile);

            intent.PutExtra(MediaStore.ExtraOutput, imgUri);

            try
            {
                StartActivityForResult(intent, REQCODECAMERA);
            }
            catch (Exception)
            {
                // When no camera app can handle the intent, a message is shown and the activity
                // finishes, which leaves the caller a cancelled result.
                Toast.MakeText(this, GetString(Resource.String.errorNoCamera), ToastLength.Long).Show();
                Finish();
            }
        }

        protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate (bundle);

            // A bundle holding imageuri means the activity was recreated while the camera was
            // open. The saved URI is restored and the camera is not launched again, so each
            // request gets one capture.
            if (bundle != null)
            {
                if (bundle.ContainsKey("imageuri"))
                    imgUri = Android.Net.Uri.Parse(bundle.GetString("imageuri"));
                else
                {
                    StartCamera();
                }
            }
            else
            {
                StartCamera();
            }
		}


        protected override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutString("imageuri", imgUri.ToString());
            base.OnSaveInstanceState(outState);
        }

        protected override void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
        {
            if (resultCode == Result.Ok && requestCode == REQCODECAMERA)
            {
                // The scan broadcast lets the new photo show up in media queries and the gallery.
                Intent mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
                mediaScanIntent.SetData(imgUri);

                this.SendBroadcast(mediaScanIntent);

                Intent resultImage = new Intent();
                resultImage.SetData(imgUri);
                SetResult(Result.Ok, resultImage);

            }


            base.OnActivityResult(requestCode, resultCode, data);
            // The activity finishes on cancel or failure too, with no result set, so the caller
            // sees a cancelled result.
            this.Finish();
        }
    }
}
