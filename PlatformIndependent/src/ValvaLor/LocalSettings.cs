namespace ValvaLor
{
	/// <summary>
	/// Encapsulates methods relative to saving data locally.  These methods allow for storing strings, integers and floating-point numbers.
	/// Additionally, setting keys can be checked for and removed as needed.
	/// </summary>
	public abstract class LocalSettings
	{
		#region Core Methods

		/// <summary>
		/// Indicates whether or not a given key is available in the local settings.
		/// </summary>
		/// <param name="key">The key name.</param>
		/// <returns><c>true</c>, if the specified key exists, <c>false</c> otherwise.</returns>
		public abstract bool HasKey(string key);

		/// <summary>
		/// Deletes the key / value pair stored at the given key name, if it does exist.
		/// </summary>
		/// <param name="key">The key name.</param>
		public abstract void DeleteKey(string key);

		/// <summary>
		/// Stores a given string value at the specified key name.
		/// </summary>
		/// <param name="key">The key name.</param>
		/// <param name="value">The string to store.</param>
		public abstract void SetString(string key, string value);

		/// <summary>
		/// Stores a given integer value at the specified key name.
		/// </summary>
		/// <param name="key">The key name.</param>
		/// <param name="value">The integer to store.</param>
		public abstract void SetInt(string key, int value);

		/// <summary>
		/// Stores a given floating-point number at the specified key name.
		/// </summary>
		/// <param name="key">The key name.</param>
		/// <param name="value">The floating-point number to store.</param>
		public abstract void SetFloat(string key, float value);

		/// <summary>
		/// Retrieves the stored string for the given key name.
		/// </summary>
		/// <param name="key">The key name.</param>
		/// <returns>The string located at the key name, or null.</returns>
		public abstract string GetString(string key);

		/// <summary>
		/// Retrieves the stored string for the given key name.
		/// </summary>
		/// <param name="key">The key name.</param>
		/// <param name="defaultValue">The default value to return if the key was not found.</param>
		/// <returns>The string located at the key name, or the default value.</returns>
		public abstract string GetString(string key, string defaultValue);

		/// <summary>
		/// Retrieves the stored integer for the given key name.
		/// </summary>
		/// <param name="key">The key name.</param>
		/// <returns>The integer located at the key name, or 0.</returns>
		public abstract int GetInt(string key);

		/// <summary>
		/// Retrieves the stored integer for the given key name.
		/// </summary>
		/// <param name="key">The key name.</param>
		/// <param name="defaultValue">The default value to return if the key was not found.</param>
		/// <returns>The integer located at the key name, or the default value.</returns>
		public abstract int GetInt(string key, int defaultValue);

		/// <summary>
		/// Retrieves the stored floating-point number for the given key name.
		/// </summary>
		/// <param name="key">The key name.</param>
		/// <returns>The floating-point number located at the key name, or 0.</returns>
		public abstract float GetFloat(string key);

		/// <summary>
		/// Retrieves the stored floating-point number for the given key name.
		/// </summary>
		/// <param name="key">The key name.</param>
		/// <param name="defaultValue">The default value to return if the key was not found.</param>
		/// <returns>The floating-point number located at the key name, or the default value.</returns>
		public abstract float GetFloat(string key, float defaultValue);
		
		/// <summary>
		/// Commits any unstaged changes immediately.
		/// </summary>
		public abstract void Save();

		#endregion
	}
}
