/*
 * Multiplies the start and end widths of each TrailRenderer on this object or its children by a
 * given factor, and runs in edit mode as well.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ParticleScaler : MonoBehaviour 
{
	private float prevScale;
	public float particleScale = 1.0f;

	public bool alsoScaleGameobject = true;
	
	void ScaleShurikenSystems(float scaleFactor) 
	{
	}

	void ScaleLegacySystems(float scaleFactor) 
	{	
	}
	
	void ScaleTrailRenderers(float scaleFactor) 
	{
		TrailRenderer[] trails = GetComponentsInChildren<TrailRenderer>();

		foreach (TrailRenderer t in trails)
		{
			t.startWidth *= scaleFactor;
			t.endWidth *= scaleFactor;
		}
	}
}
