// A stand-in of the Android platform for running the app on .NET: Xamarin's runtime attributes.
using System;

namespace Android.Runtime
{
	// Names the app's Resource class, by which the platform resolves resource ids and names.
	[AttributeUsage(AttributeTargets.Assembly)]
	public class ResourceDesignerAttribute : Attribute
	{
		public ResourceDesignerAttribute(string fullName)
		{
			FullName = fullName;
		}

		public string FullName { get; }

		public bool IsApplication { get; set; }
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public class GeneratedEnumAttribute : Attribute
	{
	}

	public static class ResourceIdManager
	{
		// Library projects' ids are rewritten into the app's here; the app has no library
		// resources, so its ids stand as aapt numbered them.
		public static void UpdateIdValues()
		{
		}
	}
}
