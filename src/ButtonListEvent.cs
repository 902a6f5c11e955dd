using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Routes clicks from every listed button to one shared callback; listeners are added once, in
/// Start.
/// </summary>
public class ButtonListEvent : MonoBehaviour {

	public List<Button> buttons;
	public UnityEvent callback;

	// Use this for initialization
	void Start () {
		foreach (Button b in buttons)
		{
			b.onClick.AddListener(Call);
		}
	}

	// Update is called once per frame
	void Update () {
		
	}
	public void Call()
	{
		if (callback != null)
		{
			callback.Invoke();
		}
	}
}
