/*
 * Makes an object bob and sway as if floating by adding small cosine offsets to its height and
 * Euler angles every frame, with an optional slow turn.
 */
using UnityEngine;

public class FakeBuoyancy : MonoBehaviour
{
	public bool ShouldRotate = false;
	public bool randomSeed = false;
	private float seedX;
	private float seedY;

	void OnEnable ()
	{
		// Random phase offsets keep several objects from moving in step; without randomSeed both
		// stay zero.
		if (randomSeed)
		{
			seedX = Random.Range(0f, 5f);
			seedY = Random.Range(0f, 5f);
		}
	}
	void Update ()
	{
		float time = Time.time;
		float seedTimeX = time + seedX;
		float seedTimeY = time + seedY;
		float amplitude = 0.0025f;
		float valX = Mathf.Cos(seedTimeX) * amplitude;
		float valY = Mathf.Cos(seedTimeY) * amplitude;
		Vector3 position = transform.position;
		position.y += valX;
		transform.position = position;
		Vector3 euler = transform.eulerAngles;
		euler.x += valX * 20;
		euler.y += valY * 20;
        if(ShouldRotate)
            euler.y += Time.deltaTime * 5;
		euler.z += valY * 30;
		transform.eulerAngles = euler;
	}
}
