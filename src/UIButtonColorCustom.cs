/*
 * Tints a button by starting NGUI TweenColor tweens on image and label targets, and on their child
 * objects, as press and hover events arrive. Init records the resting colors: mColor from the
 * image targets, and for each label its color, whether it has an outline, and its outline color.
 * OnPress moves images, labels and outlines between their pressed and resting states. OnHover
 * tweens only the images. OnEnable and OnDisable restore or park those tweens.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Button Color Custom")]
public class UIButtonColorCustom : MonoBehaviour
{
	/// <summary>
	/// Resting image color. Init overwrites it for each image target, so the last target decides:
	/// with two targets where the second holds a Light, mColor becomes that light's color.
	/// </summary>
	protected Color mColor;

	protected bool mStarted;

	/// <summary>
	/// Written by OnHover and read by OnEnable, so a button that was hovered when disabled checks
	/// the hover state again on re-enable.
	/// </summary>
	protected bool mHighlighted;

	private Color hover = new Color(1, 1, 1, 1);

	public Color pressed = Color.grey;

	public float duration = 0.2f;

	[SerializeField]
	public System.Collections.Generic.List<GameObject> tweenTargetsImage = new System.Collections.Generic.List<GameObject>();

	[SerializeField]
	public System.Collections.Generic.List<GameObject> tweenTargetsLabel = new System.Collections.Generic.List<GameObject>();

	/// <summary>
	/// These three lists run parallel to tweenTargetsLabel, with entry i for label i. Init must
	/// rebuild them after the label targets change, or the index lookups go out of step.
	/// </summary>
	protected System.Collections.Generic.List<Color> defaultColorLabel = new System.Collections.Generic.List<Color>();
	protected System.Collections.Generic.List<Color> defaultColorLabelOutline = new System.Collections.Generic.List<Color>();
	protected System.Collections.Generic.List<bool> lblOutlineEffect = new System.Collections.Generic.List<bool>();
	protected Color pressColorLabelOutline = new Color(0, 0.26f, 0.40f);

	public Color defaultColor
	{
		get
		{
			// Reading before Start runs Init but leaves mStarted false, so Start still runs Init
			// later.
			if (!mStarted) Init();
			return mColor;
		}
		set
		{
			mColor = value;
		}
	}

	void Start()
	{
		if (!mStarted)
		{
			Init();
			mStarted = true;
		}
	}

	protected virtual void OnEnable()
	{
		// Asks the camera again instead of trusting mHighlighted, so a pointer that left while the
		// button was disabled ends up at the resting color.
		if (mStarted && mHighlighted) OnHover(UICamera.IsHighlighted(gameObject));
	}

	void OnDisable()
	{
		if (mStarted && tweenTargetsImage != null && tweenTargetsImage.Count > 0)
		{
			for (int i = 0; i < tweenTargetsImage.Count; i++)
			{
				TweenColor tweenColor = tweenTargetsImage[i].GetComponent<TweenColor>();

				if (tweenColor != null)
				{
					// Sets the target to the resting color and stops the tween, so the button does
					// not come back mid-fade.
					tweenColor.color = mColor;
					tweenColor.enabled = false;
				}
			}
		}
	}

	private void ColorTweenEverything(Color color)
	{
		if (tweenTargetsImage != null && tweenTargetsImage.Count > 0)
		{
			for (int i = 0; i < tweenTargetsImage.Count; i++)
			{
				TweenColor.Begin(tweenTargetsImage[i], duration, color);

				// The result includes the target itself, so the root's tween is started a second
				// time here.
				Transform[] childs = tweenTargetsImage[i].GetComponentsInChildren<Transform>();
				foreach (Transform child in childs)
				{
					TweenColor.Begin(child.gameObject, duration, color);
				}
			}
		}
	}

	private void ColorTweenLabel(bool press)
	{
		if (tweenTargetsLabel != null && tweenTargetsLabel.Count > 0)
		{
			for (int i = 0; i < tweenTargetsLabel.Count; i++)
			{
				// Pressed labels take the shared pressed color; released labels return to their
				// own color stored at Init.
				TweenColor.Begin(tweenTargetsLabel[i], duration, (press) ? pressed : defaultColorLabel[i]);

				Transform[] childs = tweenTargetsLabel[i].GetComponentsInChildren<Transform>();
				foreach (Transform child in childs)
				{
					TweenColor.Begin(child.gameObject, duration, (press) ? pressed : defaultColorLabel[i]);
				}
			}
		}
	}

	private void ColorTweenLabelOutline(bool EffectHide)
	{
		if (tweenTargetsLabel != null && tweenTargetsLabel.Count > 0)
		{
			for (int i = 0; i < tweenTargetsLabel.Count; i++)
			{
				// Only labels that had an Outline effect at Init get their outline swapped.
				if (lblOutlineEffect[i])
				{
					UILabel uilbl = tweenTargetsLabel[i].GetComponent<UILabel>();
					if (EffectHide) uilbl.effectColor = pressColorLabelOutline;
					else uilbl.effectColor = defaultColorLabelOutline[i];
				}
			}
		}

	}

	protected void Init()
	{
		if (tweenTargetsImage != null && tweenTargetsImage.Count > 0)
		{
			for (int i = 0; i < tweenTargetsImage.Count; i++)
			{
				UIWidget wdgt = tweenTargetsImage[i].GetComponent<UIWidget>();
				if (wdgt != null) mColor = wdgt.color;
				else
				{
					Renderer ren = tweenTargetsImage[i].GetComponent<Renderer>();
					if (ren != null) mColor = ren.material.color;
					else
					{
						Light light = tweenTargetsImage[i].GetComponent<Light>();
						if (light != null) mColor = light.color;
						else mColor = Color.white;
					}
				}
			}
		}

		if (tweenTargetsLabel != null && tweenTargetsLabel.Count > 0)
		{
			defaultColorLabel.Clear();
			lblOutlineEffect.Clear();
			defaultColorLabelOutline.Clear();

			for (int i = 0; i < tweenTargetsLabel.Count; i++)
			{
				UILabel uilbl = tweenTargetsLabel[i].GetComponent<UILabel>();
				if (uilbl != null)
				{
					defaultColorLabel.Add(uilbl.color);
					if (uilbl.effectStyle == UILabel.Effect.Outline)
					{
						lblOutlineEffect.Add(true);
						defaultColorLabelOutline.Add(uilbl.effectColor);
					}
					else
					{
						lblOutlineEffect.Add(false);
						defaultColorLabelOutline.Add(Color.white);
					}
				}
				else
				{
					// A target without a label keeps its place in the lists and returns to white.
					defaultColorLabel.Add(Color.white);
					lblOutlineEffect.Add(false);
					defaultColorLabelOutline.Add(Color.white);
				}
			}
		}
		// Re-applies the hover state with the colors just captured.
		OnEnable();
	}

	public virtual void OnPress(bool isPressed)
	{
		if (enabled)
		{
			if (!mStarted) Start();

			Color mColorHover;

			if (!isPressed)
			{
				// On release, a pointer still over the button gets the hover tint; otherwise the
				// button returns to mColor.
				mColorHover = UICamera.IsHighlighted(gameObject) ? hover : mColor;
				ColorTweenLabel(false);
				ColorTweenLabelOutline(false);

			}
			else
			{
				mColorHover = pressed;
				ColorTweenLabel(true);
				ColorTweenLabelOutline(true);
			}

			ColorTweenEverything(mColorHover);
		}
	}

	public virtual void OnHover(bool isOver)
	{
		if (enabled)
		{
			if (!mStarted) Start();

			if (tweenTargetsImage != null && tweenTargetsImage.Count > 0)
			{
				for (int i = 0; i < tweenTargetsImage.Count; i++)
				{
					TweenColor.Begin(tweenTargetsImage[i], duration, isOver ? hover : mColor);
					// When there are no image targets, the loop never runs and mHighlighted keeps
					// its old value.
					mHighlighted = isOver;
				}
			}
		}
	}

}
