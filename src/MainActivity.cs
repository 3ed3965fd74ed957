/*
 * An Android activity that lets the user pick, photograph or share in one or more images, previews
 * them, and collects resize settings in a dialog before an upload starts. On submit, a thread-pool
 * task optionally writes resized copies to the cache directory and starts ImageUploadService with
 * the list of file paths. The service's progress and results come back as broadcasts on the
 * BROADCASTPREFIX action. ImageUploadBroadcastReceiver, registered in OnResume and unregistered in
 * OnPause, turns them into posted UI updates and then a result screen for one or many images. A
 * notification tap re-enters through OnResume and OnActivityResult and rebuilds the same result
 * screen from the intent's extras.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Linq;


using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Content.PM;
using Android.OS;
using Android.Graphics;
using Android.Net;
using Android.Provider;
using Android.Database;
using Android.Views;
using Android.Widget;
using Android.Util;
using Android.Text;
using Android.Text.Method;


namespace FPUploader
{
	[Activity (Label = "Fastpic.ru Uploader", MainLauncher = true, Icon = "@drawable/icon", Name="obbetra.FastpicUploader.MainActivity", 
		ScreenOrientation = ScreenOrientation.Portrait)]
	public class MainActivity : Activity
	{
		/// <summary>
		/// Intent action that the upload broadcasts are filtered on in OnResume; joined with "."
		/// and BROADCAST_UPLOADRESULT, it also marks an intent that carries finished upload
		/// results.
		/// </summary>
		public const string BROADCASTPREFIX = "obbetra.fastpicuploader.uploadservice";

		/// <summary>
		/// Values of the "extraaction" extra; the receiver compares against these to decide which
		/// stage of the upload a broadcast reports.
		/// </summary>
		public const string BROADCAST_UPLOADSTARTED			= "imageuploadstarted";
		public const string BROADCAST_UPLOADPROGRESS		= "imageuploadprogress";
		public const string BROADCAST_UPLOADFINISHED		= "imageuploadfinished";
		public const string BROADCAST_UPLOADRESULT			= "imageuploadresult";

		// activity codes
		public const int REQCODE_PICK_FROM_CAMERA 			= 1;
		/// <summary>
		/// Request codes passed to OnActivityResult; the share and notification codes are also
		/// passed in directly from OnResume rather than coming back from a started activity.
		/// </summary>
		public const int REQCODE_PICK_FROM_FILE 			= 2;
		public const int REQCODE_SHARE_TO					= 3;
		public const int REQCODE_SHARE_TO_MULTI				= 4;
		public const int REQCODE_NOTIFICATIONCLICK			= 101;

		/// <summary>
		/// One seekbar step is 160 px, so progress p means a custom size of (p + 1) * 160, e.g.
		/// progress 4 gives 800 px.
		/// </summary>
		const int SEEKBAR_STEP_PIXEL = 160;
		const int SEEKBAR_STEP_QUALITY = 10;
		/// <summary>
		/// Target size for resizing; 800 matches the radio button that
		/// RecalculateAndShowSettingsDialog checks by default, and ResetValues restores it.
		/// </summary>
		int resizePixels = 800;
		Android.Net.Uri currentImageUri;
		/// <summary>
		/// When non-null, ImageUploadTask uploads these paths instead of currentImageUri;
		/// ShowImage(Uri) clears it when a single image is chosen.
		/// </summary>
		Android.Net.Uri[] currentImageUris;
		/// <summary>
		/// Preview bitmap shown in the image view; it is recycled when a new image replaces it.
		/// </summary>
		Bitmap currentImage;
		/// <summary>
		/// Once set, a SEND intent is no longer handled in OnResume.
		/// </summary>
		bool reloadedAlready;
		AlertDialog alertDialog;
		bool isResizeNeeded;
		/// <summary>
		/// True while the custom radio button is checked; SubmitButtonClick then derives
		/// resizePixels from the seekbar.
		/// </summary>
		bool isCustomResize;

		ImageUploadBroadcastReceiver bcReceiver;
		[BroadcastReceiver]
		public class ImageUploadBroadcastReceiver : BroadcastReceiver
		{ 
			/// <summary>
			/// Activity that receives the UI updates; broadcasts are ignored while it is null.
			/// </summary>
			public MainActivity connectedActivity; 

			public override void OnReceive(Context context, Intent intent)
			{
				if (connectedActivity == null)
					return;

				if (intent.GetStringExtra("extraaction") == MainActivity.BROADCAST_UPLOADSTARTED)
				{
					// The service sends the progress maximum, a zero-based image index and the
					// byte count for the image about to be sent; -1 is the fallback when an extra
					// is missing.
					int progressBarMaxValue = intent.GetIntExtra("progressbarmaxvalue", -1);
					int currentImageId = intent.GetIntExtra("currentimageid", -1);
					long bytesToSend = intent.GetLongExtra("bytestosend", -1);

					connectedActivity.UpdateProgressBarMax(progressBarMaxValue);
					// Example: index 0 and 153600 bytes show as "#1" and "150KB".
					connectedActivity.UpdateImageInfoText(
						connectedActivity.GetString (Resource.String.strImageToUpload) + " #" + (currentImageId + 1).ToString() + "\n" +			
						connectedActivity.GetString (Resource.String.strFileSize) + ": " + Math.Round (bytesToSend / 1024.0, 2).ToString () + "KB");
				}
				else if (intent.GetStringExtra("extraaction") == MainActivity.BROADCAST_UPLOADPROGRESS)
				{
					int newValue = intent.GetIntExtra("progresscurrentvalue", -1);
					string newText = intent.GetStringExtra("progressbartext");			
				
					connectedActivity.UpdateProgressBarText (newText);
					connectedActivity.UpdateProgressBarValue (newValue);
				}
				else if (intent.GetStringExtra("extraaction") == MainActivity.BROADCAST_UPLOADFINISHED)
				{
					connectedActivity.UpdateProgressBarText (Android.App.Application.Context.GetString (Resource.String.strUploadFinishedInfo));
				}
				else if (intent.GetStringExtra("extraaction") == MainActivity.BROADCAST_UPLOADRESULT)
				{
					// Cleanup and reset run before the result extras are parsed, so cached resized
					// files are already deleted when the result screen appears.
					connectedActivity.UploadFinished ();
					FastpicResponseInfo[] responseInfos = connectedActivity.ParseReceivedDumbResponseInfo (intent);
					if (responseInfos != null)
						connectedActivity.UploadMultiResult (responseInfos);
				}
			}

			public override IBinder PeekService(Context myContext, Intent service)
			{
				return base.PeekService (myContext, service);
			}
		}

		/// <summary>
		/// Rebuilds upload results from intent extras, either from a broadcast or from a
		/// notification tap. When the "responseismulti" key is present, only its presence matters
		/// and each field is read from a parallel string array indexed by the imagePaths array; a
		/// missing imagePaths array makes the method return null. Otherwise a one-element array is
		/// filled from singular extras.
		/// </summary>
		protected FastpicResponseInfo[] ParseReceivedDumbResponseInfo(Intent intent)
		{
			FastpicResponseInfo[] responseInfos = null;

			if (intent.Extras.ContainsKey ("responseismulti"))
			{
				string[] imagePaths = intent.GetStringArrayExtra ("responseinfoimagepaths");
				string[] imageIds = intent.GetStringArrayExtra ("responseinfoimageids");

				string[] sessions = intent.GetStringArrayExtra ("responseinfosessions");
				string[] statuses = intent.GetStringArrayExtra ("responseinfostatuses");
				string[] errors = intent.GetStringArrayExtra ("responseinfoerrors");

				string[] viewURLs = intent.GetStringArrayExtra ("responseinfoviewurls");
				string[] viewFullURLs = intent.GetStringArrayExtra ("responseinfoviewfullurls");
				string[] thumbPaths = intent.GetStringArrayExtra ("responseinfothumbpaths");

				string[] sessionURLs = intent.GetStringArrayExtra ("responseinfosessionurls");

				if (imagePaths != null)
				{
					// The array length comes from imagePaths alone, so every other array is read
					// at the same index.
					responseInfos = new FastpicResponseInfo[imagePaths.Length];

					for (int i=0; i<imagePaths.Length; ++i)
					{
						responseInfos [i].ImagePath = imagePaths [i];
						responseInfos [i].ImageID = imageIds [i];
					
						responseInfos [i].Session = sessions [i];
						responseInfos [i].Status = statuses [i];
						responseInfos [i].Error = errors [i];

						responseInfos [i].ViewURL = viewURLs [i];
						responseInfos [i].ViewFullURL = viewFullURLs [i];
						responseInfos [i].ThumbPath = thumbPaths [i];

						responseInfos [i].SessionURL = sessionURLs [i];
					}
				}
			}
			else //just one
			{
				responseInfos = new FastpicResponseInfo[1];
				responseInfos [0].ImagePath = intent.GetStringExtra ("responseinfoimagepath");
				responseInfos [0].ImageID = intent.GetStringExtra ("responseinfoimageid");

				responseInfos [0].Session = intent.GetStringExtra ("responseinfosession");
				responseInfos [0].Status = intent.GetStringExtra ("responseinfostatus");
				responseInfos [0].Error = intent.GetStringExtra ("responseinfoerror");

				responseInfos [0].ViewURL = intent.GetStringExtra ("responseinfoviewurl");
				responseInfos [0].ViewFullURL = intent.GetStringExtra ("responseinfoviewfullurl");
				responseInfos [0].ThumbPath = intent.GetStringExtra ("responseinfothumbpath");

				responseInfos [0].SessionURL = intent.GetStringExtra ("responseinfosessionurl");
			}

			return responseInfos;
		}

		#region Activity stuff
		/// <summary>
		/// Finishes this instance and starts a fresh one without transition animations; the zero
		/// transitions are set on both sides of Finish so neither the closing nor the opening is
		/// animated.
		/// </summary>
		public void RunActivityAgain()
		{
			var refresh = new Intent (this, typeof(MainActivity));

			OverridePendingTransition (0, 0);

			refresh.AddFlags (ActivityFlags.NoAnimation);
			Finish ();

			OverridePendingTransition (0, 0);

			reloadedAlready = true;
			StartActivity (refresh);
		}

		/// <summary>
		/// Shows the settings dialog and adapts it to the image size. The second radio child is
		/// checked by default, all choices are made visible again, and then preset sizes are hidden
		/// when both dimensions are below them. The seekbar's top step is set from the larger side.
		/// Example: 3000x2000 gives floor(3000/160) - 1 = 17, so the custom size starts at 18 * 160
		/// = 2880 px.
		/// </summary>
		void RecalculateAndShowSettingsDialog(int imgWidth, int imgHeight)
		{
			alertDialog.Show ();
			alertDialog.FindViewById<LinearLayout> (Resource.Id.customResizeSizeLayout).Visibility = ViewStates.Gone;
			var resizeRadioStyle = alertDialog.FindViewById<RadioGroup> (Resource.Id.radioResizeStyle);
			resizeRadioStyle.Check (resizeRadioStyle.GetChildAt (1).Id);

			// Presets hidden for an earlier, smaller image must be shown again because the dialog
			// is reused between images.
			for (int i = 0; i < resizeRadioStyle.ChildCount; ++i)
			{
				resizeRadioStyle.GetChildAt (i).Visibility = ViewStates.Visible;
			}

			var resizeBar = alertDialog.FindViewById<SeekBar> (Resource.Id.customResizeSpinner);

			// A preset is hidden only when both sides are below it, e.g. 1000x700 hides 1280 but
			// keeps 800 and 640.
			if (imgWidth < 1280 && imgHeight < 1280)
			{
				alertDialog.FindViewById<RadioButton>(Resource.Id.radioResize1280).Visibility = ViewStates.Gone;
			}
			if (imgWidth < 800 && imgHeight < 800)
			{
				alertDialog.FindViewById<RadioButton>(Resource.Id.radioResize800).Visibility = ViewStates.Gone;
			}
			if (imgWidth < 640 && imgHeight < 640)
			{
				alertDialog.FindViewById<RadioButton>(Resource.Id.radioResize640).Visibility = ViewStates.Gone;
			}

			if (imgWidth > imgHeight && (imgWidth > SEEKBAR_STEP_PIXEL || imgHeight > SEEKBAR_STEP_PIXEL))
				resizeBar.Max =  (int) Math.Floor (imgWidth / (double)SEEKBAR_STEP_PIXEL) - 1;
			else
				resizeBar.Max = (int) Math.Floor (imgHeight / (double)SEEKBAR_STEP_PIXEL) - 1;

			// Capped at 30 steps, so the custom size never exceeds 31 * 160 = 4960 px; a 6000 px
			// side would otherwise give 36.
			if (resizeBar.Max > 30)
				resizeBar.Max = 30;
			resizeBar.Progress = resizeBar.Max;
		}

		/// <summary>
		/// Maps the checked radio button to a resize size by the group's child position: 0 is 1280,
		/// 1 is 800, 2 is 640 and 3 is custom, so reordering the layout changes the sizes. Only the
		/// custom choice shows the seekbar row; it leaves resizePixels at 0 until SubmitButtonClick
		/// computes it from the seekbar.
		/// </summary>
		void RadioButtonResizeChanged(object sender, RadioGroup.CheckedChangeEventArgs e, LinearLayout resizeBarLayout)
		{
			isCustomResize = false;

			RadioGroup rg = (RadioGroup)sender;
			int idResize1280 = rg.GetChildAt (0).Id;
			int idResize800 = rg.GetChildAt (1).Id;
			int idResize640 = rg.GetChildAt (2).Id;
			int idCustom = rg.GetChildAt (3).Id;

			if(e.CheckedId == idResize1280)
			{
				resizePixels = 1280;
				resizeBarLayout.Visibility = ViewStates.Gone;
			}
			else if(e.CheckedId == idResize800)
			{
				resizePixels = 800;
				resizeBarLayout.Visibility = ViewStates.Gone;
			}
			else if(e.CheckedId == idResize640)
			{
				resizePixels = 640;
				resizeBarLayout.Visibility = ViewStates.Gone;
			}
			else if(e.CheckedId == idCustom)
			{ 
				resizePixels = 0;
				isCustomResize = true;
				resizeBarLayout.Visibility = ViewStates.Visible;
			}
		}

		/// <summary>
		/// Builds the reusable settings dialog once and wires its controls: the radio group, the
		/// seekbar label, the resize checkbox that shows or hides the resize options, and the
		/// submit button. Cancelling restores the image selection prompt.
		/// </summary>
		protected void PrepareSettingsDialog()
		{
			// dispose of an existing dialog
			if (alertDialog != null)
				alertDialog.Dispose ();

			// The view is inflated with no parent because the dialog builder takes ownership of it
			// through SetView.
			var view = View.Inflate (this, Resource.Layout.settingsDialogLayout, null);
			var builder = new AlertDialog.Builder (this);
			builder.SetView (view).SetTitle(GetString(Resource.String.strSettingsTitle));
			builder.SetCancelable (true);

			var resizeBarLayout = view.FindViewById<LinearLayout> (Resource.Id.customResizeSizeLayout);

			// set up radiobuttons
			var resizeRadioStyle = view.FindViewById<RadioGroup> (Resource.Id.radioResizeStyle);
			resizeBarLayout.Visibility = ViewStates.Gone;
			resizeRadioStyle.CheckedChange += (sender, e) => RadioButtonResizeChanged(sender, e, resizeBarLayout);

			var chkResize = view.FindViewById<CheckBox> (Resource.Id.chkResize);

			// seekbar for resize
			var resizeBar = view.FindViewById<SeekBar>(Resource.Id.customResizeSpinner);
			resizeBar.ProgressChanged += ResizeSeekbarProgressChanged;
			var layoutResize = view.FindViewById<LinearLayout> (Resource.Id.layoutResize);
			// Resize options start hidden and appear only while the resize checkbox is checked.
			layoutResize.Visibility = ViewStates.Gone;
			chkResize.CheckedChange += (sender, e) => ResizeCheckboxChanged (sender, e, layoutResize);

			var btnSubmit = view.FindViewById<Button> (Resource.Id.btnSettingsSubmit);
			btnSubmit.Click += SubmitButtonClick;

			alertDialog = builder.Create ();
			alertDialog.CancelEvent += (object sender, EventArgs e) => UpdateImageInfoText (this.GetString (Resource.String.strImageSelectInfo));
		}

		/// <summary>
		/// Deletes every file in the app's cache directory, where ImageUploadTask writes resized
		/// copies; each delete has its own try so one failing file does not stop the rest.
		/// </summary>
		void CachedImagesRemoval()
		{
			var cachedFiles = this.ApplicationContext.CacheDir.ListFiles ();
			foreach (var cachedFile in cachedFiles)
			{
				try
				{
					cachedFile.Delete ();
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Called from the receiver on the result broadcast; clears cached files and the selection
		/// state so the next upload starts from defaults.
		/// </summary>
		protected void UploadFinished()
		{
			CachedImagesRemoval ();
			ResetValues ();

			UpdateProgressBarText (GetString (Resource.String.strUploadFinished));
		}

		/// <summary>
		/// A single result counts as success only when ImagePath is non-empty and Status is "ok";
		/// otherwise its Error text is shown in a toast. Both branches switch to the UI thread
		/// because this is reached from the broadcast receiver.
		/// </summary>
		protected bool UploadOneResult(FastpicResponseInfo responseInfo)
		{
			if (responseInfo.ImagePath != "" && responseInfo.Status == "ok")
			{
				this.RunOnUiThread (() => {
					ShowUploadScreen(responseInfo);	
				});
				return true;
			}
			else
			{
				this.RunOnUiThread (() => {Toast.MakeText (this, responseInfo.Error.ToString(), ToastLength.Long).Show ();});
				return false;
			}
		}

		/// <summary>
		/// More than one result opens the summary screen; a single result goes through
		/// UploadOneResult, which also handles the failure toast.
		/// </summary>
		protected void UploadMultiResult(FastpicResponseInfo[] responseInfos)			
		{
			if (responseInfos != null)
			{
				if (responseInfos.Length > 1)
					this.RunOnUiThread (() => {					
						ShowUploadScreen(responseInfos);						
					});
				else
					UploadOneResult (responseInfos [0]);
			}
		}

		/// <summary>
		/// Summary screen for several uploads. The preview and single-URL field are hidden and the
		/// links of all successful images are joined into newline-separated strings that the copy
		/// and share buttons use. An entry with an empty ImagePath is listed as failed with its
		/// one-based position, e.g. the third entry adds "#3" followed by its error.
		/// </summary>
		protected void ShowUploadScreen(FastpicResponseInfo[] responseInfo)
		{
			SetContentView (Resource.Layout.activity_upload);

			FindViewById<ImageView> (Resource.Id.imageView_uploaded).Visibility = ViewStates.Gone;

			var txtInfoUploaded = FindViewById<TextView>(Resource.Id.txtInfoUploaded);
			txtInfoUploaded.Visibility = ViewStates.Visible;
			var txtInfoFailed = FindViewById<TextView>(Resource.Id.txtInfoFailed);
			txtInfoFailed.Visibility = ViewStates.Visible;

			FindViewById<EditText> (Resource.Id.txtFastPicURL).Visibility = ViewStates.Gone;

			Android.Text.ClipboardManager clipboard = (Android.Text.ClipboardManager)GetSystemService (Context.ClipboardService);

			int uploadedSuccess = 0;



			string imagePathToString = "";
			string forumPathToString = "";
			string previewPathToString = "";
			string totalError = "";

			for (int i=0; i<responseInfo.Length; ++i)
			{
				if (responseInfo [i].ImagePath != "")
				{
					// Preview code links the view page around the thumbnail, while the forum code
					// below embeds the full image path.
					previewPathToString += "\n" + string.Format("[URL={0}][IMG]{1}[/IMG][/URL]", responseInfo [i].ViewURL, responseInfo [i].ThumbPath);
					forumPathToString += "\n[URL=" + responseInfo [i].ViewURL + "][IMG]" + responseInfo [i].ImagePath + "[/IMG][/URL]";
					imagePathToString += "\n" + responseInfo [i].ImagePath;
					uploadedSuccess++;
				}
				else
				{
					totalError += "\n#" + (i + 1).ToString () + " " + responseInfo [i].Error;
				}
			}

			txtInfoUploaded.Text = GetString (Resource.String.strFilesUploaded) + ": " + uploadedSuccess.ToString() + " " + GetString (Resource.String.strOfFiles);
			// The failure text is set only when at least one entry failed.
			if (totalError != "")
				txtInfoFailed.Text = GetString (Resource.String.strFilesUploadFailed) + ":\n" + totalError;

			var buttonCopyURL = FindViewById<Button> (Resource.Id.btnCopyURL);
			var buttonShareURL = FindViewById<Button> (Resource.Id.btnShareURL);
			var buttonCopyForumURL = FindViewById<Button> (Resource.Id.btnCopyURLForum);
			var buttonCopyPreviewForumURL = FindViewById<Button> (Resource.Id.btnCopyURLPreview);

			buttonCopyURL.Click += (object sender, EventArgs e) => {
				clipboard.Text = imagePathToString;
				Toast.MakeText (this, GetString (Resource.String.strCopiedLink), ToastLength.Short).Show ();
			};

			buttonShareURL.Click += (object sender, EventArgs e) => 
			{
				var sharingIntent = new Intent (Android.Content.Intent.ActionSend);
				sharingIntent.SetAction (Android.Content.Intent.ActionSend);
				sharingIntent.PutExtra (Android.Content.Intent.ExtraText, imagePathToString);
				sharingIntent.SetType("text/plain");
				this.StartActivity(Intent.CreateChooser(sharingIntent, GetString(Resource.String.strSelectSharingMethod)));
			};

			buttonCopyForumURL.Click += (object sender, EventArgs e) => {
				clipboard.Text = forumPathToString;
				Toast.MakeText (this, GetString (Resource.String.strCopiedForumLink), ToastLength.Short).Show ();
			};

			buttonCopyPreviewForumURL.Click += (object sender, EventArgs e) => {
				clipboard.Text = previewPathToString;
				Toast.MakeText (this, GetString (Resource.String.strCopiedPreviewLink), ToastLength.Short).Show ();
			};

			var buttonViewImage = FindViewById<Button> (Resource.Id.btnViewImage);
			// Viewing an image is offered only on the single-result screen.
			buttonViewImage.Visibility = ViewStates.Gone;
		}

		/// <summary>
		/// Result screen for one upload: fills the URL field, wires copy, share, forum-code,
		/// preview-code and open-in-browser buttons, and loads the thumbnail in the background.
		/// </summary>
		protected void ShowUploadScreen(FastpicResponseInfo responseInfo)
		{
			SetContentView (Resource.Layout.activity_upload);

			// Set Up Image View
			ImageView imageViewUploaded = FindViewById<ImageView> (Resource.Id.imageView_uploaded);

			// Set the URL text
			FindViewById<EditText> (Resource.Id.txtFastPicURL).Text = responseInfo.ImagePath;

			// Set all button's click events
			Android.Text.ClipboardManager clipboard = (Android.Text.ClipboardManager)GetSystemService (Context.ClipboardService);

			var buttonCopyURL = FindViewById<Button> (Resource.Id.btnCopyURL);
			buttonCopyURL.Click += (object sender, EventArgs e) => {
				clipboard.Text = responseInfo.ImagePath;
				Toast.MakeText (this, GetString (Resource.String.strCopiedLink), ToastLength.Short).Show ();
			};

			var buttonShareURL = FindViewById<Button> (Resource.Id.btnShareURL);
			buttonShareURL.Click += (object sender, EventArgs e) => 
			{
				var sharingIntent = new Intent (Android.Content.Intent.ActionSend);
				sharingIntent.SetAction (Android.Content.Intent.ActionSend);
				sharingIntent.PutExtra (Android.Content.Intent.ExtraText, responseInfo.ImagePath);
				sharingIntent.SetType("text/plain");
				this.StartActivity(Intent.CreateChooser(sharingIntent, GetString(Resource.String.strSelectSharingMethod)));
			};

			var buttonCopyForumURL = FindViewById<Button> (Resource.Id.btnCopyURLForum);
			buttonCopyForumURL.Click += (object sender, EventArgs e) => {
				clipboard.Text = "[URL=" + responseInfo.ViewURL + "][IMG]" + responseInfo.ImagePath + "[/IMG][/URL]";
				Toast.MakeText (this, GetString (Resource.String.strCopiedForumLink), ToastLength.Short).Show ();
			};

			var buttonCopyPreviewForumURL = FindViewById<Button> (Resource.Id.btnCopyURLPreview);
			buttonCopyPreviewForumURL.Click += (object sender, EventArgs e) => {
				clipboard.Text = string.Format ("[URL={0}][IMG]{1}[/IMG][/URL]", responseInfo.ViewURL, responseInfo.ThumbPath);
				Toast.MakeText (this, GetString (Resource.String.strCopiedPreviewLink), ToastLength.Short).Show ();
			};

			var buttonViewImage = FindViewById<Button> (Resource.Id.btnViewImage);
			buttonViewImage.Click += (object sender, EventArgs e) => {
				Android.Net.Uri path = Android.Net.Uri.Parse (responseInfo.ViewURL);
				Intent viewIntent = new Intent (Intent.ActionView);
				viewIntent.SetData (path);
				Intent chooserIntent = Intent.CreateChooser (viewIntent, this.GetString(Resource.String.strViewImageChooser));
				this.StartActivity (chooserIntent);
			};

			// The thumbnail download is waited on inside a thread-pool item so the UI thread never
			// blocks; the bitmap is posted back to the view, and a null result leaves the view
			// empty.
			System.Threading.ThreadPool.QueueUserWorkItem (o => 
				{
					var imageBitmap = BitmapHelpers.GetImageBitmapFromUrl (responseInfo.ThumbPath).Result;
					if (imageBitmap != null) 
					{
						imageViewUploaded.Post (() => {imageViewUploaded.SetImageBitmap (imageBitmap);});
					}
				});
		}
		#endregion

		/// <summary>
		/// Returns the selection and resize settings to their defaults after an upload.
		/// </summary>
		protected void ResetValues()
		{
			currentImageUri = null;
			currentImageUris = null;
			isCustomResize = false;
			isResizeNeeded = false;
			resizePixels = 800;
		}

		/// <summary>
		/// Sets the main layout and hides the progress bar, progress text and settings button; the
		/// progress updates make the bar and text visible again once an upload reports.
		/// </summary>
		protected void InitActivity()
		{
			SetContentView (Resource.Layout.Main);

			var progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar1);
			var progressBarText = FindViewById<TextView> (Resource.Id.textProgress);
			var btnSettings = FindViewById<Button> (Resource.Id.btnSettings);

			progressBar.Visibility = ViewStates.Invisible;
			progressBarText.Visibility = ViewStates.Invisible;
			btnSettings.Visibility = ViewStates.Invisible;			

			FindViewById<Button> (Resource.Id.btnUseCamera).Click += (object sender, EventArgs e) => {
				StartActivityForResult (typeof(CameraActivity), REQCODE_PICK_FROM_CAMERA);
			};

			FindViewById<Button> (Resource.Id.btnUseGallery).Click += (object sender, EventArgs e) => {
				StartActivityForResult (ImageProcessor.PickFromGallery (), REQCODE_PICK_FROM_FILE);
			};

			FindViewById<Button> (Resource.Id.btnPrivacyPolicy).Click += (object sender, EventArgs e) => {
				ShowPrivacyPolicyDialog();
			};
		}

		protected void ShowPrivacyPolicyDialog()
		{
			AlertDialog.Builder builder = new AlertDialog.Builder (this);
			builder.SetTitle (GetString (Resource.String.strPrivacyPolicyTitle));
			builder.SetMessage (GetString (Resource.String.strPrivacyPolicyText));

			builder.SetPositiveButton ("OK", (senderAlert, args) => {});

			builder.Create ().Show ();
		}

		protected void InitBroadcastReceiver()
		{
			bcReceiver = new ImageUploadBroadcastReceiver ();
			bcReceiver.connectedActivity = this;
		}

		protected override void OnStart ()
		{
			base.OnStart ();
		}

		/// <summary>
		/// Posts a tap-to-open notification for a finished upload. When is set in milliseconds
		/// since the Unix epoch as Notification expects, AutoCancel removes it on tap, and the
		/// fixed id 1 makes a new notification replace the previous one.
		/// </summary>
		private void NotificationProcessor(string imageID)
		{
			long when = (long) System.DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds;

			Notification notification = new Notification ();
			notification.Icon = Resource.Drawable.fastpic48;
			notification.TickerText = GetString (Resource.String.strUploadFinishedNotify);
			notification.When = when;
			notification.Flags = NotificationFlags.AutoCancel;

			Context context = Android.App.Application.Context;
			// Wraps this activity's current intent; CancelCurrent drops any earlier pending intent
			// with the same request code so the newest extras are used.
			PendingIntent pendingIntent = PendingIntent.GetActivity (this, REQCODE_NOTIFICATIONCLICK, this.Intent, PendingIntentFlags.CancelCurrent);
			
			//Create the notification and submit it to the notification manager
			notification.SetLatestEventInfo (context, "Fastpic.ru", GetString (Resource.String.strUploadFinishedNotify) + " - " + imageID, pendingIntent);
			NotificationManager notificationManager = NotificationManager.FromContext (context);
			notificationManager.Notify (1, notification);
		}

		/// <summary>
		/// Registers the upload receiver and then dispatches an intent that started the activity: a
		/// single image share, a multi-image share, or a result intent from a notification. Shared
		/// images with an image MIME type are routed through OnActivityResult, which clears the
		/// intent's action and type so later resumes do not process the same share again.
		/// </summary>
		protected override void OnResume ()
		{			
			base.OnResume ();
			var filter = new IntentFilter(BROADCASTPREFIX);
			RegisterReceiver (bcReceiver, filter);

			Intent explIntent = this.Intent;
			if (explIntent != null)
			{
				string action = explIntent.Action;
				string type = explIntent.Type;

				if (action != null)
				{
					// A single share is handled only while reloadedAlready is false; the
					// multi-image branch has no such check.
					if (action.Equals ("android.intent.action.SEND") &&
						type != null && !reloadedAlready) 
					{
						if (type.Contains ("image/"))
						{
							OnActivityResult (REQCODE_SHARE_TO, Result.Ok, explIntent);
						}
					}
					else if (action.Equals ("android.intent.action.SEND_MULTIPLE") &&
						type != null) 
					{
						if (type.Contains ("image/"))
						{
							OnActivityResult (REQCODE_SHARE_TO_MULTI, Result.Ok, explIntent);
						}
					}
					else if (action.Equals (BROADCASTPREFIX + "." + BROADCAST_UPLOADRESULT))
					{
						OnActivityResult (REQCODE_NOTIFICATIONCLICK, Result.Ok, explIntent);
					}
				}
			}
		}			

		/// <summary>
		/// The dialog is prepared before the layout is set, and the receiver must exist before
		/// OnResume registers it.
		/// </summary>
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			PrepareSettingsDialog ();
			InitActivity ();
			 
			InitBroadcastReceiver ();
		}
			
		/// <summary>
		/// Unregisters the receiver that OnResume registered, so broadcasts arriving while paused
		/// are not delivered to this activity.
		/// </summary>
		protected override void OnPause ()
		{
			UnregisterReceiver (bcReceiver);
			base.OnPause();
		}

		/// <summary>
		/// These update helpers post to the view's thread because they are called from the
		/// broadcast receiver and from the thread-pool upload task; when the current layout has no
		/// such view, the update is skipped.
		/// </summary>
		protected void UpdateImageInfoText(string newText)
		{
			var textView = FindViewById<TextView> (Resource.Id.txtImageUploadInfo);
			if (textView != null)
			{
				textView.Post (() => {
					textView.Text = newText;
				});
			}
		}

		/// <summary>
		/// The bar is made visible on its first update because InitActivity starts it invisible.
		/// </summary>
		protected void UpdateProgressBarValue(int newProgress)
		{
			var pbView = FindViewById<ProgressBar>(Resource.Id.progressBar1);
			if (pbView != null)
			{
				pbView.Post (() => {
					if (!pbView.IsShown)
						pbView.Visibility = ViewStates.Visible;
					pbView.Progress = newProgress;
				});
			}
		}

		protected void UpdateProgressBarMax(int newMaxValue)
		{
			var pbView = FindViewById<ProgressBar>(Resource.Id.progressBar1);			
			if (pbView != null)
			{
				pbView.Post (() => {
					pbView.Max = newMaxValue;
				});
			}
		}

		protected void UpdateProgressBarText(string newText)
		{
			var textView = FindViewById<TextView> (Resource.Id.textProgress);
			if (textView != null)
			{
				textView.Post(() => {
					if (!textView.IsShown)
						textView.Visibility = ViewStates.Visible;
					textView.Text = newText;
				});
			}
		}

		/// <summary>
		/// Stores the shared images for upload and sizes the settings dialog by the largest width
		/// and largest height found across them, taken separately. Example: 4000x3000 and 2000x5000
		/// give 4000 and 5000.
		/// </summary>
		protected void ProcessIncomingImages(Android.Net.Uri[] receivedImages)
		{
			currentImageUris = receivedImages;

			int imageWidth = 0;
			int imageHeight = 0;
			int maxWidth = 0;
			int maxHeight = 0;

			for (int i=0; i < receivedImages.Length; ++i)
			{
				BitmapHelpers.GetBitmapSize (BitmapHelpers.GetRealPathFromURI (this, receivedImages [i]), ref imageWidth, ref imageHeight);
				if (imageWidth > maxWidth)
					maxWidth = imageWidth;
				if (imageHeight > maxHeight)
					maxHeight = imageHeight;
			}

			RecalculateAndShowSettingsDialog (maxWidth, maxHeight);
		}

		/// <summary>
		/// The array is stored after the single-image overload runs, because that overload clears
		/// currentImageUris.
		/// </summary>
		protected void ShowImage(Android.Net.Uri[] receivedImages)
		{
			ShowImage (receivedImages [0]);
			currentImageUris = receivedImages;
		}

		/// <summary>
		/// Previews one image and opens the settings dialog for it. The bitmap is loaded scaled to
		/// the image view's height, or to the screen width before layout has given the view a
		/// height, with the screen height passed as the other bound. The real size and the file
		/// size from the content resolver are shown in the info text. When no file path resolves,
		/// only a toast is shown and the dialog stays closed.
		/// </summary>
		protected void ShowImage(Android.Net.Uri receivedImage)
		{			
			ImageView imageView = FindViewById<ImageView>(Resource.Id.imageView);			

			// The previous preview bitmap is taken off the view and recycled before a new one
			// replaces it, to free its memory.
			if (currentImage != null)
			{
				imageView.SetImageBitmap (null);
				currentImage.Recycle ();
			}

			currentImageUri = receivedImage;
			currentImageUris = null;

			string path = BitmapHelpers.GetRealPathFromURI (this, currentImageUri);

			// Use ImageView height if available
			int displayHeight = this.Resources.DisplayMetrics.HeightPixels;
			int imageHeight = imageView.Height;
			if (imageHeight <= 0)
				imageHeight = this.Resources.DisplayMetrics.WidthPixels;

			int realWidth=0;
			int realHeight=0;
			long fileSize = 0;
			if (path != "" )
			{
				try
				{
					// realWidth and realHeight are filled by reference with the original image
					// size, not the scaled preview size.
					currentImage = BitmapHelpers.LoadAndResizeBitmap (path, imageHeight, displayHeight, ref realWidth, ref realHeight);
					ParcelFileDescriptor fd = this.ContentResolver.OpenFileDescriptor (this.currentImageUri, "r");
					fileSize = fd.StatSize;

					if (currentImage != null)
					{
						imageView.SetImageBitmap (currentImage);

						UpdateImageInfoText (
							GetString (Resource.String.strWidth) + ": " + realWidth.ToString() + "px, " +
							GetString (Resource.String.strHeight) + ": " + realHeight.ToString() + "px \n " +
							GetString (Resource.String.strFileSize) + ": " + Math.Round (fileSize / 1024.0, 2).ToString () + "KB");

						// Images over 25 million pixels trigger a hint to resize, e.g. 6000x4500
						// is 27 million.
						if (realWidth * realHeight > 25000000)
						{
							Toast.MakeText (this, GetString (Resource.String.strImageToBigResize), ToastLength.Long).Show ();
						}
					}

					fd.Close ();
				}
				catch (System.Exception) 
				{
					Toast.MakeText (this, GetString (Resource.String.strImageLoadFailed), ToastLength.Long).Show ();
				}
				
				// The dialog opens even after a load exception; with the sizes still at 0, all
				// three presets are hidden and only the custom choice remains.
				RecalculateAndShowSettingsDialog (realWidth, realHeight);
			} 
			else
				Toast.MakeText (this, GetString (Resource.String.strImageLoadFailedOutOfMem), ToastLength.Long).Show ();
		}
				
		/// <summary>
		/// Only successful results are handled. Camera and gallery both deliver the image URI in
		/// Data, shares deliver it in the stream extra, and a notification intent carries
		/// serialized upload results.
		/// </summary>
		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult (requestCode, resultCode, data);
			if (resultCode == Result.Ok)
			{
				FastpicResponseInfo[] responseInfos;

				switch (requestCode)
				{
				case REQCODE_PICK_FROM_CAMERA:
					ShowImage (data.Data);
					break;
				case REQCODE_PICK_FROM_FILE:
					ShowImage (data.Data);
					break;
				case REQCODE_SHARE_TO:					
					if (data.HasExtra (Intent.ExtraStream))
					{
						Android.Net.Uri tempUri = (Android.Net.Uri) data.GetParcelableExtra (Intent.ExtraStream);
						// Removing the stream and blanking action and type keep the next OnResume
						// from treating the same intent as a new share.
						data.RemoveExtra(Intent.ExtraStream);
						data.SetAction ("");
						data.SetType ("");
						ShowImage (tempUri);
					}
					break;
				case REQCODE_SHARE_TO_MULTI:
					if (data.HasExtra (Intent.ExtraStream))
					{						
						// The parcelable list is copied into a URI array in iteration order, then
						// cleared.
						IList tempList = data.GetParcelableArrayListExtra (Intent.ExtraStream);
						Android.Net.Uri[] tempUris = new Android.Net.Uri[tempList.Count];
						data.RemoveExtra(Intent.ExtraStream);
						data.SetAction ("");
						data.SetType ("");

						int iTemp = 0;
						foreach (Android.Net.Uri i in tempList)
						{
							tempUris[iTemp] = i;
							++iTemp;
						}

						tempList.Clear ();
						ProcessIncomingImages(tempUris);
					}
					break;
				case REQCODE_NOTIFICATIONCLICK:
					responseInfos = ParseReceivedDumbResponseInfo (data);
					if (responseInfos != null)
						UploadMultiResult (responseInfos);
					break;
				}
			}
		}

		#region upload
		/// <summary>
		/// Runs on a thread-pool thread. It resolves the file paths, and when resizing is on writes
		/// a resized copy of each into the cache directory. Any image whose resize produced no file
		/// or no size falls back to its original path and is flagged in checkResult. The service is
		/// started with the path list; if any image was flagged, extras ask for resizing to
		/// resizePixels on upload. The result is false in every path.
		/// </summary>
		bool ImageUploadTask ()
		{
			string[] nameResTemp = null;
			if (this.currentImageUris != null) {
				nameResTemp = BitmapHelpers.GetRealPathFromURI (this, this.currentImageUris);
			} else {
				nameResTemp = new string[]{BitmapHelpers.GetRealPathFromURI (this, this.currentImageUri)};
			}

			// checkResult has one entry per path and starts all false, so images that are not
			// resized leave no flag.
			string[] nameRes = new String[nameResTemp.Length];
			bool[] checkResult = new bool[nameResTemp.Length];

			var imageInfo = new BitmapHelpers.BitmapHelpersImageInfo (0, 0, 0);

			if (isResizeNeeded)
			{				
				for (int i = 0; i < nameResTemp.Length; ++i)
				{
					if (nameResTemp [i] != "")
					{
						nameRes [i] = BitmapHelpers.ResizeBitmapSaveToDirectory (nameResTemp [i], resizePixels, this.ApplicationContext.CacheDir.Path, ref imageInfo);

						// A resize counts as done only when both a size and a new path came back;
						// then its dimensions are shown and the image is not flagged.
						if (imageInfo.FileSize > 0 && nameRes [i] != "")
						{
							UpdateImageInfoText (
								"#" + (i + 1).ToString() + " " +								
								GetString (Resource.String.strWidth) + ": " + imageInfo.Width.ToString() + "px, " +
								GetString (Resource.String.strHeight) + ": " + imageInfo.Height.ToString () + "px \n " +
								GetString (Resource.String.strFileSize) + ": " + Math.Round (imageInfo.FileSize / 1024.0, 2).ToString () + "KB");
							checkResult[i] = false;
						}
						else
						{
							checkResult[i] = true;
						}
					}
					// A null entry means the source path was empty and no resize was tried, so the
					// original entry is copied through.
					if (checkResult [i] || nameRes [i] == null)
						nameRes [i] = nameResTemp [i]; //copy without resize
				}
			}
			else
				nameRes = nameResTemp;

			string[] imageFileList = nameRes;

			// The upload starts only if the first path is non-empty; the later paths are not
			// checked here.
			if (imageFileList [0] != "")
			{
				Intent intent = new Intent (this, typeof(ImageUploadService));
				intent.SetAction ("obbetra.fastpicuploader.uploadimageservice");

				intent.PutExtra ("imageFileList", imageFileList);

				bool needsParamOrigResize = false;
				foreach (var check in checkResult)
				{
					if (check)
					{
						needsParamOrigResize = true;
						break;
					}
				}
				if (needsParamOrigResize)
				{
					intent.PutExtra ("paramcheck_orig_resize", "1");
					intent.PutExtra ("paramorig_resize", resizePixels.ToString());
				}

				try
				{
					// StartService failures are reported with a toast on the UI thread, since this
					// method runs on a worker thread.
					StartService (intent);
				}
				catch (Exception)
				{
					this.RunOnUiThread (() => {Toast.MakeText (this, GetString (Resource.String.strUploadFailed), ToastLength.Long).Show ();});
				}								
			}

			return false;
		}

		/// <summary>
		/// Reads the dialog's final choices, computing a custom size with the same formula as the
		/// seekbar label, e.g. progress 17 gives 18 * 160 = 2880 px, then hides the dialog and
		/// uploads off the UI thread.
		/// </summary>
		void SubmitButtonClick(object sender, EventArgs e)
		{
			int resizeBarProgress = alertDialog.FindViewById<SeekBar> (Resource.Id.customResizeSpinner).Progress;

			var chkResize = alertDialog.FindViewById<CheckBox>(Resource.Id.chkResize);
			isResizeNeeded = chkResize.Checked;
			if (isCustomResize )
				resizePixels = (resizeBarProgress + 1) * SEEKBAR_STEP_PIXEL;

			alertDialog.Hide ();
			System.Threading.ThreadPool.QueueUserWorkItem (o => {ImageUploadTask();});
		}

		void AbortUploadButtonClick(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Label shows the size the current step stands for, e.g. progress 0 shows "160px".
		/// </summary>
		void ResizeSeekbarProgressChanged (object sender, SeekBar.ProgressChangedEventArgs e)
		{
			e.SeekBar.RootView.FindViewById<TextView>(Resource.Id.customResizeTextView).Text = ( (e.Progress + 1) * SEEKBAR_STEP_PIXEL).ToString() + "px ";
		}

		void ResizeCheckboxChanged(object sender, CheckBox.CheckedChangeEventArgs e, LinearLayout resizeLayout)
		{			
			if (e.IsChecked)
				resizeLayout.Visibility = ViewStates.Visible;
			else
				resizeLayout.Visibility = ViewStates.Gone;
		}
		#endregion
	}
}
