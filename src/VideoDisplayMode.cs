/*
 * Declares P/Invoke entry points that read width and height as plain integers from a native
 * display-mode pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Launcher
{
	public static class VideoDisplayMode
	{
		[DllImport( "riftbreaker_dll_win_release.dll" )]
		public static extern int GetVideoModeWidth( IntPtr ptr );

		[DllImport( "riftbreaker_dll_win_release.dll" )]
		public static extern int GetVideoModeHeight( IntPtr ptr );
	}
}
