/*
 * Rotates this object each frame by RotateVector times Speed, in degrees per second.
 */
using UnityEngine;

public class AutoRotateTransform : MonoBehaviour
{
	public Vector3 RotateVector;
	public float Speed = 120f;

	private void Update()
	{
		transform.Rotate(RotateVector * Speed * Time.deltaTime);
	}
}
