/*
 * Selects one particle system from a list and stops it at start. It then checks each frame and
 * plays or stops that system whenever TriggerPlay changes.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParticleScriptControl : MonoBehaviour 
{
    public bool TriggerPlay;
    private bool mCurTriggerPlay;

	public ParticleSystem particleSystem;	
    public List<ParticleSystem> particlelist = null;

    // Use this for initialization
	void Start () 
    {
        setParticleSystem(0);
	}
	
	// Update is called once per frame
	void Update () 
    {
        simulate();
	}

    public void setParticleSystem(int index)
    {
        // An index at or past Count leaves the current system unchanged.
        if (particlelist != null && index < particlelist.Count)
        {
            particleSystem = particlelist[index];
            if (particleSystem != null)
            {
                particleSystem.Stop();
            }
        }
    }

    private void simulate()
    {
        //播放粒子效果
        if (particleSystem != null && mCurTriggerPlay != TriggerPlay)
        {
            mCurTriggerPlay = TriggerPlay;

            if (mCurTriggerPlay)
            {                
                particleSystem.Play();
            }
            else
            {
                particleSystem.Stop();
            }
        }
    }
	
}
