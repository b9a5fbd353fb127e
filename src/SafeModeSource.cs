namespace Launcher
{
	/// <summary>
	/// Represent the source of the safemode
	/// </summary>
	public enum SafeModeSource
	{
		/// <summary>
		/// No option is trigger
		/// </summary>
		None = 0,
		/// <summary>
		/// Triggered by the game
		/// </summary>
		Game = 1,
		/// <summary>
		/// Triggered by the launcher
		/// </summary>
		Launcher = 2
	}
}
