// A stand-in of the Android platform for running the app on .NET: Android.Views and Android.Widget.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Host;

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8
	}

	public class View : Java.Lang.Object
	{
		internal ViewGroup Parent;
		internal string IdName;
		internal bool Attached;

		public int Id { get; set; }

		public ViewStates Visibility { get; set; }

		// Sizes come from a layout pass, which this device does not run.
		public int Height => 0;

		public event EventHandler Click;

		public View RootView => Parent == null ? this : Parent.RootView;

		public bool IsShown => Visibility == ViewStates.Visible && (Parent == null ? Attached : Parent.IsShown);

		public static View Inflate(Context context, int resource, ViewGroup root)
		{
			// The root is ignored, so the new view is never added to it and comes back as the
			// layout's own root. Android's View.inflate attaches the result to a non-null root and
			// returns that root.
			return LayoutInflater.Inflate(resource);
		}

		public bool Post(Action action)
		{
			Device.Current.Post(action);
			return true;
		}

		public T FindViewById<T>(int id) where T : View
		{
			return Find(v => v.Id == id) as T;
		}

		internal virtual View Find(Func<View, bool> match)
		{
			return match(this) ? this : null;
		}

		internal virtual void PerformClick()
		{
			Click?.Invoke(this, EventArgs.Empty);
		}

		internal virtual void Describe(StringBuilder screen, string indent)
		{
			if (IdName != null)
				screen.Append(indent).Append(IdName).Append(' ').Append(GetType().Name).Append(State).AppendLine();
		}

		internal virtual string State => "";
	}

	public class ViewGroup : View
	{
		internal readonly List<View> Children = new List<View>();

		public int ChildCount => Children.Count;

		public View GetChildAt(int index)
		{
			return Children[index];
		}

		internal override View Find(Func<View, bool> match)
		{
			return base.Find(match) ?? Children.Select(child => child.Find(match)).FirstOrDefault(found => found != null);
		}

		internal override void Describe(StringBuilder screen, string indent)
		{
			base.Describe(screen, indent);
			foreach (var child in Children.Where(child => child.Visibility == ViewStates.Visible))
				child.Describe(screen, IdName == null ? indent : indent + "  ");
		}
	}

	// Builds views from the app's layout files by their tag names, with their id, text and
	// visibility.
	static class LayoutInflater
	{
		static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

		internal static View Inflate(int layoutResId)
		{
			return Create(Device.Current.Resources.Layout(layoutResId));
		}

		static View Create(XElement element)
		{
			var type = typeof(View).Assembly.GetType("Android.Widget." + element.Name.LocalName) ?? typeof(View).Assembly.GetType("Android.Views." + element.Name.LocalName);
			var view = (View)Activator.CreateInstance(type ?? throw new InvalidOperationException("no view class " + element.Name.LocalName));
			string id = (string)element.Attribute(android + "id");
			if (id != null)
			{
				view.IdName = id.Substring(id.IndexOf('/') + 1);
				view.Id = Device.Current.Resources.IdOf("Id", view.IdName);
			}
			string text = (string)element.Attribute(android + "text");
			if (text != null && view is Widget.TextView textView)
				textView.Text = text.StartsWith("@string/") ? Device.Current.Resources.GetString(text.Substring(8)) : text;
			string visibility = (string)element.Attribute(android + "visibility");
			if (visibility != null)
				view.Visibility = Enum.Parse<ViewStates>(visibility, true);
			foreach (var child in element.Elements())
			{
				var childView = Create(child);
				childView.Parent = (ViewGroup)view;
				((ViewGroup)view).Children.Add(childView);
			}
			return view;
		}
	}
}

namespace Android.Widget
{
	using Android.Views;

	public enum ToastLength
	{
		Short = 0,
		Long = 1
	}

	public class Toast : Java.Lang.Object
	{
		readonly string text;

		Toast(string text)
		{
			this.text = text;
		}

		public static Toast MakeText(Context context, string text, ToastLength duration)
		{
			// The context and duration are ignored, and Show only reports the text to the device,
			// where Android would display it for the chosen length.
			return new Toast(text);
		}

		public void Show()
		{
			Device.Current.Report("toast: " + text);
		}
	}

	public class LinearLayout : ViewGroup
	{
	}

	public class TextView : View
	{
		public string Text { get; set; } = "";

		internal override string State => " \"" + Text + "\"";
	}

	public class EditText : TextView
	{
	}

	public class Button : TextView
	{
	}

	public class CompoundButton : Button
	{
		bool isChecked;

		public bool Checked
		{
			get => isChecked;
			set
			{
				if (isChecked == value)
					return;
				isChecked = value;
				CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
			}
		}

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		internal override void PerformClick()
		{
			Checked = !Checked;
			base.PerformClick();
		}

		internal override string State => base.State + (Checked ? " checked" : " unchecked");

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked)
			{
				IsChecked = isChecked;
			}

			public bool IsChecked { get; }
		}
	}

	public class CheckBox : CompoundButton
	{
	}

	// A radio button checks itself through its group and never unchecks on a click.
	public class RadioButton : CompoundButton
	{
		internal override void PerformClick()
		{
			// Click handlers on a radio button never run in this stub, because base.PerformClick
			// is not called. Android's performClick checks the button and then calls its click
			// listener.
			if (Parent is RadioGroup group)
				group.Check(Id);
			else
				Checked = true;
		}
	}

	public class RadioGroup : LinearLayout
	{
		int checkedId = -1;

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		/// <summary>
		/// Only this method updates checkedId and raises the group's event. Setting a child
		/// button's Checked directly does neither here, whereas Android's group tracks its buttons'
		/// changes.
		/// </summary>
		public void Check(int id)
		{
			if (id == checkedId)
				return;
			foreach (var button in Children.OfType<RadioButton>())
				button.Checked = button.Id == id;
			checkedId = id;
			CheckedChange?.Invoke(this, new CheckedChangeEventArgs(id));
		}

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(int checkedId)
			{
				CheckedId = checkedId;
			}

			public int CheckedId { get; }
		}
	}

	public class ProgressBar : View
	{
		int max = 100;
		int progress;

		public int Max
		{
			get => max;
			set
			{
				if (value == max)
					return;
				max = Math.Max(value, 0);
				progress = Math.Min(progress, max);
				OnProgressRefresh();
			}
		}

		public int Progress
		{
			get => progress;
			set
			{
				value = Math.Clamp(value, 0, max);
				if (value == progress)
					return;
				progress = value;
				OnProgressRefresh();
			}
		}

		internal virtual void OnProgressRefresh()
		{
		}

		internal override string State => " " + progress + "/" + max;
	}

	public class SeekBar : ProgressBar
	{
		public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

		internal override void OnProgressRefresh()
		{
			ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, Progress));
		}

		public class ProgressChangedEventArgs : EventArgs
		{
			public ProgressChangedEventArgs(SeekBar seekBar, int progress)
			{
				SeekBar = seekBar;
				Progress = progress;
			}

			public SeekBar SeekBar { get; }

			public int Progress { get; }
		}
	}

	public class ImageView : View
	{
		Bitmap bitmap;

		public void SetImageBitmap(Bitmap bm)
		{
			bitmap = bm;
		}

		// Drawing a recycled bitmap fails, as Android's canvas does.
		internal override string State => bitmap == null ? " no bitmap" : bitmap.IsRecycled ? throw new Java.Lang.RuntimeException("Canvas: trying to use a recycled bitmap") : " bitmap " + bitmap.Width + "x" + bitmap.Height;
	}
}
