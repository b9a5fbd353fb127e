/*
 * Declares P/Invoke entry points into a native library that read properties of a video adapter
 * through an opaque pointer. Names come back as raw pointers for the caller to marshal. The bool
 * results use the default Win32 BOOL marshaling. Displays are reached by a count and an index.
 */
using System;
using System.Runtime.InteropServices;

namespace Launcher
{
	public static class VideoAdapter
	{
		[DllImport( "riftbreaker_dll_win_release.dll" )]
		public static extern IntPtr GetVideoAdapterName( IntPtr ptr );

		[DllImport( "riftbreaker_dll_win_release.dll" )]
		public static extern IntPtr GetVideoAdapterEncodedName( IntPtr ptr );

		[DllImport( "riftbreaker_dll_win_release.dll" )]
		public static extern int GetVideoAdapterIndex( IntPtr ptr );

		[DllImport( "riftbreaker_dll_win_release.dll" )]
		public static extern bool GetVideoAdapterRaytracingFlag( IntPtr ptr );

		[DllImport( "riftbreaker_dll_win_release.dll" )]
		public static extern bool GetVideoAdapterXessFlag( IntPtr ptr );

		[DllImport( "riftbreaker_dll_win_release.dll" )]
		public static extern bool GetVideoAdapterPrimaryFlag( IntPtr ptr );

		[DllImport( "riftbreaker_dll_win_release.dll" )]
		public static extern int GetVideoAdapterDisplaysCount( IntPtr ptr );

		[DllImport( "riftbreaker_dll_win_release.dll" )]
		public static extern IntPtr GetVideoAdapterDisplay( IntPtr ptr, int index );
	}
}
