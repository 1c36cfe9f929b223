using UnityEngine;

/// <summary>
/// A building that is built in stages: its construction site stands while it is built.
/// </summary>
public class SVBuilding : SVConstructableBuilding
{
	public IProtoMultiStageBuilding Item { get; private set; }

	public override void StartConstruction(IProtoMultiStageBuilding item)
	{
		Item = item;
		CreateConstructionSite();
	}

	public override void FinishConstruction()
	{
		if (_constructionSite != null)
			Destroy(_constructionSite);
		_constructionSite = null;
	}
}
