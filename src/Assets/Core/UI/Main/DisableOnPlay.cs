/*
 * Deactivates its own GameObject as soon as Start runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisableOnPlay : MonoBehaviour
{
	void Start()
    {
		gameObject.SetActive(false);	
    }
}
