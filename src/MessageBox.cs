/*
 * Wraps the standard WinForms message box to add a countdown that presses the default button when
 * time runs out, and an optional checkbox placed inside the native dialog. ShowDialog starts a
 * WinForms timer before the blocking Show call, and that timer keeps ticking in the modal loop
 * while the box is open. On the first tick that finds the box by its title, timer1_Tick stops the
 * timer and calls DecorateMessageBox. DecorateMessageBox lists the dialog's child windows, moves
 * its buttons down, puts the checkbox and countdown label inside the dialog and makes the window
 * taller. Later ticks, one per second, update the label and send the default button's command once
 * Timeout seconds have passed. The seconds counter, the child list and the timer are shared
 * between these steps.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Text;
using Welranix.Windows.Properties;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Welranix.Windows.Forms
{
	[Description("An enhanced message box.")]
	[ToolboxBitmap(typeof(MessageBox), "Resources.MessageBox.bmp")]
	public class MessageBox : System.ComponentModel.Component
	{
		/// <summary>
		/// Used first to poll quickly for the native window, then switched to a one-second
		/// countdown.
		/// </summary>
		private Timer timer1;
		/// <summary>
		/// Created without a parent; DecorateMessageBox later makes its handle a child of the
		/// native dialog.
		/// </summary>
		private CheckBox checkBox;
		private Label label;
		private MessageBoxButtons buttons = MessageBoxButtons.OK;
		private MessageBoxIcon icon = MessageBoxIcon.None;
		private MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1;
		private const int CheckBoxVerticalSpace = 10;
		/// <summary>
		/// Created on the first decoration and cleared on each later one; the final tick reads it
		/// to find the default button.
		/// </summary>
		private MessageBoxChildCollection childWindowList;
		/// <summary>
		/// -1 means the dialog has not been found or decorated yet; after that it counts elapsed
		/// whole seconds.
		/// </summary>
		private int seconds;
		private string message;
		private string caption;
		/// <summary>
		/// When null, ShowDialog calls the Show overload that takes no options.
		/// </summary>
		private MessageBoxOptions? options;
		private int timeout;
		private bool displayTimeout = true;
		private string timeoutTextFormat;
		private bool checkBoxEnabled;
		private string checkBoxText;
		private bool isTimedOut;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public MessageBox()
		{
			InitializeComponent();

			InitializeInstance();
		}

		/// <summary>
		/// Adding to the container lets the container dispose this component.
		/// </summary>
		public MessageBox(System.ComponentModel.IContainer container)
		{
			container.Add(this);
			InitializeComponent();

			InitializeInstance();
		}

		[Description("The text to display in the message box.")]
		[Category("Behavior")]
		[Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
		public string Message
		{
			get { return message; }
			set { message = value; }
		}

		[Description("The text to display in the title bar of the message box.")]
		[Category("Behavior")]
		public string Caption
		{
			get { return caption; }
			set { caption = value; }
		}

		[Description("Specifies which buttons to display in the message box. ")]
		[Category("Behavior")]
		[DefaultValue(typeof (MessageBoxButtons), "OK")]
		public MessageBoxButtons Buttons
		{
			get { return buttons; }
			set { buttons = value; }
		}

		[DefaultValue(typeof (MessageBoxIcon), "None")]
		[Category("Behavior")]
		[Description("Specifies which icon to display in the message box.")]
		public MessageBoxIcon Icon
		{
			get { return icon; }
			set { icon = value; }
		}

		[Description("Specifies which button is the default button in the message box.")]
		[Category("Behavior")]
		[DefaultValue(typeof (MessageBoxDefaultButton), "Button1")]
		public MessageBoxDefaultButton DefaultButton
		{
			get { return defaultButton; }
			set { defaultButton = value; }
		}

		[Category("Behavior")]
		[Description("Specifies which display and association options will be used for the message box. ")]
		public MessageBoxOptions? Options
		{
			get { return options; }
			set { options = value; }
		}

		[DefaultValue(false)]
		[Category("CheckBox")]
		[Description("Specifies whether the CheckBox checked.")]
		public bool Checked
		{
			// Reads and writes the control itself, so a value set before ShowDialog is shown, and
			// the user's choice can be read after the dialog closes.
			get { return checkBox.Checked; }
			set { checkBox.Checked = value; }
		}

		[Description("Specifies the amount of seconds that the message box appears. Set it to 0 to disable the function.")]
		[DefaultValue(0)]
		[Category("Timeout")]
		public int Timeout
		{
			get { return timeout; }
			set
			{
				// Zero is allowed and turns off the countdown through TimeoutEnabled.
				if (value < 0) throw new ArgumentOutOfRangeException("Timeout", "Timeout cannot be less than 0.");
				timeout = value;
			}
		}

		[Description("Indicate the message box to display a countdown message.")]
		[Category("Timeout")]
		[DefaultValue(true)]
		public bool DisplayTimeout
		{
			get { return displayTimeout; }
			set { displayTimeout = value; }
		}

		[Description("Specifies the countdown message format. The format should only contains one argument.")]
		[Category("Timeout")]
		[DefaultValue((string)null)]
		public string TimeoutTextFormat
		{
			get { return timeoutTextFormat; }
			set
			{
				// Checks the new value by formatting it with a single argument. On FormatException
				// the old value is restored and the error rethrown. For example, "{0} s" with 5
				// gives "5 s", while "{1}" throws and is rejected.
				string oldvalue = timeoutTextFormat;
				timeoutTextFormat = value;

				try
				{
					GetFormattedCountdownText(0, true);
				}
				catch (FormatException)
				{
					timeoutTextFormat = oldvalue;
					throw;
				}
			}
		}

		[DefaultValue(false)]
		[Description("Indicates the message box to display a CheckBox control.")]
		[Category("CheckBox")]
		public bool CheckBoxEnabled
		{
			get { return checkBoxEnabled; }
			set { checkBoxEnabled = value; }
		}

		[Description("Specifies the text of the CheckBox control.")]
		[Category("CheckBox")]
		public string CheckBoxText
		{
			get { return checkBoxText; }
			set { checkBoxText = value; }
		}


		private void InitializeInstance()
		{
			// Matches the checkbox font to the system font used by native message boxes.
			checkBox.Font = SystemFonts.MessageBoxFont;
		}

		private string GetFormattedCountdownText(int remaining, bool throwError)
		{
			string format = timeoutTextFormat;
			// A null or empty format falls back to the resource format.
			if (string.IsNullOrEmpty(format)) format = Resources.MessageBox_TimeoutTextFormat;

			string text;
			try
			{
				text = string.Format(format, remaining);
			}
			catch (FormatException ex)
			{
				// The setter passes true so that it can reject the format; the timer passes false
				// and gets the resource text instead of an exception.
				if (throwError) throw ex;
				text = string.Format(Resources.MessageBox_TimeoutTextFormat);
			}

			return text;
		}

		/// <summary>
		/// Show and the FindWindow lookup in timer1_Tick both use this title, so the two must stay
		/// the same. An empty caption becomes the icon's enum name, such as "Warning", or the
		/// resource default when there is no icon.
		/// </summary>
		private string GetCaption()
		{
			string title = caption;
			if (string.IsNullOrEmpty(title))
			{
				if (icon != MessageBoxIcon.None)
					title = icon.ToString();
				else
					title = Resources.MessageBox_Caption;
			}
			return title;
		}

		public DialogResult ShowDialog()
		{
			return ShowDialog(null);
		}

		public DialogResult ShowDialog(IWin32Window owner)
		{
			// create the message box window

			DialogResult result;
			// Set timer
			string title = GetCaption();
			// Tells the first tick that the dialog still needs decorating.
			seconds = -1;
			timer1.Interval = CheckBoxVerticalSpace;
			// Must start before Show, which blocks until the box closes; the ticks run inside its
			// modal loop.
			timer1.Start();
			// Reset so that a reused component does not keep the previous call's timeout flag.
			IsTimedOut = false;

			if (Options != null)
			{
				if ((Options.Value & (MessageBoxOptions.ServiceNotification | MessageBoxOptions.DefaultDesktopOnly)) > 0)
				{
					// Windows.Forms throws an error if an owner
					// is given together with these options.
					owner = null;
				}

				// When a timeout sends the default button's command, that button's result comes
				// back from here.
				result = System.Windows.Forms.MessageBox.Show(owner, Message, title, Buttons, Icon, DefaultButton, Options.Value);
			}
			else
			{
				result = System.Windows.Forms.MessageBox.Show(owner, Message, title, Buttons, Icon, DefaultButton);
			}

			return result;
		}

		private void timer1_Tick(object sender, System.EventArgs e)
		{
			Timer t = (Timer) sender;
			// A null class name makes FindWindow match a top-level window of any class that has
			// this title.
			IntPtr hWndMsgBox = NativeMethods.FindWindow(null, GetCaption());
			if (hWndMsgBox != IntPtr.Zero)
			{
				// First find: decorate the dialog once. With no timeout the timer stays stopped;
				// otherwise it restarts at one-second steps.
				if (seconds == -1)
				{
					t.Stop();
					DecorateMessageBox(hWndMsgBox);
					if (!TimeoutEnabled)
						return;
					else
					{
						t.Interval = 1000;
						t.Start();
					}
				}
				// The pre-increment takes seconds from -1 to 0 at decoration, so the label first
				// shows the full Timeout. With Timeout 5 it shows 5, 4, 3, 2, 1, 0 and fires on
				// the tick where seconds reaches 5.
				string text = GetFormattedCountdownText(Timeout - ++seconds, false);
				if (label != null) label.Text = text;

				if (seconds >= Timeout)
				{
					// Set IsTimedOut indicate whether time out.
					IsTimedOut = true;

					// Chosen by the button's position in enumeration order, not by dialog result.
					MessageBoxChild button = childWindowList.GetButton(defaultButton);

					// Imitates a click: the control ID goes in the low word of wParam and the
					// button handle in lParam.
					NativeMethods.SendMessage(hWndMsgBox, (int)NativeMethods.WindowMessage.WM_COMMAND, NativeMethods.MakeWParam(button.Id, 0), button.Handle);
					t.Stop();
				}
			}
			else
			{
				// Any tick that cannot find the window stops the timer, including after the box
				// has closed.
				t.Stop();
			}
		}

		private void DecorateMessageBox(IntPtr hWndMsgBox)
		{
			int height, top;
			NativeMethods.RECT rc;
			NativeMethods.POINT point;

			if (childWindowList == null)
				childWindowList = new MessageBoxChildCollection();
			else
				childWindowList.Clear();

			// EnumChildren is called once per child and sorts each one into buttons, text or icon.
			NativeMethods.EnumChildWindows(hWndMsgBox, EnumChildren, IntPtr.Zero);

			if (childWindowList.Count > 0)
			{
				// reset the top height
				top = 0;
				rc = new NativeMethods.RECT();
				point = new NativeMethods.POINT();

				if (CheckBoxEnabled)
				{
					// reposition the buttons
					foreach (MessageBoxChild child in childWindowList.Buttons)
					{
						// Child rectangles are screen coordinates, so they are turned into dialog
						// client coordinates before SetWindowPos moves each button down by the
						// checkbox height plus the gap. SWP_NOSIZE keeps the button's size.
						point.x = child.Rectangle.left;
						point.y = child.Rectangle.top;
						NativeMethods.ScreenToClient(hWndMsgBox, ref point);
						NativeMethods.SetWindowPos(child.Handle, IntPtr.Zero, point.x, point.y + CheckBoxVerticalSpace + checkBox.Height, child.Rectangle.Size.Width, child.Rectangle.Size.Height, (int)NativeMethods.SetWindowPosFlags.SWP_NOSIZE | (int)NativeMethods.SetWindowPosFlags.SWP_NOZORDER);
					}

					// set checkbox control
					top += checkBox.Height + CheckBoxVerticalSpace;
					if (string.IsNullOrEmpty(checkBoxText))
						checkBox.Text = Resources.MessageBox_CheckBoxText;
					else
						checkBox.Text = checkBoxText;
					// point still holds the last button's original client position, so the
					// checkbox takes the row the buttons left. For example, a button at y=80 with
					// a 24-pixel checkbox moves to 114, and the checkbox goes at 80.
					height = point.y;
					if (childWindowList.Text != null)
					{
						NativeMethods.GetWindowRect(childWindowList.Text.Handle, ref rc);
						point.x = rc.left;
						point.y = rc.top;
						NativeMethods.ScreenToClient(hWndMsgBox, ref point);
						// point.y is reused here to carry the text control's width, which becomes
						// the checkbox width below.
						point.y = rc.Size.Width;
					}
					else
					{
						// Without a text control, fixed values are used for x and the width.
						point.x = 20;
						point.y = 300;
					}
					// Makes the WinForms control a child of the native dialog so that it draws
					// inside it.
					NativeMethods.SetParent(checkBox.Handle, hWndMsgBox);
					checkBox.Location = new System.Drawing.Point(point.x, height);
					checkBox.Width = point.y;
				}

				if (DisplayTimeout && TimeoutEnabled)
				{
					// place label text at the bottom of the message box
					label.Visible = true;
					label.Font = SystemFonts.MessageBoxFont;
					NativeMethods.SetParent(label.Handle, hWndMsgBox);
					NativeMethods.GetClientRect(hWndMsgBox, ref rc);
					// Places the label below the current client area, after any space already
					// taken by the checkbox.
					label.Top = rc.bottom + top;
					label.Width = rc.right;
					top += label.Height;
				}

				if (top > 0)
				{
					// resize message box
					NativeMethods.GetWindowRect(hWndMsgBox, ref rc);
					// Makes the window taller by the total extra space; SWP_NOMOVE keeps its
					// position.
					NativeMethods.SetWindowPos(hWndMsgBox, IntPtr.Zero, rc.left, rc.top, rc.Size.Width, rc.Size.Height + top, (int)NativeMethods.SetWindowPosFlags.SWP_NOZORDER | (int)NativeMethods.SetWindowPosFlags.SWP_NOMOVE);
				}
			}
		}

		/// <summary>
		/// Callback for EnumChildWindows that records each child's class, text, screen rectangle,
		/// style and control ID; returning true continues the enumeration.
		/// </summary>
		private bool EnumChildren(IntPtr hWnd, IntPtr param)
		{
			StringBuilder className = new StringBuilder(1024);
			StringBuilder windowText = new StringBuilder(1024);
			NativeMethods.RECT lpRect = new NativeMethods.RECT();
			NativeMethods.GetClassName(hWnd, className, 1024);
			NativeMethods.GetWindowText(hWnd, windowText, 1024);
			NativeMethods.GetWindowRect(hWnd, ref lpRect);
			int style = NativeMethods.GetWindowLong(hWnd, (int)NativeMethods.WindowLongHandle.GWL_STYLE);
			int id = NativeMethods.GetWindowLong(hWnd, (int)NativeMethods.WindowLongHandle.GWL_ID);

			childWindowList.Add(new MessageBoxChild(hWnd, className.ToString(), windowText.ToString(), lpRect, style, id));
			return true;
		}

		[Browsable(false)]
		public bool IsTimedOut
		{
			get { return isTimedOut; }
			set { isTimedOut = value; }
		}

		private bool TimeoutEnabled
		{
			get { return timeout > 0; }
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Disposing components disposes the timer, which InitializeComponent registered there.
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();

			this.timer1 = new System.Windows.Forms.Timer( this.components );
			this.checkBox = new System.Windows.Forms.CheckBox();
			this.label = new System.Windows.Forms.Label();

			this.timer1.Tick += new System.EventHandler( this.timer1_Tick );

			this.checkBox.AutoSize = true;
			this.checkBox.Location = new System.Drawing.Point( 0, 0 );
			this.checkBox.Name = "checkBox";
			this.checkBox.Size = new System.Drawing.Size( 104, 24 );
			this.checkBox.TabIndex = 0;
			this.checkBox.Text = "checkBox1";
			this.checkBox.UseVisualStyleBackColor = true;

			this.label.AutoSize = true;
			this.label.Location = new System.Drawing.Point( 0, 0 );
			this.label.Name = "label";
			this.label.Size = new System.Drawing.Size( 100, 23 );
			this.label.TabIndex = 0;
			this.label.Text = "label1";
		}

		/// <summary>
		/// Keeps every child in the base list, plus separate references to the icon, the text and
		/// the buttons. Add, Remove and Clear hide List's members, so calls made through a
		/// List&lt;MessageBoxChild&gt; reference skip these references.
		/// </summary>
		private class MessageBoxChildCollection : List<MessageBoxChild>
		{
			private MessageBoxChild icon;
			private MessageBoxChild text;
			private List<MessageBoxChild> buttons;

			public MessageBoxChildCollection()
			{
				buttons = new List<MessageBoxChild>(4);
			}

			public new void Add(MessageBoxChild child)
			{
				// The class name is compared without case; children of other classes go only into
				// the base list.
				switch (child.ClassName.ToUpper())
				{
					case "BUTTON":
						buttons.Add(child);
						break;

					case "STATIC":
						// A static control with the SS_ICON bits is the icon and any other is the
						// text; a later static replaces an earlier one.
						if ((child.Style & (int) NativeMethods.StaticControlStyles.SS_ICON) ==
						    (int) NativeMethods.StaticControlStyles.SS_ICON)
							icon = child;
						else
							text = child;
						break;
				}

				base.Add(child);
			}

			public new bool Remove(MessageBoxChild child)
			{
				// Equality is by handle, so any snapshot of the same window matches.
				if (child.Equals(icon))
					icon = null;
				else if (child.Equals(text))
					text = null;

				buttons.Remove(child);
				return base.Remove(child);
			}

			public new void Clear()
			{
				icon = null;
				text = null;
				buttons.Clear();
				base.Clear();
			}

			public MessageBoxChild Icon
			{
				get { return icon; }
			}

			public MessageBoxChild Text
			{
				get { return text; }
			}

			public List<MessageBoxChild> Buttons
			{
				get { return buttons; }
			}

			/// <summary>
			/// Maps a result to the standard Win32 dialog command IDs and looks among the buttons
			/// for that GWL_ID; returns null when the result is not mapped or no button matches.
			/// </summary>
			public MessageBoxChild GetButton(DialogResult result)
			{
				int id;

				switch (result)
				{
					case DialogResult.Abort:
						id = 3;
						break;
					case DialogResult.Cancel:
						id = 2;
						break;
					case DialogResult.Ignore:
						id = 5;
						break;
					case DialogResult.No:
						id = 7;
						break;
					case DialogResult.OK:
						id = 1;
						break;
					case DialogResult.Retry:
						id = 4;
						break;
					case DialogResult.Yes:
						id = 6;
						break;
					default:
						id = 0;
						break;
				}

				if (id > 0)
				{
					foreach (MessageBoxChild child in buttons)
					{
						if (child.Id == id)
							return child;
					}
				}

				return null;
			}

			/// <summary>
			/// Maps Button1–3 to indexes 0–2. An index past the end falls back to the first button;
			/// for example, Button3 on a two-button box gives index 0. With no buttons, buttons[0]
			/// throws.
			/// </summary>
			public MessageBoxChild GetButton(MessageBoxDefaultButton button)
			{
				int index = 0;
				if (button == MessageBoxDefaultButton.Button2)
					index = 1;
				else if (button == MessageBoxDefaultButton.Button3)
					index = 2;

				if (index >= buttons.Count)
					index = 0;

				return buttons[index];
			}
		}


		/// <summary>
		/// Snapshot taken at enumeration time; Rectangle is the screen position at that moment and
		/// is not updated when the control moves.
		/// </summary>
		private class MessageBoxChild : IWin32Window
		{
			private int id;
			private int style;
			private IntPtr handle;
			private string className;
			private string caption;
			private NativeMethods.RECT rectangle;

			public MessageBoxChild(IntPtr handle, string className, string caption, NativeMethods.RECT rect, int style,
			                       int id)
			{
				this.handle = handle;
				this.className = className;
				this.caption = caption;
				rectangle = rect;
				this.style = style;
				this.id = id;
			}

			public int Id
			{
				get { return id; }
			}

			public int Style
			{
				get { return style; }
			}

			public IntPtr Handle
			{
				get { return handle; }
			}

			public string ClassName
			{
				get { return className; }
			}

			public string Caption
			{
				get { return caption; }
			}

			public NativeMethods.RECT Rectangle
			{
				get { return rectangle; }
			}

			/// <summary>
			/// Compares by handle only, matching GetHashCode.
			/// </summary>
			public override bool Equals( object obj )
			{
				if ( obj == null || GetType() != obj.GetType())
				{
					return false;
				}
				return ((MessageBoxChild)obj).Handle == Handle;
			}

			public override int GetHashCode()
			{
				return Handle.GetHashCode();
			}

			#region IWin32Window Members

			IntPtr IWin32Window.Handle
			{
				get { return Handle; }
			}

			#endregion
		}
	}
}
