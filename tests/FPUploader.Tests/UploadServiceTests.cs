/*
 * Calls the upload service's static methods directly against local HTTP servers and checks what
 * they return and broadcast. The target comes from the UPLOAD_URL environment variable, which has
 * to be set before each upload call. AnswerOnce provides a one-request server that records the
 * multipart body and can hold back its answer until a task completes; UploadTests reuses it. In
 * the error cases shown, the call returns a result whose Error holds a localized resource string.
 */
using System.Collections.Specialized;
using System.Net;
using Android.App;
using Android.Content;
using Xunit;

namespace FPUploader.Tests
{
	public class UploadServiceTests : AppTest
	{
		/// <summary>
		/// Reads the message from the app's resources, so the comparisons follow the current string
		/// values.
		/// </summary>
		static string ErrorText(int resId) => Application.Context.GetString(resId);

		[Fact]
		public void UploadErrorPathsReportTheirError()
		{
			string server = UseServer();
			var missing = ImageUploadService.UploadFileToRemoteUrl(Path.Combine(Data, "missing.jpg"), new NameValueCollection(), 0);
			Assert.Equal(ErrorText(Resource.String.errorOpenFile), missing.Error);

			// A path on the running test server other than the upload endpoint makes the response
			// step fail. The closed address below fails earlier, at initialization.
			Environment.SetEnvironmentVariable("UPLOAD_URL", server + "/images/none.jpg");
			var refused = ImageUploadService.UploadFileToRemoteUrl(Image("a.jpg", 10, 10), new NameValueCollection(), 0);
			Assert.Equal(ErrorText(Resource.String.errorGetResponse), refused.Error);

			Environment.SetEnvironmentVariable("UPLOAD_URL", UploadTests.ClosedAddress() + "/uploadmulti");
			var noServer = ImageUploadService.UploadFileToRemoteUrl(Image("a.jpg", 10, 10), new NameValueCollection(), 0);
			Assert.Equal(ErrorText(Resource.String.errorInitialization), noServer.Error);
			// A failed connection leaves ImagePath as an empty string, not null.
			Assert.Equal("", noServer.ImagePath);
		}

		// Points the app at a server on this machine that answers one upload with the text, once
		// release is done; gives the body that it got.
		internal static Task<string> AnswerOnce(string text, Task release = null)
		{
			// The listener claims an unused port and is started before this returns, so the upload
			// cannot reach the address before it is served.
			string address = UploadTests.ClosedAddress() + "/";
			var listener = new HttpListener();
			listener.Prefixes.Add(address);
			listener.Start();
			Environment.SetEnvironmentVariable("UPLOAD_URL", address + "uploadmulti");
			return Task.Run(() =>
			{
				// Blocks until the single request arrives. The whole body is read before waiting
				// on release, so the client finishes sending and then waits for its answer for as
				// long as release is held.
				var context = listener.GetContext();
				string body = new StreamReader(context.Request.InputStream).ReadToEnd();
				release?.Wait();
				using (var answer = new StreamWriter(context.Response.OutputStream))
					answer.Write(text);
				// Closing after the one answer means a second request to this address is not
				// served.
				listener.Close();
				return body;
			});
		}

		[Fact]
		public void UploadSendsTheFormFieldsAndRejectsAnAnswerThatIsNotXml()
		{
			var request = AnswerOnce("not xml");
			var fields = new NameValueCollection { { "check_orig_resize", "1" }, { "orig_resize", "640" } };
			var result = ImageUploadService.UploadFileToRemoteUrl(Image("a.jpg", 10, 10), fields, 0);
			Assert.Equal("XMLReadException", result.Status);
			Assert.Equal(ErrorText(Resource.String.errorReadXML), result.Error);
			// Result blocks until the server task has read the body. The body holds each form
			// field as a multipart part, including the uploading flag the service adds, and the
			// file under the name file2 with its full path as filename.
			string body = request.Result;
			Assert.Contains("name=\"check_orig_resize\"\r\n\r\n1\r\n", body);
			Assert.Contains("name=\"orig_resize\"\r\n\r\n640\r\n", body);
			Assert.Contains("name=\"uploading\"\r\n\r\n1\r\n", body);
			Assert.Contains("name=\"file2\"; filename=\"" + Path.Combine(Data, "a.jpg") + "\"\r\nContent-Type: image/jpeg", body);
		}

		[Fact]
		public void UploadReadsEveryFieldOfAnAnswerOnOneLine()
		{
			AnswerOnce("<response><status>ok</status><imageid>7</imageid><imagepath>http://host/a.jpg</imagepath><viewurl>http://host/view/7</viewurl></response>");
			var result = ImageUploadService.UploadFileToRemoteUrl(Image("a.jpg", 10, 10), new NameValueCollection(), 0);
			Assert.Equal(("ok", "7", "http://host/a.jpg", "http://host/view/7"), (result.Status, result.ImageID, result.ImagePath, result.ViewURL));
		}

		class Receiver : BroadcastReceiver
		{
			internal readonly List<Intent> Received = new List<Intent>();

			public override void OnReceive(Context context, Intent intent)
			{
				Received.Add(intent);
			}
		}

		[Fact]
		public void SendStreamBroadcastsProgressForEachChunk()
		{
			var receiver = new Receiver();
			Application.Context.RegisterReceiver(receiver, new IntentFilter(MainActivity.BROADCASTPREFIX));
			// 40000 bytes go out in 16KB chunks: 16384, then 32768, then the last 7232 bytes bring
			// the total to 40000. That is 39.0625KB, shown as 39.06, so three broadcasts carry
			// progress 1, 2 and 3.
			var body = new MemoryStream(Enumerable.Range(0, 40000).Select(i => (byte)i).ToArray());
			var sent = new MemoryStream();

			ImageUploadService.SendStream(sent, body, body.Length);
			// Runs pending work so that the broadcasts are delivered before the receiver is read.
			Device.RunPending();
			Assert.Equal(body.ToArray(), sent.ToArray());
			Assert.Equal(new[] { 1, 2, 3 }, receiver.Received.Select(i => i.GetIntExtra("progresscurrentvalue", -1)));
			Assert.Equal(new[] { "Sent: 16KB", "Sent: 32KB", "Sent: 39.06KB" }, receiver.Received.Select(i => i.GetStringExtra("progressbartext")));
		}

		[Fact]
		public void UploadFilesKeepsTheFilesOrder()
		{
			UseServer();
			// The middle text file fails while its neighbours succeed. The stored widths of 300
			// and 70 show that each result sits at its input's position.
			var results = ImageUploadService.UploadFilesToRemoteUrl(new[] { Image("a.jpg", 300, 200), TextFile("b.jpg"), Image("c.jpg", 70, 50) }, new NameValueCollection());
			Assert.Equal(new[] { "ok", "error", "ok" }, results.Select(r => r.Status));
			using var first = Download(results[0].ImagePath);
			using var last = Download(results[2].ImagePath);
			Assert.Equal((300, 70), (first.Width, last.Width));
		}

		[Fact]
		public void RunActivityAgainStartsAFreshMainScreen()
		{
			Device.Tap("btnUseGallery");
			Device.Pick(Image("a.jpg", 700, 500));
			var first = Device.Top;

			((MainActivity)first).RunActivityAgain();
			// Runs what the restart queued; a new activity object must then be on top, with an
			// empty preview and the starting prompt.
			Device.RunPending();
			Assert.NotSame(first, Device.Top);
			Assert.Contains("imageView ImageView no bitmap", Screen);
			Assert.Contains("Select an image to upload", Screen);
		}
	}
}
