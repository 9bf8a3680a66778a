/*
 * Reports the name of the scene Unity currently has active.
 */
using UnityEngine.SceneManagement;

public static class LoadManager {

	public static string GetCurrentScene() {
		return SceneManager.GetActiveScene().name;
	}
}
