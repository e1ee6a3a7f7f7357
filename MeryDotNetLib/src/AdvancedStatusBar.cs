/*
 * Adds panes to an editor window's status bar, sets their text and removes them, using command
 * structs sent over the base class's message channel. IsEnable asks the window whether the
 * advanced status bar is available. AddPane builds a Pane that requests a slot only when that
 * check is true and keeps the returned id; GetPane wraps an existing id without sending anything.
 * A Pane whose id is 0 or below counts as disabled: Remove then does nothing, and SetText falls
 * back to a plain status message carrying the string.
 */
using System;
using System.Runtime.InteropServices;

namespace Mery.DotNetLib
{
	public class AdvancedStatusBar : AdvancedLib
	{
		/// <summary>
		/// This message number is used only by the fallback SetText path, sent directly rather than
		/// through the advanced channel.
		/// </summary>
		private const uint SetStatusMessage = 2079;

		enum AdvancedStatusBarCommand
		{
			IsEnalbe = 1,
			AddPane = 2,
			DeletePane = 3,
			SetText = 4,
			LButtonUp = 5,
			ContextMenu = 6,
		}

		/// <summary>
		/// The layout matches AdvancedParameter except the last field, which is marshaled as a
		/// pointer to a null-terminated UTF-16 copy of the string that lives only for the call.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct StatusBarText
		{
			public uint command;    // コマンド
			public IntPtr wParam;   // 第3引数
			[MarshalAs(UnmanagedType.LPWStr)]
			public string text;     // 第4引数
			public StatusBarText(uint command, IntPtr wParam, string text)
			{
				this.command = command;
				this.wParam = wParam;
				this.text = text;
			}
		}

		[DllImport("User32.dll", EntryPoint = "SendMessageW", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, uint wParam, ref StatusBarText lParam);

		/// <summary>
		/// This overload sends the string itself as lParam with a pointer-sized wParam, with no
		/// command struct.
		/// </summary>
		[DllImport("User32.dll", EntryPoint = "SendMessageW", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, string lParam);

		public static bool IsEnable(IntPtr editorHandle)
		{
			return SendAdvancedMessage(editorHandle, (uint)AdvancedStatusBarCommand.IsEnalbe) != IntPtr.Zero;
		}

		public static Pane AddPane(IntPtr editorHandle, IntPtr callbackFunction, int width)
		{
			return new Pane(editorHandle, callbackFunction, width);
		}

		public static Pane AddPane(IntPtr editorHandle, int width)
		{
			return new Pane(editorHandle, IntPtr.Zero, width);
		}

		public static Pane GetPane(IntPtr editorHandle, int paneID)
		{
			return new Pane(editorHandle, paneID);
		}

		public class Pane
		{
			private IntPtr editorHandle;

			public int PaneID { get; private set; }

			public bool Enable
			{
				get
				{
					// Id 0 means both "never created" and "removed"; negative ids are treated as
					// disabled too.
					return 0 < PaneID;
				}
			}

			internal Pane(IntPtr editorHandle, IntPtr callbackFunction, int width)
			{
				this.editorHandle = editorHandle;

				// If IsEnable is false the id stays 0, so the pane starts disabled and SetText
				// uses the fallback.
				PaneID = 0;
				if (AdvancedStatusBar.IsEnable(editorHandle))
				{
					// The window's reply becomes the id; the width travels as lParam, e.g. width
					// 120 is sent as (IntPtr)120.
					PaneID = (int)SendAdvancedMessage(editorHandle, (uint)AdvancedStatusBarCommand.AddPane, callbackFunction, (IntPtr)width);
				}
			}

			/// <summary>
			/// No message is sent and the id is not checked; the id alone decides Enable.
			/// </summary>
			internal Pane(IntPtr editorHandle, int paneID)
			{
				this.editorHandle = editorHandle;

				PaneID = paneID;
			}

			public void Remove()
			{
				if(Enable)
				{
					SendAdvancedMessage(editorHandle, (uint)AdvancedStatusBarCommand.DeletePane, (IntPtr)PaneID);
					// Resetting to 0 makes a second Remove a no-op and sends later SetText calls
					// down the fallback path.
					PaneID = 0;
				}
			}

			public void SetText(string text)
			{
				if (Enable)
				{
					StatusBarText param = new StatusBarText((uint)AdvancedStatusBarCommand.SetText, (IntPtr)PaneID, text);
					SendMessage(editorHandle, AdvancedMessage, AdvancedMagicNumber, ref param);
				}
				else
				{
					SendMessage(editorHandle, SetStatusMessage, IntPtr.Zero, text);
				}
			}
		}
	}
}
