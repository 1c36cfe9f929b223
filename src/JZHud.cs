/*
 * Keeps the list of resource displays on a HUD and finds the one that should show a given
 * resource.
 */
using UnityEngine;
using System.Collections.Generic;

public class JZHud : MonoBehaviour 
{
	public List<JZHudResourceDisplay> ResourceDisplays;
	public bool cacheMe = false;
	
	void Awake()
	{
		
	}
	
	public void AddHudResourceDisplay(JZHudResourceDisplay display) {
		if (display != null) {
			ResourceDisplays.Add(display);
		}
	}
	
	public void RemoveHudResourceDisplay(JZHudResourceDisplay display) {
		if (ResourceDisplays.Contains(display)) {
			ResourceDisplays.Remove(display);
		}
	}
	
	/// <summary>
	/// Returns the first display in list order that shows resourceName or, in visit mode, shows
	/// steal; returns null when none does.
	/// </summary>
	public JZHudResourceDisplay GetHudDisplayForResourceName(string resourceName) {
		foreach (JZHudResourceDisplay display in ResourceDisplays) {
			
			if (SVGameManager.VisitMode && display.DisplaysResource("steal"))
				return display;
			else if (display.DisplaysResource(resourceName))
				return display;
		}
		
		return null;
	}
}
