// Stand-ins for the NGUI parts that no file of the game holds (not NGUI itself): widgets keep their
// colour, sprite and text; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	public class Sprite
	{
		public string name;
		public float width = 32;
		public float height = 32;
	}

	public List<Sprite> spriteList = new List<Sprite>();

	public Sprite GetSprite(string spriteName)
	{
		return spriteList.Find(s => s.name == spriteName);
	}
}

public class UIWidget : MonoBehaviour
{
	public virtual Color color { get; set; } = Color.white;

	public float alpha
	{
		get { return color.a; }
		set { var c = color; c.a = value; color = c; }
	}

	public Transform cachedTransform { get { return transform; } }

	/// <summary>Rounds the scale to whole pixels.</summary>
	public virtual void MakePixelPerfect()
	{
		var s = transform.localScale;
		transform.localScale = new Vector3(Mathf.RoundToInt(s.x), Mathf.RoundToInt(s.y), 1);
	}
}

public class UISprite : UIWidget
{
	public enum Type
	{
		Simple,
		Sliced,
		Tiled,
		Filled
	}

	private Type mType = Type.Simple;

	public UIAtlas atlas { get; set; }
	public string spriteName { get; set; }
	public virtual Type type { get { return mType; } set { mType = value; } }

	/// <summary>The scale becomes the sprite's size in pixels.</summary>
	public override void MakePixelPerfect()
	{
		var sprite = atlas == null || spriteName == null ? null : atlas.GetSprite(spriteName);
		if (sprite != null)
			transform.localScale = new Vector3(sprite.width, sprite.height, 1);
		else
			base.MakePixelPerfect();
	}
}

public class UILabel : UIWidget
{
	public enum Effect
	{
		None,
		Shadow,
		Outline
	}

	public string text { get; set; } = "";
	public Effect effectStyle { get; set; }
	public Color effectColor { get; set; } = Color.black;
}

public class UIGrid : MonoBehaviour
{
	public float cellWidth = 200;
	public float cellHeight = 200;
	public int maxPerLine;
}

public class UIOrthoCamera : MonoBehaviour
{
}

/// <summary>The input camera: which object the pointer is over, and whether a text field has the keys.</summary>
public class UICamera : MonoBehaviour
{
	public static GameObject hoveredObject;
	public static bool inputHasFocus;

	public static bool IsHighlighted(GameObject go)
	{
		return hoveredObject != null && hoveredObject == go;
	}
}

/// <summary>Moves the colour of its object's widget (or light, or renderer) to a target over a duration.</summary>
public class TweenColor : MonoBehaviour
{
	private Color from, to;
	private float duration, elapsed;

	public Color color
	{
		get
		{
			var widget = GetComponent<UIWidget>();
			if (widget != null) return widget.color;
			var light = GetComponent<Light>();
			if (light != null) return light.color;
			var renderer = GetComponent<Renderer>();
			return renderer != null ? renderer.material.color : Color.white;
		}
		set
		{
			var widget = GetComponent<UIWidget>();
			if (widget != null) widget.color = value;
			var light = GetComponent<Light>();
			if (light != null) light.color = value;
			var renderer = GetComponent<Renderer>();
			if (renderer != null) renderer.material.color = value;
		}
	}

	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		var tween = go.GetComponent<TweenColor>() ?? go.AddComponent<TweenColor>();
		tween.from = tween.color;
		tween.to = color;
		tween.duration = duration;
		tween.elapsed = 0;
		if (duration <= 0)
		{
			tween.color = color;
			tween.enabled = false;
		}
		else
		{
			tween.enabled = true;
		}
		return tween;
	}

	private void Update()
	{
		elapsed += Time.deltaTime;
		color = Color.Lerp(from, to, elapsed / duration);
		if (elapsed >= duration)
			enabled = false;
	}
}

public static class NGUITools
{
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		for (var t = go == null ? null : go.transform; t != null; t = t.parent)
		{
			var found = t.GetComponent<T>();
			if (found != null)
				return found;
		}
		return null;
	}

	/// <summary>A copy of the prefab under the parent, at its origin with unit scale.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		var go = (GameObject)Object.Instantiate(prefab);
		go.transform.parent = parent.transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
		return go;
	}

	public static UISprite AddSprite(GameObject go, UIAtlas atlas, string spriteName)
	{
		var child = new GameObject("Sprite");
		child.transform.parent = go.transform;
		var sprite = child.AddComponent<UISprite>();
		sprite.atlas = atlas;
		sprite.spriteName = spriteName;
		return sprite;
	}
}
