using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Root scaling technique:
/// - You can adjust the manual scaling. Every pixel on the screen will now take up more space.
/// - The width and height of your screen is preserved. When using an orthographic camera, you can use (Screen.width * 0.5f) and (Screen.height * 0.5f) for your math.
/// - Perfect to use with sprites and real pixel-based values.
/// </summary>

[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/Root")]
public class UIRoot : MonoBehaviour
{
    public enum Scaling
    {
        PixelPerfect,
        FixedSize,
        FixedSizeOnMobiles,
    }

    /// <summary>
    /// Each event holds one handler; the setter methods overwrite it rather than add to it, and it
    /// is cleared after firing once.
    /// </summary>
    public static event System.Action YunShowCallback;
    public static event System.Action YunDispearCallback;

    /// <summary>
    /// Starts covering the screen with clouds. The callback runs after the delay, on the scene
    /// instance, so instance must be set by Start before calling.
    /// </summary>
    public static void yunShow(bool isShowLoadingText = true,System.Action yunShowCallback = null,float delay = 1f)
    {
        isCovering = true;
        YunShowCallback = yunShowCallback;
        instance.yun.gameObject.SetActive(true);
        instance.yun.GetComponent<Animation>().Play("yun-animation0");
        if (SVGameManager.VisitMode)
        {
        }
        if (isShowLoadingText)
        {
            // The loading text appears 0.8 seconds in, so with the default 1 second delay it shows
            // just before the callback.
            instance.Invoke("showLoadingText",0.8f);
        }
        instance.Invoke("yunShowInvoke", delay);
    }

    private void showLoadingText()
    {
        loadingText.SetActive(true);
    }
    /// <summary>
    /// Uncovers the screen. The clouds are hidden after the delay only if no yunShow call has set
    /// isCovering back to true meanwhile.
    /// </summary>
    public static void yunDispear(bool isMoveCamera = true, float delay = 2.5f,System.Action yunDispearCallback = null)
    {
        isCovering = false;
        YunDispearCallback = yunDispearCallback;
        instance.yun.gameObject.SetActive(true);
        instance.yun.GetComponent<Animation>().Play("yun-animation1");
        // Hidden at once, and a pending showLoadingText from yunShow no longer turns it on.
        instance.CancelInvoke("showLoadingText");
        instance.loadingText.SetActive(false);
        if (isMoveCamera) {
            Vector3 targetPosition = new Vector3(1600, 200, 1462);
            if (SVGameManager.VisitMode)
            {
                // Zooms to 70% of the controller's maximum perspective distance over 0.6 seconds.
                SVRtsCameraController.FocusCameraAt(targetPosition, SVRtsCameraController.Instance.maxPerspectiveDistance * 0.7f, null, 0.6f);
            }
        }
        instance.Invoke("disactive", delay);
        GL.Clear(true,true,Color.black,1f);
    }
    public static void SetFtueBg(bool active) {
        if (instance == null || instance.ftueBg == null) {
			return;
		}
		instance.ftueBg.SetActive (active);
	}

    /// <summary>
    /// Checks isCovering so that a cover started during the uncover delay keeps the clouds visible.
    /// </summary>
    private void disactive()
    {
        if (!isCovering) {
			instance.yun.gameObject.SetActive (false);
			if (YunDispearCallback != null) {
				YunDispearCallback ();
				// Cleared after the call so a later uncover without a callback does not repeat it.
				YunDispearCallback = null;
			}
		}
    }
    private void yunShowInvoke()
	{
        if (YunShowCallback != null)
        {
            YunShowCallback();
            YunShowCallback = null;
        }
	}

    /// <summary>
    /// Calculate the height based on current settings.
    /// </summary>

    public int activeHeight
    {
        get
        {
            // Clamped to at least 2 so later divisions never use zero or a negative height.
            int height = Mathf.Max(2, Screen.height);

            // Both fixed styles ignore the screen size and return manualHeight, 720 by default.
            if (scalingStyle == Scaling.FixedSize)
            {
                return manualHeight;
            }
            else if (scalingStyle == Scaling.FixedSizeOnMobiles)
            {
                return manualHeight;
            }
            else if (height < minimumHeight)
            {
                return minimumHeight;
            }
            else if (height > maximumHeight)
            {
                return maximumHeight;
            }
            return height;
        }
    }

    /// <summary>
    /// List of all active UI roots.
    /// </summary>

    static public List<UIRoot> list { get { return mRoots; } }

    /// <summary>
    /// Pixel size multiplied by the pixel size adjustment.
    /// Note that if the Scaling style is set to FixedSize, adjustment will be non-unitary unless the game window is at 1:1 pixel size.
    /// </summary>

    public float pixelSizeAdjustment { get { return GetPixelSizeAdjustment(Screen.height); } }

    // List of all active UI roots, for easier referencing
    static List<UIRoot> mRoots = new List<UIRoot>();

    /// <summary>
    /// Called when we become active.
    /// </summary>

    void Awake()
    {
        mTrans = transform;
        mRoots.Add(this);

        // Set once: the first Awake converts an automatic root to PixelPerfect and clears the
        // flag.
        if (automatic)
        {
            scalingStyle = Scaling.PixelPerfect;
            automatic = false;
        }
    }

    /// <summary>
    /// Broadcast the specified message to the UI, notifying widgets of a change in the DPI.
    /// </summary>

    public static void Broadcast(string funcName)
    {
        for (int i = 0, imax = mRoots.Count; i < imax; ++i)
        {
            UIRoot root = mRoots[i];
            if (root != null) root.BroadcastMessage(funcName, SendMessageOptions.DontRequireReceiver);
        }
    }

    public static void Broadcast(string funcName, object param)
    {
        // A null parameter sends nothing at all, not even the parameterless message.
        if (param != null)
        {
            for (int i = 0, imax = mRoots.Count; i < imax; ++i)
            {
                UIRoot root = mRoots[i];
                if (root != null) root.BroadcastMessage(funcName, param, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    /// <summary>
    /// Game object's layer should be used to determine its scaling. If it's anything but the default, it should shrink.
    /// </summary>

    static public float GetPixelSizeAdjustment(GameObject go)
    {
        UIRoot root = NGUITools.FindInParents<UIRoot>(go);
        return (root != null) ? root.pixelSizeAdjustment : 1f;
    }

    /// <summary>
    /// Retrieves the amount of pixel adjustment necessary for this UIRoot for its current height.
    /// </summary>

    public float GetPixelSizeAdjustment(int height)
    {
        height = Mathf.Max(2, height);

        if (scalingStyle == Scaling.FixedSize)
        {
            // With a 720 fixed height on a 1080 screen this gives 720/1080, about 0.667.
            return manualHeight / (float)height;
        }
        else if (scalingStyle == Scaling.FixedSizeOnMobiles)
        {
            return manualHeight / (float)height;
        }
        else if (height < minimumHeight)
        {
            return minimumHeight / (float)height;
        }
        else if (height > maximumHeight)
        {
            return maximumHeight / (float)height;
        }
        return 1f;
    }

    /// <summary>
    /// Called when the UIRoot is being destroyed.
    /// </summary>

    void OnDestroy() { mRoots.Remove(this); }

    /// <summary>
    /// Hidden from the inspector; only read and cleared in Awake.
    /// </summary>
    [HideInInspector]
    public bool automatic = false;

    // Cached value for efficiency
    Transform mTrans;
    public static UIRoot instance;
    public static bool isCovering;
    void Start()
    {
        // Only the root carrying SVUIManager becomes the static instance used by the cloud
        // methods.
        if (GetComponent<SVUIManager>() != null) {
            instance = this;
        }

        UIOrthoCamera oc = GetComponentInChildren<UIOrthoCamera>();

        if (oc != null)
        {
            Camera cam = oc.gameObject.GetComponent<Camera>();

            // The ortho camera script is turned off and size set to 1, so the camera spans 2 units
            // vertically, matching the scale Update applies.
            oc.enabled = false;
            if (cam != null)
            {
                cam.orthographicSize = 1f;
            }
        }
    }

    void Update()
    {
        if (mTrans != null)
        {
            float initialHeight = activeHeight;

            if (initialHeight > 0f)
            {
                // Scales the root so activeHeight pixels fill 2 units; at 720 the scale is 2/720,
                // about 0.00278.
                float adjustedHeight = 2f / initialHeight;
                Vector3 localScale = mTrans.localScale;

                // Writes only on a real change, to avoid dirtying the transform every frame.
                if (Mathf.Abs(localScale.x - adjustedHeight) > float.Epsilon ||
                    Mathf.Abs(localScale.y - adjustedHeight) > float.Epsilon ||
                    Mathf.Abs(localScale.z - adjustedHeight) > float.Epsilon)
                {
                    mTrans.localScale = new Vector3(adjustedHeight, adjustedHeight, adjustedHeight);
                }
            }
        }
    }
    public Animation yun;
    public GameObject loadingText;
    public GameObject ftueBg;
    public UILabel label;
    public Scaling scalingStyle = Scaling.FixedSize;
    public int manualHeight = 720;
    public int minimumHeight = 320;
    public int maximumHeight = 1536;
}
