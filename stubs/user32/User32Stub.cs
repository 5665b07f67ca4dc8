// Stand-in for Windows' user32.dll under Mono, not Windows' code: libuser32.so (user32.c) forwards
// each call that the library's NativeMethods makes to the method of the same name here, with its
// parameters unmarshalled (strings and buffers are UTF-8 char pointers, ref structs are pointers).
// The work is done on Mono's own Windows Forms controls: a window handle is a Control's Handle.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

public static class User32Stub
{
	private delegate bool EnumChildProc(IntPtr hWnd, IntPtr lParam);

	// Win32 command IDs by button text, less one: IDOK = 1 ... IDNO = 7.
	private static readonly string[] CommandIds = { "OK", "Cancel", "Abort", "Retry", "Ignore", "Yes", "No" };

	public static IntPtr FindWindow(IntPtr className, IntPtr windowName)
	{
		string title = Marshal.PtrToStringAnsi(windowName);
		foreach (Form form in Application.OpenForms)
			if (form.Text == title)
				return form.Handle;
		return IntPtr.Zero;
	}

	public static int EnumChildWindows(IntPtr parent, IntPtr proc, IntPtr param)
	{
		Delegate callback = Marshal.GetDelegateForFunctionPointer(proc, typeof(EnumChildProc));
		foreach (Control child in Control.FromHandle(parent).Controls)
			if (!(bool)callback.DynamicInvoke(child.Handle, param) || EnumChildWindows(child.Handle, proc, param) == 0)
				return 0;
		return 1;
	}

	public static int GetClassName(IntPtr hWnd, IntPtr buffer, int max)
	{
		Control control = Control.FromHandle(hWnd);
		return Fill(buffer, max, control is Button ? "Button" : control.GetType().Name);
	}

	public static int GetWindowText(IntPtr hWnd, IntPtr buffer, int max)
	{
		return Fill(buffer, max, Control.FromHandle(hWnd).Text);
	}

	public static int GetWindowRect(IntPtr hWnd, IntPtr rect)
	{
		Control control = Control.FromHandle(hWnd);
		WriteRect(rect, control.Parent == null ? control.Bounds : control.Parent.RectangleToScreen(control.Bounds));
		return 1;
	}

	public static int GetClientRect(IntPtr hWnd, IntPtr rect)
	{
		WriteRect(rect, Control.FromHandle(hWnd).ClientRectangle);
		return 1;
	}

	public static int ScreenToClient(IntPtr hWnd, IntPtr point)
	{
		Point p = Control.FromHandle(hWnd).PointToClient(new Point(Marshal.ReadInt32(point), Marshal.ReadInt32(point, 4)));
		Marshal.WriteInt32(point, p.X);
		Marshal.WriteInt32(point, 4, p.Y);
		return 1;
	}

	public static int SetWindowPos(IntPtr hWnd, IntPtr after, int x, int y, int cx, int cy, int flags)
	{
		Control control = Control.FromHandle(hWnd);
		if ((flags & 0x2) == 0) // SWP_NOMOVE
			control.Location = new Point(x, y);
		if ((flags & 0x1) == 0) // SWP_NOSIZE
			control.Size = new Size(cx, cy);
		return 1;
	}

	public static IntPtr SetParent(IntPtr child, IntPtr parent)
	{
		Control control = Control.FromHandle(child);
		Control old = control.Parent;
		control.Parent = Control.FromHandle(parent);
		return old == null ? IntPtr.Zero : old.Handle;
	}

	public static int GetWindowLong(IntPtr hWnd, int index)
	{
		Control control = Control.FromHandle(hWnd);
		if (index == -12) // GWL_ID
			return Array.IndexOf(CommandIds, control.Text.Replace("&", "")) + 1;
		// GWL_STYLE: WS_CHILD, WS_VISIBLE and WS_DISABLED as the control's state gives them.
		return (control.Parent != null ? 0x40000000 : 0) | (control.Visible ? 0x10000000 : 0) | (control.Enabled ? 0 : 0x08000000);
	}

	public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
	{
		// WM_COMMAND from a button: lParam is the button pressed.
		if (msg == 0x0111)
			((Button)Control.FromHandle(lParam)).PerformClick();
		return IntPtr.Zero;
	}

	private static int Fill(IntPtr buffer, int max, string text)
	{
		byte[] bytes = Encoding.UTF8.GetBytes(text);
		int length = Math.Min(bytes.Length, max - 1);
		Marshal.Copy(bytes, 0, buffer, length);
		Marshal.WriteByte(buffer, length, 0);
		return length;
	}

	private static void WriteRect(IntPtr rect, Rectangle r)
	{
		Marshal.Copy(new[] { r.Left, r.Top, r.Right, r.Bottom }, 0, rect, 4);
	}
}
