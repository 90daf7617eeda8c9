using UnityEngine;

public class DoublePosition : MonoBehaviour 
{
	#region public members
	public double x;
	public double y;
	public double z;
	#endregion
	#region public methods
	/// <summary>
	/// Set positions, and transform.localPosition/position depending on parameters
	/// </summary>
	/// <param name="x">X position</param>
	/// <param name="y">Y position</param>
	/// <param name="z">Z position</param>
	/// <param name="isLocal">If true localPosition, else position</param>
	public void Set(double x, double y, double z, bool isLocal = false)
	{
		this.x = x;
		this.y = y;
		this.z = z;
		if (isLocal)
		{
            transform.localPosition = new Vector3((float)x, (float)y, (float)z);
        }
        else
        {
            transform.position = new Vector3((float)x, (float)y, (float)z);
        }
	}

	
	/// <summary>
	/// Set positions, and transform.localPosition/position depending on parameters
	/// </summary>
	/// <param name="position">position as vector3 used to set destination and localPosition (converted as float)</param>
	/// <param name="isLocal">If true localPosition, else position</param>
	public void Set(Vector3 position, bool isLocal = false)
	{
		x = position.x;
		y = position.y;
		z = position.z;
		if (isLocal)
		{
			transform.localPosition = position;
		}
		else
		{
			transform.position = position;
		}
	}
	#endregion
}
