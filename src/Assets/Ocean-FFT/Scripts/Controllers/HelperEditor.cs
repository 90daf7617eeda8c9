using UnityEngine;

namespace Helper
{
	/// <summary>
	/// Set-up checks of scene objects
	/// </summary>
	public static class Editor
	{
		/// <summary>
		/// When the condition fails: logs the message and disables the object; returns the condition
		/// </summary>
		public static bool AssertDisable(bool condition, GameObject gameObject, string message)
		{
			if (condition)
				return true;
			Debug.LogError(message, gameObject);
			if (gameObject != null)
				gameObject.SetActive(false);
			return false;
		}
	}
}
