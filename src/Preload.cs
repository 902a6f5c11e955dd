using UnityEngine;
using UnityEngine.SceneManagement;

public class Preload : MonoBehaviour {

	// Use this for initialization
	void Start () {
        // Boot scene: loads the title scene on its first frame.
        SceneManager.LoadScene("Title");
    }
}
