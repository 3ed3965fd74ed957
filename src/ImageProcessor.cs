using System;
using System.Text;

using Java.Util;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using Android.Provider;
using Android.Net;
using Android.Database;
using Java.Lang;
using Java.IO;
using Android.Graphics;


using Image = Android.Media.Image;
using Android.Media;

namespace FPUploader
{
    public class ImageProcessor {
        private const int MEDIA_TYPE_IMAGE = 1;
        private const int MEDIA_TYPE_VIDEO = 3;




        // pick from the gallery, will only allow us to get 1 image for the app.
        public static Android.Content.Intent PickFromGallery()
        {
            var imageIntent = new Intent();
            imageIntent.SetType("image/*");
            imageIntent.SetAction(Intent.ActionGetContent);

           // Wrapping in a chooser makes the picker show every time, even when a default app is
           // set.
           return Intent.CreateChooser(imageIntent, Android.App.Application.Context.GetString(Resource.String.textChooseImage));
        }

     }
}
