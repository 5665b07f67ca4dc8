/*
 * Declares the user32 functions, structs and constants needed to work on another window's
 * controls, plus a helper that packs two 16-bit values into a WPARAM. The set covers finding a
 * top-level window by class or title, walking its child windows, reading their class name, text,
 * ID and style, measuring and moving them, reparenting them, and sending them messages such as
 * WM_COMMAND. With CharSet.Auto, the string functions bind to their Unicode forms on Windows
 * NT-based systems.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace Welranix.Windows.Forms
{
	/// <summary>
	/// The user32 calls and Win32 types that MessageBox uses to reach into the shown message box.
	/// </summary>
	internal static class NativeMethods
	{
		/// <summary>
		/// Returns true to keep the enumeration going and false to stop it; the delegate passed in
		/// must stay referenced until EnumChildWindows returns.
		/// </summary>
		public delegate bool EnumChildProc(IntPtr hWnd, IntPtr lParam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool EnumChildWindows(IntPtr hWndParent, EnumChildProc lpEnumFunc, IntPtr lParam);

		/// <summary>
		/// Fills a StringBuilder whose capacity is nMaxCount, counting the terminating nul, and
		/// returns the number of characters copied, or 0 on failure.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool GetWindowRect(IntPtr hWnd, ref RECT lpRect);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool GetClientRect(IntPtr hWnd, ref RECT lpRect);

		/// <summary>
		/// Converts a screen point in place, such as a corner from GetWindowRect, into coordinates
		/// relative to hWnd's client area.
		/// </summary>
		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool ScreenToClient(IntPtr hWnd, ref POINT lpPoint);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);

		[DllImport("user32.dll")]
		public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// Puts low in bits 0 to 15 and high in the bits above; for example, low 1 and high 2 give
		/// 0x00020001, which is the WM_COMMAND layout of control ID and notification code.
		/// </summary>
		public static IntPtr MakeWParam(int low, int high)
		{
			return new IntPtr((high << 16) | (low & 0xFFFF));
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;

			/// <summary>
			/// Width and height come from the edges; left 10 and right 110 give a width of 100.
			/// </summary>
			public Size Size
			{
				get { return new Size(right - left, bottom - top); }
			}
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct POINT
		{
			public int x;
			public int y;
		}

		/// <summary>
		/// The flags combine with OR; 5 (SWP_NOSIZE and SWP_NOZORDER) moves a window but keeps its
		/// size and its stacking order.
		/// </summary>
		public enum SetWindowPosFlags
		{
			SWP_NOSIZE = 0x0001,
			SWP_NOMOVE = 0x0002,
			SWP_NOZORDER = 0x0004
		}

		public enum WindowMessage
		{
			WM_COMMAND = 0x0111
		}

		public enum WindowLongHandle
		{
			GWL_STYLE = -16,
			GWL_ID = -12
		}

		public enum StaticControlStyles
		{
			SS_ICON = 0x0003
		}
	}
}
