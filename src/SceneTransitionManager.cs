/*
 * Keeps one scene-transition object whose CoEndScene waits a frame and then loads the scene named
 * by the levelToLoad preference, while CoStartScene only waits a frame.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;

public class SceneTransitionManager : MonoBehaviour {

	private static SceneTransitionManager instance;

	public static SceneTransitionManager Instance {
		get {
			if (instance == null) {
				GameObject manager = new GameObject("SceneTransitionManager");
				// Kept through scene loads, so the one created object serves every later scene.
				DontDestroyOnLoad(manager);
				instance = manager.AddComponent<SceneTransitionManager>();
			}
			return instance;
		}
	}

	public IEnumerator CoStartScene() {
		yield return null;
	}

	//load levelToLoad
	public IEnumerator CoEndScene() {
		yield return null;
		SceneManager.LoadScene(ObscuredPrefs.GetString("levelToLoad"));
	}
}
