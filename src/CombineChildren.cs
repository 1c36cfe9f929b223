/*
 * Merges the meshes of child objects that have a renderer and a mesh into one mesh on this object,
 * with one submesh for each distinct material. Child renderers are then switched off. Children
 * with MaterialSortPush get their render queue applied, either on a cloned material or on the
 * shared one. Children with WaterAnimation get their UV rate written into uv2, and their animation
 * is disabled. A debug command registered in Start switches between Combine and Uncombine;
 * Uncombine removes the merged components and switches the children back on.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// Combine all children meshes for fast rendering.
// Attach this script as a parent to a bunch of children meshes and save drawcalls.
// Attention: Only objects with a Renderer and materials AND a MeshFilter with a mesh will be combined.
// Don't use snippet when: child objects have mesh animation / rotate / offset
[AddComponentMenu("LT/Combine Meshes")]
public class CombineChildren : MonoBehaviour {
	/// <summary>
	/// Tracks which way the debug command last toggled; Combine and Uncombine do not update it when
	/// called from the context menu.
	/// </summary>
	private bool combined = false;

	public bool _sortInstances = true;
	public string _combinedMeshName = "Combined Mesh";

	/// This script packs all meshes together and creates a new mesh.
	/// Please note that only objects will be combined that 
	/// * are children of this object
	/// * have a MeshFilter  
	[ContextMenu("Combine Now")]
	public void Combine () {
		// This also returns this object's own MeshFilter from an earlier combine, which the loop
		// skips.
		MeshFilter[] filters = GetComponentsInChildren<MeshFilter>();
		
		Matrix4x4 myTransform = transform.worldToLocalMatrix;

		// Each key becomes one submesh of the result, holding every mesh instance drawn with that
		// material.
		Dictionary<Material, List<MeshCombineUtility.MeshInstance>> combines = new Dictionary<Material, List<MeshCombineUtility.MeshInstance>>();
		// Cloned materials, keyed by source name plus sort value, so children sharing both reuse
		// one clone.
		Dictionary<string, Material> NewMatDic = new Dictionary<string, Material>();
		foreach ( MeshFilter filter in filters ) {
			Renderer curRenderer = filter.GetComponent<Renderer>();
			if(curRenderer==null)
				continue;
			if(filter.sharedMesh==null)
				continue;
			if(filter.gameObject==this.gameObject)
				continue;
			MaterialSortPush matSortPush = filter.GetComponent<MaterialSortPush>();

			WaterAnimation curWater = filter.GetComponent<WaterAnimation>();

			Material[] materials = curRenderer.sharedMaterials;

			for ( int i = 0; i < materials.Length; i++ ) {
				List<MeshCombineUtility.MeshInstance> combine;
				MeshCombineUtility.MeshInstance combineInstance = new MeshCombineUtility.MeshInstance ();
				combineInstance.mesh = filter.sharedMesh;
				// Maps child local space to world space and then into this object's local space,
				// so the merged mesh lines up under this transform.
				combineInstance.transform = myTransform * filter.transform.localToWorldMatrix;

				// Clamps the index to the last submesh. Example: 3 materials on a 2-submesh mesh
				// puts slot 2 on submesh 1.
				combineInstance.subMeshIndex = Math.Min(i, combineInstance.mesh.subMeshCount - 1);
				
				if(matSortPush!=null)
				{
					combineInstance.renderQueue = matSortPush.sortValue;
					if(!matSortPush.affectAll)
					{
						Material newMat=null;
						// Example: material "Rock" with sortValue 3100 looks up "Rock3100". On a
						// miss, the clone is renamed "Rock3100", which equals the lookup key, so
						// the next child finds it.
						if(!NewMatDic.TryGetValue(materials[i].name+matSortPush.sortValue.ToString(),out newMat))
						{
							newMat=new Material(materials[i]);
							newMat.renderQueue=matSortPush.sortValue;
							newMat.name+=matSortPush.sortValue.ToString();
							NewMatDic[newMat.name]=newMat;
						}
						materials[i]=newMat;
					}
					else
					{
						// affectAll changes the shared material itself, so every renderer using it
						// takes this queue.
						materials[i].renderQueue=matSortPush.sortValue;
					}
				}
				else
					combineInstance.renderQueue =materials[i].renderQueue;


				if(curWater!=null)
				{
					// This writes uv2 into the shared mesh asset and repeats for each material
					// slot. Uncombine re-enables the animation but does not restore uv2.
					Vector2[] ss=new Vector2[combineInstance.mesh.vertexCount];
					for(int j=0;j<combineInstance.mesh.vertexCount;j++)
					{
						ss[j]=curWater.UVAnimationRate;
					}
					combineInstance.mesh.uv2=ss;
					curWater.enabled=false;
				}

				// Grouping uses the possibly replaced material, so cloned materials form their own
				// submeshes.
				if ( !combines.TryGetValue(materials[i], out combine) ) {
					combine = new List<MeshCombineUtility.MeshInstance>();
					combines.Add(materials[i], combine);
				}
				
				combine.Add(combineInstance);
			}
			curRenderer.enabled = false;
		}

		int meshIndex = 0;
		int totalCount = 0;
		// Submesh indices follow the dictionary's enumeration order. The dictionary is not changed
		// afterwards, so the instance list and the materials array built below follow the same
		// order.
		foreach ( KeyValuePair<Material, List<MeshCombineUtility.MeshInstance>> combine in combines ) {
			totalCount += combine.Value.Count;
			foreach(MeshCombineUtility.MeshInstance mi in combine.Value)
			{
				mi.targetSubMeshIndex=meshIndex;
			}
			meshIndex++;
		}

		MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
		if ( null == meshFilter ) {
			meshFilter = gameObject.AddComponent<MeshFilter>();
		}
		MeshRenderer meshRenderer = gameObject.GetComponent<MeshRenderer>();
		if ( null == meshRenderer ) {
			meshRenderer = gameObject.AddComponent<MeshRenderer>();
		}

		List<MeshCombineUtility.MeshInstance> combineArray = new List<MeshCombineUtility.MeshInstance>(totalCount);
		foreach( KeyValuePair<Material, List<MeshCombineUtility.MeshInstance>> combine in combines ) {
			combineArray.AddRange(combine.Value);
		}
		
		Mesh mesh = MeshCombineUtility.Combine(combineArray, _sortInstances);
		mesh.name = _combinedMeshName;
		
		// In play mode the mesh goes to the per-instance mesh property; in the editor it goes to
		// sharedMesh.
		if ( Application.isPlaying ) {
			meshFilter.mesh = mesh;
		}
		else {
			meshFilter.sharedMesh = mesh;
		}

		Material[] meshMaterialArray = new Material[combines.Keys.Count];
		int curMatIndex = 0;
		foreach(var pair in combines) {
			meshMaterialArray[curMatIndex++] = pair.Key;
		}
		
		// Material n must line up with submesh n set above; both come from the same enumeration of
		// combines.
		GetComponent<Renderer>().materials = meshMaterialArray;
		GetComponent<Renderer>().enabled = true;

		gameObject.isStatic = true;
	}

	private void Start()
	{
		// Each call of the debug command flips between combining and uncombining, starting with
		// Combine.
		SVDebugServer.Instance.registerCall("combineChildren", "Combine overlays", delegate(OutputCall output, string[] args){
			if(!combined)
				Combine();
			else
				Uncombine();
			combined = !combined;
		});		
	}


	[ContextMenu("Uncombine")]
	public void Uncombine () {
		// DestroyImmediate removes these components at once, so the child search below no longer
		// finds this object's filter.
		DestroyImmediate(gameObject.GetComponent<MeshFilter>());
		DestroyImmediate(gameObject.GetComponent<MeshRenderer>());
		
		MeshFilter[] filters = GetComponentsInChildren<MeshFilter>();
		foreach (MeshFilter filter in filters) {
			Renderer filterRenderer = filter.GetComponent<Renderer>();
			if (filterRenderer != null)
				filterRenderer.enabled = true;
			// Combine turned the water animations off.
			WaterAnimation water = filter.GetComponent<WaterAnimation>();
			if (water != null)
				water.enabled = true;
		}
	}
}
