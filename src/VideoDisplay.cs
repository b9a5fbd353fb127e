/*
 * Declares P/Invoke entry points that read a native display handle: its display and monitor names
 * as raw pointers and a primary flag. They also return its default mode and its modes, counted and
 * fetched by index.
 */
using System;
using System.Runtime.InteropServices;

namespace Launcher
{
	public static class VideoDisplay
	{
		[DllImport( "riftbreaker_dll_win_release.dll" )]
		public static extern IntPtr GetVideoDisplayName( IntPtr ptr );

		[DllImport( "riftbreaker_dll_win_release.dll" )]
		public static extern IntPtr GetVideoMonitorName( IntPtr ptr );

		[DllImport( "riftbreaker_dll_win_release.dll" )]
		public static extern bool GetVideoDisplayPrimaryFlag( IntPtr ptr );

		[DllImport( "riftbreaker_dll_win_release.dll" )]
		public static extern IntPtr GetVideoDisplayDefaultMode( IntPtr ptr );

		[DllImport( "riftbreaker_dll_win_release.dll" )]
		public static extern int GetVideoDisplayModesCount( IntPtr ptr );

		[DllImport( "riftbreaker_dll_win_release.dll" )]
		public static extern IntPtr GetVideoDisplayMode( IntPtr ptr, int index );
	}
}
