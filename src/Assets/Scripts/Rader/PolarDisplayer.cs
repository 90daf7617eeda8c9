/*
 * Draws boat speed polars as fan-shaped meshes on three layers: current, option and full pack.
 * Init must run first. It scales radii against the best full-pack speed, builds the meshes, draws
 * the full pack and records the base scale. DisplaySimple redraws the current layer and shrinks
 * the other two. DisplayWithOption redraws layers for owned and owned-plus-candidate options and
 * grows them. Each display call stops any running animation first.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class PolarDisplayer : MonoBehaviour
{
	public GameObject container;
	public MeshFilter currentShape;
	public MeshFilter optionShape;
	public MeshFilter fullpackShape;
	public float windSpeedKnt;
	public float fakeGain;
	public float fakeSailGain;

	public float maxRadius;
	/// <summary>
	/// Speed units per radius unit. If the best full-pack speed is 20 and maxRadius is 2, this is
	/// 10, so a speed of 15 maps to radius 1.5.
	/// </summary>
	private float multRadius;

	private const int numPoints = 64;
	private const int numPoints2 = 128;
	/// <summary>
	/// The angle step is 360/128 = 2.8125°, so numPoints+1 = 65 steps span 0° to 180°, half a
	/// polar.
	/// </summary>
	private const float angleStep = 360f / numPoints2;
	/// <summary>
	/// Base scale of currentShape, read in Init; the animations multiply their factors by it.
	/// </summary>
	private float polarScale;

	public bool HasOption(BoatOptionType options, BoatOptionType option)
	{
		return (options & option) != 0;
	}

	void Start()
	{
		this.container.SetActive(false);	
	}

	public void Init()
	{
		// This must run before any DisplayPolar call, because radii are divided by multRadius.
		FindMaxRadius();
		CreatePolygon(currentShape);
		CreatePolygon(optionShape);
		CreatePolygon(fullpackShape);

		this.currentShape.gameObject.SetActive(false);	
		this.optionShape.gameObject.SetActive(false);	
		this.fullpackShape.gameObject.SetActive(false);	

		DisplayPolar(fullpackShape, BoatOptionType.FULL);	

		// The base scale is read from currentShape, which Init never zeroes.
		polarScale = currentShape.transform.localScale.x;

		this.optionShape.transform.localScale = Vector3.zero;
		this.fullpackShape.transform.localScale = Vector3.zero;

		this.container.SetActive(true);	
	}


	public void DisplaySimple(BoatOptionType options)
	{
		this.currentShape.gameObject.SetActive(true);	
		this.optionShape.gameObject.SetActive(true);	
		this.fullpackShape.gameObject.SetActive(true);	

		// Only currentShape is redrawn; the other two keep their previous meshes while they
		// shrink.
		DisplayPolar(currentShape, options);	

		StopAllCoroutines();
		StartCoroutine(AnimatePolarSimple());
	}


	public void DisplayWithOption(BoatOptionType ownedOptions, BoatOptionType optionToBuy, bool justBought = false)
	{
		BoatOptionType options = ownedOptions | optionToBuy;

		this.currentShape.gameObject.SetActive(true);	
	
		// The new-option layer is skipped when the option is already owned or is radio or winch.
		bool displayNewBackground = !(HasOption(ownedOptions, optionToBuy) || optionToBuy == BoatOptionType.radio || optionToBuy == BoatOptionType.winch);
		// The full-pack layer is shown unless all five of foil, reach, light, heavy and hull are
		// owned.
		bool displayFullBackground = !(HasOption(ownedOptions, BoatOptionType.foil) && HasOption(ownedOptions, BoatOptionType.reach)
		                               && HasOption(ownedOptions, BoatOptionType.light) && HasOption(ownedOptions, BoatOptionType.heavy)
		                               && HasOption(ownedOptions, BoatOptionType.hull));

		// Either justBought or displayNewBackground redraws currentShape from the owned options
		// alone.
		if(justBought)
			DisplayPolar(currentShape, ownedOptions);

		if(displayNewBackground)
		{
			DisplayPolar(currentShape, ownedOptions);	
		}

		// optionShape shows owned plus candidate; fullpackShape keeps the FULL mesh drawn in Init.
		if(displayFullBackground)
		{
			//display full bonus
			DisplayPolar(optionShape, options);	
		}

		StopAllCoroutines();
		StartCoroutine(AnimatePolarOption(justBought, displayNewBackground, displayFullBackground));
	}


	void FindMaxRadius()
	{
		float max = 0;
		int i = -1;
		while (++i < numPoints + 1)
		{
			float angle = i * angleStep;
			float speed = GetBestSailSpeed(angle, BoatOptionType.FULL);
			max = speed > max ? speed : max;
		}
		this.multRadius = max / maxRadius;
	}

	/// <summary>
	/// Returns the fastest speed over the available sail ids. Sails 1 and 2 are always included;
	/// reach adds 5, light adds 7 and 4, heavy adds 6 and 3. Ids above 2 get fakeSailGain, the
	/// others get 1. The result is 0 if no speed is positive.
	/// </summary>
	float GetBestSailSpeed(float twa, BoatOptionType options)
	{
		VPPDataManager cache = Game.Instance.VPPDataManager;

		float bestSpeed = 0;
		bool foil = HasOption(options, BoatOptionType.foil);
		bool hull = HasOption(options, BoatOptionType.hull);

		List<int> sails = new List<int>();

		sails.Add(1);
		sails.Add(2);

		if(HasOption(options, BoatOptionType.reach))
			sails.Add(5);
		if(HasOption(options, BoatOptionType.light))
		{
			sails.Add(7);
			sails.Add(4);
		}
		if(HasOption(options, BoatOptionType.heavy))
		{
			sails.Add(6);
			sails.Add(3);
		}

		int i=-1;
		while(++i < sails.Count)
		{
			float speed = cache.CalculateSpeedKnotsFake(sails[i], this.windSpeedKnt, twa, foil, hull, sails[i] > 2?this.fakeSailGain:1, this.fakeGain);
			bestSpeed = speed > bestSpeed ? speed : bestSpeed;
		}

		return bestSpeed;
	}

	

	/// <summary>
	/// Builds a collapsed placeholder with the same topology as DisplayPolar: 68 vertices and 66
	/// triangles. DisplayPolar later reuses this mesh, and the equal vertex count keeps its
	/// triangle indices valid.
	/// </summary>
	void CreatePolygon(MeshFilter shape)
	{
		List<Vector3> vertices = new List<Vector3>();
		List<int> triangles = new List<int>();
		vertices.Add((new Vector3(0, 0, 0)));
		vertices.Add((new Vector3(0, 0.5f, 0)));
		vertices.Add(vertices[1]);

		triangles.Add(0);
		triangles.Add(1);
		triangles.Add(2);

		for (int i = 0; i < numPoints+1; i++)
		{
			triangles.Add(0);
			// Each triangle fans from the centre vertex 0, between the last vertex and the one
			// about to be added.
			triangles.Add(vertices.Count - 1);
			triangles.Add(vertices.Count);

			vertices.Add(vertices[vertices.Count - 1]);
		}

		Mesh mesh = new Mesh();
		mesh.vertices = vertices.ToArray();
		mesh.triangles = triangles.ToArray();

		shape.mesh = mesh;
	}

	void DisplayPolar(MeshFilter shape, BoatOptionType optionType)
	{
		List<Vector3> vertices = new List<Vector3>();
		List<int> triangles = new List<int>();
		Quaternion angleStepQ = Quaternion.Euler(0, 0, angleStep);
		vertices.Add((new Vector3(0, 0, 0)));

		float currentAngle = 0;
		float mult = GetBestSailSpeed(currentAngle, optionType) / multRadius;
		vertices.Add( (new Vector3(0, mult, 0)));
		vertices.Add( angleStepQ * vertices[1]);
		triangles.Add(0);
		triangles.Add(1);
		triangles.Add(2);


		for (int i = 0; i < numPoints+1; i++)
		{
			currentAngle = i * angleStep;
			float newMult = GetBestSailSpeed(currentAngle, optionType) / multRadius;
			// Each radius averages the previous smoothed radius with the new one. A previous 1.0
			// and a new 2.0 give 1.5, so spikes soften and lag slightly.
			mult = Mathf.Lerp(mult, newMult, 0.5f);
			triangles.Add(0);
			triangles.Add(vertices.Count - 1);
			triangles.Add(vertices.Count);

			vertices.Add(Quaternion.Euler(0, 0, angleStep * i) * (new Vector3(0, mult, 0)));
		}

		// This reuses the mesh created by CreatePolygon instead of allocating a new one.
		Mesh mesh = shape.mesh;
		mesh.vertices = vertices.ToArray();
		mesh.triangles = triangles.ToArray();

		shape.mesh = mesh;
	}

	IEnumerator AnimatePolarSimple()
	{
		// Shrinks from the full pack's current relative scale at 2 per second, so from 1 it takes
		// 0.5 s. If the scale is already 0, the shapes are simply zeroed.
		float scale = fullpackShape.transform.localScale.x / polarScale;
		while(scale > 0)
		{
			this.optionShape.transform.localScale = Vector3.one * scale * polarScale;	
			this.fullpackShape.transform.localScale = Vector3.one * scale * polarScale;	

			scale -= Time.deltaTime * 2;
			yield return null;
		}
		this.optionShape.transform.localScale = Vector3.zero;
		this.fullpackShape.transform.localScale = Vector3.zero;
		yield return null;
	}

	IEnumerator AnimatePolarOption(bool justBought, bool option, bool fullpack)
	{
		this.optionShape.transform.localScale = Vector3.zero;
		this.fullpackShape.transform.localScale = Vector3.zero;
		float scale = 0;
		// scale2 starts at -0.5, so the full-pack layer starts growing 0.5 s after the others. The
		// loop ends near 1.5 s, when scale2 is about 1. The Min and Max clamps keep the easing
		// input between 0 and 1.
		float scale2 = -0.5f;
		float transitionLevel = 0;
		float transitionLevel2 = 0;
		while(scale < 1.5f)
		{
			transitionLevel = Transitions.getTransition(Transitions.Type.easeInOutBack, Mathf.Min(scale,1));
			transitionLevel2 = Transitions.getTransition(Transitions.Type.easeInOutBack, Mathf.Max(scale2,0));

			if(justBought)
				this.currentShape.transform.localScale = Vector3.one * transitionLevel * polarScale;	
			if(option)
				this.optionShape.transform.localScale = Vector3.one * transitionLevel * polarScale;	
			if(fullpack)
				this.fullpackShape.transform.localScale = Vector3.one * transitionLevel2 * polarScale;	
			scale += Time.deltaTime * 1f;
			scale2 += Time.deltaTime * 1f;
			yield return null;
		}
		// The last frame may stop short of 1, so the final scales are set exactly.
		if(justBought)
			this.currentShape.transform.localScale = Vector3.one * polarScale;	
		
		if(option)
			this.optionShape.transform.localScale = Vector3.one * polarScale;	
		
		if(fullpack)
			this.fullpackShape.transform.localScale = Vector3.one * polarScale;	

		yield return null;
	}

}
