/*
 * Checks the main screen at launch, where the three entry buttons show and the progress and
 * settings views don't, and that the privacy-policy dialog opens and OK closes it.
 */
using Xunit;

namespace FPUploader.Tests
{
	public class MainScreenTests : AppTest
	{
		[Fact]
		public void StartShowsTheButtonsAndHidesProgressAndSettings()
		{
			Assert.Contains("btnUseCamera Button \"Camera\"", Screen);
			Assert.Contains("btnUseGallery Button \"Gallery\"", Screen);
			Assert.Contains("btnPrivacyPolicy Button \"Privacy policy\"", Screen);
			Assert.DoesNotContain("progressBar1", Screen);
			Assert.DoesNotContain("textProgress", Screen);
			Assert.DoesNotContain("btnSettings", Screen);
		}

		[Fact]
		public void PrivacyPolicyOpensADialogThatOkCloses()
		{
			Device.Tap("btnPrivacyPolicy");
			Assert.Contains("dialog \"Privacy policy\"", Screen);
			Assert.Contains("The app collects no personal data", Screen);

			Device.Tap("OK");
			// Matches any dialog at all, so OK must close the privacy dialog without another one
			// taking its place.
			Assert.DoesNotContain("dialog", Screen);
		}
	}
}
