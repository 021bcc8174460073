// Stand-in for the Android host: views and widgets inflated from the app's layouts, text and colours.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Views
{
	public enum WindowFeatures { NoTitle = 1 }

	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

	public class View : Java.Lang.Object
	{
		public View(Context context)
		{
			Context = context;
			Id = -1;
		}

		public Context Context { get; private set; }
		public int Id { get; set; }
		public ViewStates Visibility { get; set; }
		public ViewGroup Parent { get; internal set; }

		public IBinder WindowToken
		{
			// Always null here, while on Android a view attached to a window gives its window's
			// token.
			get { return null; }
		}

		public event EventHandler Click;
		public event EventHandler<FocusChangeEventArgs> FocusChange;

		public bool RequestFocus()
		{
			// Always takes the device's single focus and returns true. Android returns false and
			// leaves focus alone for a view that is not focusable or not visible.
			Context.m_Device.SetFocus(this);
			return true;
		}

		internal void RaiseFocusChange(bool i_HasFocus)
		{
			if(FocusChange != null)
			{
				FocusChange(this, new FocusChangeEventArgs(i_HasFocus));
			}
		}

		public virtual bool PerformClick()
		{
			// Returns true even with no Click handler, while Android's PerformClick returns false
			// when no click listener was called.
			if(Click != null)
			{
				Click(this, EventArgs.Empty);
			}
			return true;
		}

		internal virtual View Find(int i_Id)
		{
			return Id == i_Id ? this : null;
		}

		internal bool IsShown
		{
			get { return Visibility == ViewStates.Visible && (Parent == null || Parent.IsShown); }
		}

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus)
			{
				HasFocus = hasFocus;
			}

			public bool HasFocus { get; private set; }
		}
	}

	public class ViewGroup : View
	{
		internal readonly List<View> m_Children = new List<View>();

		public ViewGroup(Context context) : base(context) { }

		public void AddView(View child)
		{
			// Android throws when the child already has a parent. Here the child is simply
			// re-parented and can end up in two child lists.
			child.Parent = this;
			m_Children.Add(child);
		}

		internal override View Find(int i_Id)
		{
			View l_Found = base.Find(i_Id);
			foreach(View l_Child in m_Children)
			{
				l_Found = l_Found ?? l_Child.Find(i_Id);
			}
			return l_Found;
		}
	}
}

namespace Android.Views.InputMethods
{
	[Flags]
	public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

	public class InputMethodManager : Java.Lang.Object
	{
		private readonly Device m_Device;

		internal InputMethodManager(Device i_Device)
		{
			m_Device = i_Device;
		}

		public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
		{
			m_Device.Print("keyboard hidden");
			return true;
		}
	}
}

namespace Android.Widget
{
	using Android.Graphics;
	using Android.Views;

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }
	}

	public class TextView : View
	{
		public TextView(Context context) : base(context)
		{
			Text = "";
		}

		public string Text { get; set; }
		internal Color? m_TextColor;

		public Java.Lang.ICharSequence TextFormatted
		{
			get { return new Android.Text.SpannableString(Text); }
			set { Text = value.ToString(); }
		}

		public void SetTextColor(Color color)
		{
			m_TextColor = color;
		}

		public event EventHandler<EditorActionEventArgs> EditorAction;

		internal void OnEditorAction()
		{
			if(EditorAction != null)
			{
				EditorAction(this, new EditorActionEventArgs());
			}
		}

		public class EditorActionEventArgs : EventArgs
		{
			public bool Handled { get; set; }
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { }
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { }
	}

	public class CompoundButton : Button
	{
		private bool m_Checked;

		public CompoundButton(Context context) : base(context) { }

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		/// <summary>
		/// As on Android, CheckedChange is raised only when the state changes.
		/// </summary>
		public bool Checked
		{
			get { return m_Checked; }
			set
			{
				if(m_Checked != value)
				{
					m_Checked = value;
					if(CheckedChange != null)
					{
						CheckedChange(this, new CheckedChangeEventArgs(value));
					}
				}
			}
		}

		public override bool PerformClick()
		{
			Checked = !Checked;
			return base.PerformClick();
		}

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked)
			{
				IsChecked = isChecked;
			}

			public bool IsChecked { get; private set; }
		}
	}

	public class ToggleButton : CompoundButton
	{
		public ToggleButton(Context context) : base(context) { }
	}

	public interface IListAdapter
	{
		int Count { get; }
		View GetView(int position, View convertView, ViewGroup parent);
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
	{
		public abstract int Count { get; }
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int position] { get; }
	}

	public abstract class AdapterView : ViewGroup
	{
		protected AdapterView(Context context) : base(context) { }

		public event EventHandler<ItemClickEventArgs> ItemClick;

		internal void PerformItemClick(int i_Position)
		{
			if(ItemClick != null)
			{
				ItemClick(this, new ItemClickEventArgs(this, i_Position));
			}
		}

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, int position)
			{
				Parent = parent;
				Position = position;
				Id = position;
			}

			public AdapterView Parent { get; private set; }
			public int Position { get; private set; }
			public long Id { get; private set; }
		}
	}

	public class ListView : AdapterView
	{
		public ListView(Context context) : base(context) { }

		public IListAdapter Adapter { get; set; }
	}
}

namespace Android.Text
{
	public enum SpanTypes { ExclusiveExclusive = 33 }

	public class SpannableString : Java.Lang.Object, Java.Lang.ICharSequence
	{
		private readonly string m_Text;

		public SpannableString(string source)
		{
			m_Text = source ?? "";
		}

		/// <summary>
		/// Spans are dropped, so the text keeps no underline or other style, unlike Android.
		/// </summary>
		public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) { }

		public int Length()
		{
			return m_Text.Length;
		}

		public override string ToString()
		{
			return m_Text;
		}
	}
}

namespace Android.Text.Style
{
	public class UnderlineSpan : Java.Lang.Object
	{
	}
}

namespace Android.Graphics
{
	public struct Color
	{
		public Color(int r, int g, int b, int a)
		{
			R = (byte)r;
			G = (byte)g;
			B = (byte)b;
			A = (byte)a;
		}

		public byte R { get; private set; }
		public byte G { get; private set; }
		public byte B { get; private set; }
		public byte A { get; private set; }
	}
}
