/*
 * Sends commands to a window over a single message channel, using fixed message and wParam
 * constants. Each SendAdvancedMessage overload packs a command and two pointer-sized arguments
 * into a sequential struct and sends it by reference through SendMessageW. The shorter overloads
 * fill the missing arguments with IntPtr.Zero and funnel into the struct overload. Derived classes
 * supply command numbers and read the returned IntPtr as the result.
 */
using System;
using System.Runtime.InteropServices;

namespace Mery.DotNetLib
{
	public class AdvancedLib
	{
		protected const Int32 AdvancedMessage = 49151;
		protected const uint AdvancedMagicNumber = 3237998080;

		protected enum AdvancedComanndMap
		{
			StatusBar = 0,
		}

		/// <summary>
		/// Sequential layout makes the receiving window read command, wParam and lParam in declared
		/// order; the two IntPtr fields take the process's pointer size.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		protected struct AdvancedParameter
		{
			public uint command;    // コマンド
			public IntPtr wParam;   // 第3引数
			public IntPtr lParam;   // 第4引数
			public AdvancedParameter(uint command, IntPtr wParam, IntPtr lParam)
			{
				this.command = command;
				this.wParam = wParam;
				this.lParam = lParam;
			}
		}

		/// <summary>
		/// The struct goes by ref, so lParam carries a pointer to the marshaled copy; SendMessageW
		/// waits and returns the window procedure's result.
		/// </summary>
		[DllImport("User32.dll", EntryPoint = "SendMessageW", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, uint wParam, ref AdvancedParameter lParam);

		static protected IntPtr SendAdvancedMessage(IntPtr hWnd, ref AdvancedParameter lParam)
		{
			return SendMessage(hWnd, AdvancedMessage, AdvancedMagicNumber, ref lParam);
		}

		/// <summary>
		/// For example, command 2 with wParam cb and lParam 100 sends the struct {2, cb, 100}.
		/// </summary>
		static protected IntPtr SendAdvancedMessage(IntPtr hWnd, uint command, IntPtr wParam, IntPtr lParam)
		{
			AdvancedParameter param = new AdvancedParameter(command, wParam, lParam);
			return SendAdvancedMessage(hWnd, ref param);
		}

		static protected IntPtr SendAdvancedMessage(IntPtr hWnd, uint command, IntPtr wParam)
		{
			return SendAdvancedMessage(hWnd, command, wParam, IntPtr.Zero);
		}

		static protected IntPtr SendAdvancedMessage(IntPtr hWnd, uint command)
		{
			return SendAdvancedMessage(hWnd, command, IntPtr.Zero, IntPtr.Zero);
		}
	}
}
