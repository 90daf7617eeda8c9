using UnityEngine;
using System.Collections;

public class FollowBoat : MonoBehaviour
{
	[SerializeField]
	private bool lockYPosition = true;

	private Transform target;
	private Transform currentTransform;
	private Vector3 currentTargetPosition;

	private IEnumerator Start()
	{
		currentTransform = this.GetComponent<Transform>();
		yield return new WaitUntil(() => Helper.SceneIndex.boat != null);
		target = Helper.SceneIndex.boat;
	}
	private void FixedUpdate()
	{
		if (target != null)
		{
			currentTargetPosition = target.position;
			if (lockYPosition)
				currentTargetPosition.y = 0;
			currentTransform.position = currentTargetPosition;
		}
	}
}
