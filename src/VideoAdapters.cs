/*
 * Declares P/Invoke entry points that work on a native context pointer. There are calls to create
 * and destroy the context, to select adapters for a render system passed as an ANSI string, and to
 * count adapters and fetch one by index. Nothing here checks or frees the returned pointers.
 */
using System;
using System.Runtime.InteropServices;

namespace Launcher
{
	public static class VideoAdapters
	{
		[DllImport( "riftbreaker_dll_win_release.dll" )]
		public static extern IntPtr CreateVideoAdapterContext();
		[DllImport( "riftbreaker_dll_win_release.dll" )]
		public static extern void DestroyVideoAdapterContext( IntPtr context );
		[DllImport( "riftbreaker_dll_win_release.dll" )]
		public static extern IntPtr GetVideoAdaptersForRenderSystem( IntPtr context, [MarshalAs( UnmanagedType.LPStr )] string renderSystem );
		[DllImport( "riftbreaker_dll_win_release.dll" )]
		public static extern int GetVideoAdaptersCount( IntPtr context );
		[DllImport( "riftbreaker_dll_win_release.dll" )]
		public static extern IntPtr GetVideoAdapter( IntPtr context, int index );
	}

}
