// A stand-in of the Android platform for running the app on .NET: types that only let the app's
// using directives and alias resolve. The app calls none of them.
namespace Android.Media
{
	public class Image : Java.Lang.Object
	{
	}
}

namespace Android.Telephony
{
	public class TelephonyManager : Java.Lang.Object
	{
	}
}

namespace Android.Text.Method
{
	public class ScrollingMovementMethod : Java.Lang.Object
	{
	}
}
