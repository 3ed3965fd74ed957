// A stand-in of the Android platform for running the app on .NET: Android.App.
using System;
using System.Threading;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.App
{
	public enum Result
	{
		Canceled = 0,
		Ok = -1
	}

	public enum StartCommandResult
	{
		Sticky = 1,
		NotSticky = 2
	}

	[Flags]
	public enum StartCommandFlags
	{
		Redelivery = 1,
		Retry = 2
	}

	[Flags]
	public enum NotificationFlags
	{
		OngoingEvent = 2,
		AutoCancel = 16,
		ForegroundService = 64
	}

	[Flags]
	public enum PendingIntentFlags
	{
		CancelCurrent = 0x10000000,
		OneShot = 0x40000000
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public string Icon { get; set; }
		public string Name { get; set; }
		public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ServiceAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class BroadcastReceiverAttribute : Attribute
	{
	}

	public class Application : Context
	{
		public static Context Context => Device.Current.Application;
	}

	public class Activity : Context
	{
		internal Activity Caller;
		internal int RequestCode = -1;
		internal bool Resumed;
		internal bool Finishing;
		internal Result ResultCode = Result.Canceled;
		internal Intent ResultData;
		internal View Content;

		public Intent Intent { get; set; }

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual void OnPause()
		{
		}

		protected virtual void OnSaveInstanceState(Bundle outState)
		{
		}

		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
		}

		internal void PerformCreate()
		{
			OnCreate(null);
			OnStart();
		}

		internal void PerformResume()
		{
			Resumed = true;
			OnResume();
		}

		internal void PerformPause()
		{
			if (!Resumed)
				return;
			Resumed = false;
			OnPause();
		}

		internal void PerformActivityResult(int requestCode, Result resultCode, Intent data)
		{
			OnActivityResult(requestCode, resultCode, data);
		}

		public void SetContentView(int layoutResID)
		{
			if (Content != null)
				Content.Attached = false;
			Content = LayoutInflater.Inflate(layoutResID);
			Content.Attached = true;
		}

		public T FindViewById<T>(int id) where T : View
		{
			return Content?.FindViewById<T>(id);
		}

		public void RunOnUiThread(Action action)
		{
			if (Thread.CurrentThread == Device.Current.MainThread)
				action();
			else
				Device.Current.Post(action);
		}

		public override void StartActivity(Intent intent)
		{
			Device.Current.StartActivity(this, intent, -1);
		}

		public void StartActivityForResult(Intent intent, int requestCode)
		{
			Device.Current.StartActivity(this, intent, requestCode);
		}

		public void StartActivityForResult(Type activityType, int requestCode)
		{
			StartActivityForResult(new Intent(this, activityType), requestCode);
		}

		public void SetResult(Result resultCode, Intent data)
		{
			ResultCode = resultCode;
			ResultData = data;
		}

		public void Finish()
		{
			Finishing = true;
			Device.Current.Post(() => Device.Current.FinishActivity(this));
		}

		// This device draws no animations, so there is no transition to override.
		public void OverridePendingTransition(int enterAnim, int exitAnim)
		{
		}
	}

	public abstract class Service : Context
	{
		internal int ForegroundId = -1;
		internal int LastStartId;

		public virtual void OnCreate()
		{
		}

		public abstract IBinder OnBind(Intent intent);

		public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			return StartCommandResult.Sticky;
		}

		public void StartForeground(int id, Notification notification)
		{
			ForegroundId = id;
			Device.Current.PostNotification(null, id, notification);
		}

		/// <summary>
		/// The service is dropped from the device's list and nothing is called on it, unlike
		/// Android, which calls onDestroy on a service that stops; the stub's Service has no such
		/// method.
		/// </summary>
		public void StopSelf()
		{
			Device.Current.StopService(this);
		}

		// Stops the service only when startId is its latest start; any thread may call it.
		public void StopSelf(int startId)
		{
			Device.Current.Post(() =>
			{
				if (startId == LastStartId)
					Device.Current.StopService(this);
			});
		}
	}

	public class AlertDialog : Java.Lang.Object
	{
		internal Activity Owner;
		internal string Title;
		internal string Message;
		internal View View;
		internal bool Cancelable = true;
		internal string PositiveText;
		internal EventHandler<DialogClickEventArgs> PositiveHandler;
		internal bool Showing;

		public event EventHandler CancelEvent;

		public void Show()
		{
			Showing = true;
			if (View != null)
				View.Attached = true;
			Device.Current.ShowDialog(this);
		}

		public void Hide()
		{
			Showing = false;
			if (View != null)
				View.Attached = false;
		}

		internal void Cancel()
		{
			Hide();
			CancelEvent?.Invoke(this, EventArgs.Empty);
		}

		internal void ClickPositive()
		{
			PositiveHandler?.Invoke(this, new DialogClickEventArgs(-1));
			Hide();
		}

		public T FindViewById<T>(int id) where T : View
		{
			return View?.FindViewById<T>(id);
		}

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog dialog = new AlertDialog();

			public Builder(Context context)
			{
				dialog.Owner = context as Activity;
			}

			public Builder SetView(View view)
			{
				dialog.View = view;
				return this;
			}

			public Builder SetTitle(string title)
			{
				dialog.Title = title;
				return this;
			}

			public Builder SetMessage(string message)
			{
				dialog.Message = message;
				return this;
			}

			public Builder SetCancelable(bool cancelable)
			{
				dialog.Cancelable = cancelable;
				return this;
			}

			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				dialog.PositiveText = text;
				dialog.PositiveHandler = handler;
				return this;
			}

			/// <summary>
			/// Each call returns the one dialog this builder fills, so setters called after Create
			/// change a dialog already made, unlike Android, where every create builds a new
			/// dialog.
			/// </summary>
			public AlertDialog Create()
			{
				return dialog;
			}
		}
	}

	public class Notification : Java.Lang.Object
	{
		public Notification()
		{
		}

		public Notification(int icon, string tickerText, long when)
		{
			Icon = icon;
			TickerText = tickerText;
			When = when;
		}

		public int Icon { get; set; }

		public string TickerText { get; set; }

		public long When { get; set; }

		public NotificationFlags Flags { get; set; }

		internal string Title;
		internal string Text;
		internal PendingIntent ContentIntent;

		public void SetLatestEventInfo(Context context, string contentTitle, string contentText, PendingIntent contentIntent)
		{
			Title = contentTitle;
			Text = contentText;
			ContentIntent = contentIntent;
		}
	}

	public class NotificationManager : Java.Lang.Object
	{
		public static NotificationManager FromContext(Context context)
		{
			return (NotificationManager)context.GetSystemService(Context.NotificationService);
		}

		public void Notify(int id, Notification notification)
		{
			Notify(null, id, notification);
		}

		public void Notify(string tag, int id, Notification notification)
		{
			Device.Current.PostNotification(tag, id, notification);
		}
	}

	public class PendingIntent : Java.Lang.Object
	{
		internal readonly Intent Intent;

		PendingIntent(Intent intent)
		{
			Intent = intent;
		}

		/// <summary>
		/// The request code and flags are ignored: each call wraps the intent anew, and
		/// CancelCurrent or OneShot have no effect, unlike Android, which matches pending intents
		/// by request code and intent and honors these flags.
		/// </summary>
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			return new PendingIntent(intent);
		}
	}
}
