using UnityEngine;

public static class UISpriteExtensions
{

	/// <summary>
	/// Sets the sprite, looking up the atlas that holds it.
	/// </summary>
	public static void SetSprite(this UISprite sprite, string spriteName, bool keepOldScale = false, bool isPixelPerfect = true, bool scaleToFit = false, string preferredAtlasName = null)
	{
		if (sprite != null)
		{
			UIAtlas theAtlas = SVUIManager.Instance.GetAtlasForSpriteName(spriteName, preferredAtlasName);
			if (theAtlas != null)
			{
				Vector3 originalScale = sprite.transform.localScale;

				// First of all we need to reset the atlas and spriteName to nil to avoid false size calculation in MakePixectPerfect()
				sprite.spriteName = null;
				sprite.atlas = theAtlas;

				// Now we can set our sprite
				sprite.spriteName = spriteName;

				if (scaleToFit)
				{
					sprite.MakePixelPerfect();
					// Shrinks the pixel-perfect size evenly to fit the old bounds: an old 100x50
					// scale with a native 200x200 size gives min(0.5, 0.25) = 0.25, so 50x50.
					sprite.transform.localScale *= Mathf.Min (originalScale.x / sprite.transform.localScale.x, originalScale.y / sprite.transform.localScale.y);
				}
				// The fit above is already pixel perfect before it scales down.
				else if (isPixelPerfect)
				{
					sprite.MakePixelPerfect();
				}

				// Runs last, so it overrides any size set by scaleToFit or isPixelPerfect.
				if (keepOldScale)
				{
					sprite.transform.localScale = originalScale;
				}
			}
		}
	}
}
