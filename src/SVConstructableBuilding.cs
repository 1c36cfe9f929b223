/*
 * Base for buildings that create a construction site from a prefab. The site is put under the
 * building's parent at the building's position, and subclasses handle starting and finishing
 * construction.
 */
using UnityEngine;

public abstract class SVConstructableBuilding : MonoBehaviour
{
	[SerializeField]
	[RequiredData]
	protected GameObject _constructionPrefab;

	protected GameObject _constructionSite;

	public GameObject CreateConstructionSite()
	{
		if(this._constructionPrefab == null)
		{
			return null;
		}
		
		this._constructionSite = (GameObject)Object.Instantiate(this._constructionPrefab);
		if(this._constructionSite != null)
		{
			this._constructionSite.transform.parent = base.transform.parent;
			// A zero x scale is treated as unset and reset to unit scale.
			if(this._constructionSite.transform.localScale.x == 0)
			{
				this._constructionSite.transform.localScale = new Vector3(1, 1, 1);
			}
		}
		this._constructionSite.transform.position = base.transform.position;
		// Announces the new site so listeners can handle it like any loaded entity.
		SVEngineNotifications.RaiseEntityDidLoad(this._constructionSite);
		return this._constructionSite;
	}

	public abstract void StartConstruction(IProtoMultiStageBuilding item);

	public abstract void FinishConstruction();
}
