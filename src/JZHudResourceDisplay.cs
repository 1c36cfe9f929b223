/*
 * Shows one resource amount on a label and animates changes. The number counts toward the new
 * total over half a second while the anchor pulses to 1.5 times its scale and back. With ShowMax
 * the label also shows the currency inventory's maximum and is tinted when above the cap, and the
 * plus icon and collider turn off when full. Displays marked isNotOnHUD add themselves to the
 * current HUD's JZHud in Start and remove themselves on destroy.
 */
using UnityEngine;
using Holoville.HOTween;
using CYRINO.Dravalin.ZLocalization;

public class JZHudResourceDisplay : MonoBehaviour 
{
	public string ResourceName;
	public int Amount;
	public GameObject DooberAnchor;
	public UILabel AmountLabel;
	
	public bool ShowMax;
	public Color AboveInventoryMaxColor = Color.white;
	public GameObject PlusIcon;
	
	public GameObject FXObject;
	
	public bool isNotOnHUD = false;
	
	private Tweener FinishTweener;
	private int FinishTweenAmount;
	
	private Vector3 _originalScale = Vector3.zero;
	
	private JZHud jzHud;
	
	void OnDestroy() {
		if (isNotOnHUD && jzHud != null) 
			jzHud.RemoveHudResourceDisplay(this);
	}
	
	// Use this for initialization
	void Start () {
		if(isNotOnHUD && SVUIManager.Instance != null){
			jzHud = SVUIManager.Instance.CurrentHud.GetComponent<JZHud>();
			if (jzHud != null) 
			jzHud.AddHudResourceDisplay(this);
		}
	}
	
	public virtual void SetDisplayAmount(string resource, int totalAmount, int deltaAmount)
	{
		// Any running count tween is killed and its FX hidden first. An unchanged total only
		// refreshes the label, with no pulse.
		if (FinishTweener != null)
		{
			FinishTweener.Kill();
			FinishTweener = null;
			if (FXObject != null)
				FXObject.SetActive(false);
		}
		
		if (totalAmount != tweenedAmount)
		{
			FinishTweenAmount = totalAmount;
			FinishTweener = HOTween.To(this, 0.5f, 
									   new TweenParms()
									   .Prop("tweenedAmount", totalAmount)
									   .OnComplete(FinishTween));
		}else{
			SetAmount(totalAmount);
			return;
		}

		// The resting scale is captured once, so a pulse interrupted partway through is not taken
		// as the base size.
		if (_originalScale == Vector3.zero) {
			_originalScale = DooberAnchor.transform.localScale;
		}
		
		Sequence seq = new Sequence(new SequenceParms());				

		Vector3 scaleup = _originalScale * 1.5f;
		
		seq.Append(HOTween.To(DooberAnchor.transform,
			0.1f, 
			new TweenParms()
			.Prop("localScale", scaleup)
			.Ease(EaseType.EaseOutQuad)));

		seq.Append(HOTween.To(DooberAnchor.transform,
			0.1f, 
			new TweenParms()
			.Prop("localScale", _originalScale)
			.Ease(EaseType.EaseInQuad)));
		
		seq.Play();				
		
		
		// The FX stays active until the next SetDisplayAmount kills the finished tween.
		if (FXObject != null)
			FXObject.SetActive(true);
	}
	
	protected virtual void FinishTween(TweenEvent e)
	{
		SetAmount(FinishTweenAmount);
	}
	
	/// <summary>
	/// HOTween animates this property by name, so each tween step reruns the label and max logic
	/// below.
	/// </summary>
	public virtual int tweenedAmount
	{
		get
		{
			return Amount;
		}
		set
		{
			Amount = value;
			
			if (AmountLabel != null)
			{
				AmountLabel.text = LocaleFormatter.formatNumber(Amount, "number");
				
				if (ShowMax)
				{
					bool isAboveInventoryCap = false;
					// Stays false without a player or currency inventory, which keeps the plus
					// icon shown.
					bool isFull = false;
					
					SVPlayer player = SVPlayer.Instance;
					if (player != null)
					{
						SVInventory currencyInventory = player.GetInventory("currency");
						if (currencyInventory != null)
						{							
							AmountLabel.text += "/" + currencyInventory.GetMaxValue(ResourceName);
							
							isAboveInventoryCap = currencyInventory.IsAboveInventoryCap(ResourceName);
							
							AmountLabel.color = isAboveInventoryCap ?  AboveInventoryMaxColor : Color.white;
							
							isFull = Amount >= currencyInventory.GetMaxValue(ResourceName);
						}
					}
					
					if(PlusIcon!=null)
					{
						PlusIcon.SetActive(!isFull);
						if(GetComponent<Collider>()!=null)
							GetComponent<Collider>().enabled = !isFull;
					}
				}
			}
		}
	}
	
	protected virtual void SetAmount(int totalAmount)
	{
		tweenedAmount = totalAmount;
	}
	
	public virtual bool DisplaysResource(string resourceName)
	{
		return ResourceName == resourceName;
	}
}
