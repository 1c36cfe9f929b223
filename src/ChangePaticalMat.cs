using UnityEngine;
using System.Collections.Generic;

public class ChangePaticalMat : MonoBehaviour {

	// The shared materials already raised, so later copies of the effect leave them be.
	private static readonly HashSet<Material> raisedMaterials = new HashSet<Material>();

	// Use this for initialization
	void Awake () {
		//同名的材质只改动一个，防止一个技能中多次调用前置堆积渲染层级
		ParticleSystem[] mParticleSys = gameObject.GetComponentsInChildren<ParticleSystem>();
		List<Material> mParticleMaterials=new List<Material>();
		foreach(var pSys in mParticleSys)
		{
			var mtl=pSys.GetComponent<ParticleSystemRenderer>().sharedMaterial;
			if(!mParticleMaterials.Contains(mtl))
			{
				bool isSame=false;
				foreach(var item in mParticleMaterials)
				{
					if(item.name==mtl.name)isSame=true;
				}
				if(!isSame)
				mParticleMaterials.Add(mtl);
			}
		}

		foreach(var item in mParticleMaterials )
		{
			// These are shared materials, so every renderer using them is raised too, once.
			if(!raisedMaterials.Add(item))continue;
			item.renderQueue+=500;
			Debug.Log(item.name+"  "+item.renderQueue);
		}
	}
	
	void Start () {
		
	}
}
