/*
 * Drives the app through a simulated device to pick an image from the gallery or the camera, or to
 * receive shared ones. It then checks the preview, the line with the picture's size and file size,
 * and the upload-settings dialog, all read from the text that Screen renders of the visible views.
 * The resize choices depend on the image: a preset width appears only when it would shrink the
 * picture, and a custom choice with a seek bar is always offered.
 */
using Xunit;

namespace FPUploader.Tests
{
	// An image from the gallery, the camera or a share, then the settings dialog.
	public class PickTests : AppTest
	{
		/// <summary>
		/// The file size is matched loosely as digits and dots, so only its format is checked and
		/// not its value.
		/// </summary>
		void AssertPreviewOf3000x2000()
		{
			Assert.Contains("imageView ImageView bitmap 3000x2000", Screen);
			Assert.Matches("Width: 3000px, Height: 2000px \n File size: [0-9.]+KB", Screen);
			Assert.Contains("dialog \"Upload settings\"", Screen);
		}

		[Fact]
		public void GalleryPickShowsThePreviewAndTheSettings()
		{
			string image = Image("big.jpg", 3000, 2000);
			Device.Tap("btnUseGallery");
			Device.Pick(image);
			AssertPreviewOf3000x2000();

			// A 3000px wide image is larger than every preset, so all three presets are offered
			// along with the custom choice.
			Device.Tap("chkResize");
			Assert.Contains("radioResize1280", Screen);
			Assert.Contains("radioResize800", Screen);
			Assert.Contains("radioResize640", Screen);
			Assert.Contains("radioBtnResizeCustom", Screen);
		}

		[Fact]
		public void SettingsOfferOnlyTheSizesThatShrinkTheImage()
		{
			Device.Tap("btnUseGallery");
			// At 700x500 only 640 is below the image's size, so 1280 and 800 must be missing while
			// 640 and the custom choice stay.
			Device.Pick(Image("small.jpg", 700, 500));
			Device.Tap("chkResize");
			Assert.DoesNotContain("radioResize1280", Screen);
			Assert.DoesNotContain("radioResize800", Screen);
			Assert.Contains("radioResize640", Screen);
			Assert.Contains("radioBtnResizeCustom", Screen);
		}

		[Fact]
		public void CancelledPickLeavesTheMainScreen()
		{
			// The whole rendered screen is compared, so a cancelled pick must leave every view,
			// text and dialog as it was.
			string before = Screen;
			Device.Tap("btnUseGallery");
			Device.Cancel();
			Assert.Equal(before, Screen);
		}

		[Fact]
		public void CameraPhotoIsSavedInPicturesAndShown()
		{
			Device.Tap("btnUseCamera");
			Device.Pick(Image("photo.jpg", 3000, 2000));
			AssertPreviewOf3000x2000();
			// Exactly one camera file must exist under the external storage in the test's data
			// folder. The screen text starting with MainActivity shows the app is back on its main
			// activity.
			Assert.Single(Directory.GetFiles(Path.Combine(Data, "external", "Pictures", "Fastpic"), "FastpicPhoto_*.jpg"));
			Assert.StartsWith("MainActivity", Screen);
		}

		[Fact]
		public void CameraWithoutACameraAppSaysSoAndReturns()
		{
			Device.HasCameraApp = false;
			Device.Tap("btnUseCamera");
			Assert.StartsWith("MainActivity", Screen);
			Assert.Contains("toast: No camera app found", Screen);
		}

		[Fact]
		public void ImageThatFailsToLoadTakesTheOldPreviewOff()
		{
			Device.Tap("btnUseGallery");
			Device.Pick(Image("a.jpg", 700, 500));
			// Back closes the settings dialog for the first image. The second pick is a text file
			// with a .jpg name that cannot be decoded, so the preview must be emptied rather than
			// keep a.jpg.
			Device.Back();
			Device.Tap("btnUseGallery");
			Device.Pick(TextFile("b.jpg"));
			Assert.Contains("imageView ImageView no bitmap", Screen);
		}

		[Fact]
		public void SharedImageIsShown()
		{
			Device.Share(Image("big.jpg", 3000, 2000));
			AssertPreviewOf3000x2000();
		}

		[Fact]
		public void SharedImagesSizeTheSettingsByTheLargest()
		{
			// The largest side across both images is 900px, the second one's height, so 800 would
			// shrink it but 1280 would not. Going by widths alone, 700 and 600, would have hidden
			// 800 as well.
			Device.Share(Image("a.jpg", 700, 500), Image("b.jpg", 600, 900));
			Assert.Contains("dialog \"Upload settings\"", Screen);
			Device.Tap("chkResize");
			Assert.DoesNotContain("radioResize1280", Screen);
			Assert.Contains("radioResize800", Screen);
		}

		[Fact]
		public void CustomSizeShowsTheSeekBarAndBackRestoresTheInfo()
		{
			Device.Tap("btnUseGallery");
			Device.Pick(Image("big.jpg", 3000, 2000));
			Device.Tap("chkResize");
			Assert.DoesNotContain("customResizeSpinner", Screen);

			Device.Tap("radioBtnResizeCustom");
			Assert.Contains("customResizeSpinner SeekBar 17/17", Screen);
			Device.Seek("customResizeSpinner", 4);
			Assert.Contains("customResizeTextView TextView \"800px \"", Screen);

			Device.Tap("radioResize640");
			Assert.DoesNotContain("customResizeSpinner", Screen);

			// Back dismisses the dialog and puts the main screen's prompt back in place of the
			// picture's size line.
			Device.Back();
			Assert.DoesNotContain("dialog", Screen);
			Assert.Contains("txtImageUploadInfo TextView \"Select an image to upload\"", Screen);
		}
	}
}
