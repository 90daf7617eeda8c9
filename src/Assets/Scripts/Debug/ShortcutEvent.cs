using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ShortcutEvent : MonoBehaviour

{
	public List<string> _Keys;
	public List<UnityEvent> _shortCutEvents;

	void Start()
	{

	}

	void Update()
	{
		for (int i = 0; i < _Keys.Count; i++)
		{
			if (Input.GetKeyDown(_Keys[i]))
			{
				_shortCutEvents[i].Invoke();
			}
		}
	}

	public void ToggleGameObject(GameObject go)
	{
		go.SetActive(!go.activeSelf);
	}

}
