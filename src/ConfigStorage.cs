namespace Launcher
{
	/// <summary>
	/// Represent the type of storage for the config file
	/// </summary>
	public enum ConfigStorage
	{
		/// <summary>
		/// It will load from the default source.
		/// </summary>
		Default = 0,
		/// <summary>
		/// It will load from the local path or.
		/// </summary>
		Local = 1,
		/// <summary>
		/// It will load from the User file.
		/// </summary>
		User = 2,
		/// <summary>
		/// It will not be stored for now.
		/// </summary>
		NoStore = 3,
		/// <summary>
		/// It will load every variable, whatever its storage.
		/// </summary>
		All = 4
	}
}
