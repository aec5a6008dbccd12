/*
 * On Start, begins loading the scene named by LevelName asynchronously, which by default replaces
 * the current scene.
 */
using UnityEngine;

public class UnityLevelRedirect : MonoBehaviour {

        public string LevelName;
	
	// Use this for initialization
	void Start () 
	{
		LoadLevel();
	}
	
	void LoadLevel()
	{
                UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(LevelName);

	}
}
