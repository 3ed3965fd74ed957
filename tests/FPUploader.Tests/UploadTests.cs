/*
 * Takes an image through the whole upload: pick, settings dialog, submit, then the service sending
 * it with progress while the test polls the screen with Wait. It checks the result screen's link
 * and its copy and share buttons, the multi-image list with its failures, the error toasts, the
 * finished notification and how long the service runs. Stored images are downloaded back from the
 * link to check the size the server kept. ClosedAddress gives an address that refuses connections,
 * and AnswerOnce gives a server that answers late, for the error and timing cases.
 */
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace FPUploader.Tests
{
	// The upload through the service, its progress, the result screens and the notification.
	public class UploadTests : AppTest
	{
		// An address on this machine where nothing listens.
		internal static string ClosedAddress()
		{
			// Port 0 lets the system pick a free port; stopping the listener right away leaves an
			// address where connections are refused.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return "http://127.0.0.1:" + port;
		}

		/// <summary>
		/// Reads the text of the link field from the rendered screen. With no such field the match
		/// fails and the empty group value is returned.
		/// </summary>
		string Link => System.Text.RegularExpressions.Regex.Match(Screen, "txtFastPicURL EditText \"([^\"]*)\"").Groups[1].Value;

		void UploadResizedTo640(string image)
		{
			UseServer();
			Device.Tap("btnUseGallery");
			Device.Pick(image);
			// The resize box is ticked first, as in the pick tests, then 640 is chosen and the
			// settings are submitted.
			Device.Tap("chkResize");
			Device.Tap("radioResize640");
			Device.Tap("btnSettingsSubmit");
		}

		[Fact]
		public void UploadResizesSendsWithProgressAndShowsTheResult()
		{
			UploadResizedTo640(Image("big.jpg", 3000, 2000));
			Wait("progressBar1");
			Assert.Matches("progressBar1 ProgressBar [1-9][0-9]*/[1-9]", Screen);
			Assert.Contains("textProgress TextView \"Sent: ", Screen);

			Wait("txtFastPicURL");
			Wait("imageView_uploaded ImageView bitmap");
			using var stored = Download(Link);
			// A width of 640 keeps the 3:2 ratio: 2000 × 640 / 3000 is 426.67, which rounds to
			// 427.
			Assert.Equal((640, 427), (stored.Width, stored.Height));
			// The cache folder must be empty afterwards, so any temporary resized copy is removed
			// once the upload is done.
			Assert.Empty(Directory.GetFiles(Path.Combine(Data, "cache")));
		}

		[Fact]
		public void ServiceRunsUntilItsUploadsEnd()
		{
			// Until release is set, the server keeps the request unanswered, which catches the
			// service mid-upload. Once the bad answer arrives and is reported, the service must
			// have stopped.
			var release = new TaskCompletionSource();
			UploadServiceTests.AnswerOnce("not xml", release.Task);
			Device.Tap("btnUseGallery");
			Device.Pick(Image("a.jpg", 700, 500));
			Device.Tap("btnSettingsSubmit");
			Wait("progressBar1");
			Assert.True(Device.IsRunning(typeof(ImageUploadService)));

			release.SetResult();
			Wait("toast: Could not read the server's answer");
			Assert.False(Device.IsRunning(typeof(ImageUploadService)));
		}

		[Fact]
		public void PickAfterACancelledShareUploadsThePickedImage()
		{
			UseServer();
			Device.Share(Image("a.jpg", 700, 500), Image("b.jpg", 300, 200));
			// Back drops the two shared images, so the later pick must be the only one sent, which
			// the 70px width of the stored image shows.
			Device.Back();
			Device.Tap("btnUseGallery");
			Device.Pick(Image("c.jpg", 70, 50));
			Device.Tap("btnSettingsSubmit");
			Wait("txtFastPicURL");
			using var stored = Download(Link);
			Assert.Equal(70, stored.Width);
		}

		[Fact]
		public void ResultButtonsCopyTheCodesAndOpenChoosers()
		{
			UploadResizedTo640(Image("big.jpg", 3000, 2000));
			Wait("txtFastPicURL");
			string link = Link;
			Device.Show();

			Device.Tap("btnCopyURL");
			Assert.Contains("clipboard: " + link + "\ntoast: Link copied", Screen);
			Device.Tap("btnCopyURLForum");
			Assert.Matches("clipboard: \\[URL=http://[^]]*/view/[^]]*\\]\\[IMG\\]" + link + "\\[/IMG\\]\\[/URL\\]\ntoast: Forum code copied", Screen);
			Device.Tap("btnCopyURLPreview");
			Assert.Matches("clipboard: \\[URL=http://[^]]*/view/[^]]*\\]\\[IMG\\]http://[^]]*/thumbs/[^]]*\\[/IMG\\]\\[/URL\\]\ntoast: Preview code copied", Screen);

			Device.Tap("btnShareURL");
			Assert.Contains("intent: chooser \"Share the link with\" for android.intent.action.SEND type=text/plain android.intent.extra.TEXT=" + link, Screen);
			Device.Tap("btnViewImage");
			Assert.Matches("intent: chooser \"Open the image with\" for android.intent.action.VIEW data=http://\\S*/view/", Screen);
		}

		[Fact]
		public void SeveralImagesShowTheListWithEachFailure()
		{
			UseServer();
			Device.Share(Image("a.jpg", 700, 500), TextFile("b.jpg"));
			Device.Tap("btnSettingsSubmit");
			Wait("txtInfoFailed");
			Assert.Contains("txtInfoUploaded TextView \"Files uploaded: 1 file(s)\"", Screen);
			// Failures are listed by their position in the shared set, so the text file, second in
			// line, is #2.
			Assert.Contains("#2 The file is not an image", Screen);
		}

		[Fact]
		public void NoServerGivesTheErrorToast()
		{
			Environment.SetEnvironmentVariable("UPLOAD_URL", ClosedAddress() + "/uploadmulti?api=1");
			Device.Tap("btnUseGallery");
			Device.Pick(Image("a.jpg", 700, 500));
			Device.Tap("btnSettingsSubmit");
			Wait("toast: Could not connect to the server");
		}

		[Fact]
		public void FinishedUploadNotificationOpensTheResult()
		{
			UploadResizedTo640(Image("big.jpg", 3000, 2000));
			Wait("txtFastPicURL");
			string link = Link;
			Assert.Contains("notification 2: Fastpic.ru Uploader: Upload finished - 1", Screen);
			Device.Back();
			// With the result screen closed no activity is left, so the notification alone has to
			// bring the result back with the same link.
			Assert.StartsWith("(no activity)", Screen);

			Device.TapNotification(1);
			Assert.Equal(link, Link);
		}

		[Fact]
		public void GifNotResizedOnThePhoneIsResizedByTheServer()
		{
			// The stored GIF comes back 640 wide, so the resize request still takes effect for
			// this format.
			UploadResizedTo640(Gif());
			Wait("txtFastPicURL");
			using var stored = Download(Link);
			Assert.Equal((640, 512), (stored.Width, stored.Height));
		}
	}
}
