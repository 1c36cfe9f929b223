/*
 * Spawns an icon for an awarded resource amount, flies it out, then sends it along a curve to its
 * HUD readout or a target, and grants the amount on the way. Start runs init, which picks the
 * sprite and its atlas, sizes the icon, books the amount, adds particles and starts playFlyAni.
 * That flight ends in collect, or init reaches collect directly when flyPos is zero. Collect's
 * sequence calls OnReachHudReadout when the icon arrives and OnCollectAnimationComplete at the
 * end, which destroys the object. Unless granted immediately, the amount is parked in the
 * "doobers" inventory and moved to "currency" on arrival.
 */
using System;
using CYRINO.Dravalin.ZLocalization;

public class TaskDoober : UnityEngine.MonoBehaviour
{
    public string resourceType = "coin";
    public int amount = 10;
    public bool enableDooberSize = true;
    public UnityEngine.Vector3 customSize = UnityEngine.Vector3.zero;
    public float collectionTime = 0.7f;
    public UnityEngine.Color textColor = new UnityEngine.Color(1, 1, 1);
    public float flyTime = 0.5f;
    /// <summary>
    /// World point of the first flight; zero skips that flight. Before use, its x is replaced by
    /// this doober's offset within its group. Afterwards it is also where the amount text spawns.
    /// </summary>
    public UnityEngine.Vector3 flyPos = new UnityEngine.Vector3(0.6f, -0.1f, -1f);
    /// <summary>
    /// Zero means collect asks getDesPos for the destination. Any other value is flown to as given.
    /// </summary>
    public UnityEngine.Vector3 desPos = UnityEngine.Vector3.zero;
    /// <summary>
    /// Factor for the short pop tween, so 1.5 grows the icon to 150% of its scale over 0.1 s.
    /// </summary>
    public float maxScaleDivisor = 1.5f;
    public bool showParticle = true;
    public bool showDesc = true;
    public string _atlasName = string.Empty;
    public int dooberAmount; // the total amount of dooberAmount if it is a group .
    public int index; // if this doober is in a group, it will be the index of this doober, otherwise, it will 0;
    [UnityEngine.SerializeField] private UISprite _sprite;
    public bool grantImmediately;
    /// <summary>
    /// Seconds the icon holds still before the collect flight. When there was no first flight, the
    /// pop tween plays during this pause.
    /// </summary>
    public float pauseTime;
    public string spriteName;
 
    SVInventory _dooberInventory;

    /// <summary>
    /// Static, so every doober's getDesPos reads the target stored by the most recent init with a
    /// non-empty resource type.
    /// </summary>
    private static UnityEngine.GameObject _dooberTarget = null;
    /// <summary>
    /// Set only by getDesPos when a HUD anchor is found. It lets addDesc skip the text and makes
    /// OnCollectAnimationComplete raise the HUD event.
    /// </summary>
    private bool _destinationIsHUD;
    /// <summary>
    /// Static and invoked by every doober that reaches its readout, so a group of five invokes it
    /// five times.
    /// </summary>
    public static Action FinishCallback;
    private void Start()
    {
        init();
    }

    private void Update()
    {

    }

    private void init()
    {
        if (resourceType != string.Empty)
            _dooberTarget = SVDooberTarget.GetDooberTargetForItem(resourceType);

        // This local shadows the field. An empty field takes the icon from the item prototype. A
        // missing prototype or atlas destroys the doober before any inventory is touched.
        string spriteName = string.Empty;
        if(this.spriteName == string.Empty)
        {
            ProtoInventoryItem protoItem = SVProtoDatabase.GetDataByTypeAndId<ProtoInventoryItem>(resourceType);
            if (protoItem == null)
            {
                remove();
                return;
            }
            spriteName = protoItem.icon;
        }
        else
        {
            spriteName = this.spriteName;
        }

        UIAtlas atlasIcon = null;

        atlasIcon = SVUIManager.Instance.GetAtlasForSpriteName(spriteName, _atlasName);
        if (atlasIcon == null)
        {
            remove();
            return;
        }
        _sprite = NGUITools.AddSprite(gameObject, atlasIcon, spriteName);
        _sprite.MakePixelPerfect();

        // Keeps the aspect ratio and sets the longer side to DooberSize. For example, a scale of
        // (64, 32) with DooberSize 48 becomes (48, 24).
        if (enableDooberSize && customSize == UnityEngine.Vector3.zero)
        {
            float dooberSize = SVUIManager.Instance.DooberSize;
            UnityEngine.Vector3 newScale = _sprite.cachedTransform.localScale;
            if (newScale.x > newScale.y)
            {
                newScale.y *= dooberSize / newScale.x;
                newScale.x = dooberSize;
            }
            else
            {
                newScale.x *= dooberSize / newScale.y;
                newScale.y = dooberSize;
            }
            _sprite.cachedTransform.localScale = newScale;
        }
        else if (customSize != UnityEngine.Vector3.zero)
        {
            // A nonzero customSize wins even when enableDooberSize is on. With enableDooberSize
            // off and customSize zero, the pixel-perfect size stays.
            _sprite.cachedTransform.localScale = customSize;
        }


        //Updated to add to inventory at the end instead.
        if (grantImmediately)
        {
            // The currency is granted now, so OnReachHudReadout grants nothing later.
            SVPlayer.Instance.GetInventory("currency").Add(resourceType, amount, "dooberImmediate", false);
        }
        else
        {
            // The amount is parked here until arrival. If this inventory is missing, nothing is
            // parked, but OnReachHudReadout still adds the currency.
            _dooberInventory = SVPlayer.Instance.GetInventory("doobers");
            if (_dooberInventory != null)
                _dooberInventory.Add(resourceType, amount, "dooberNormal", false);
        }

        addParticle();
        playFlyAni();
    }

    private void addParticle()
    {
        if (!showParticle)
            return;

        SVParticleEffectManager pm = SVParticleEffectManager.Instance;

        // Both effects are children of the sprite, so they move, scale and fade with it. A prefab
        // that isn't found is skipped.
        UnityEngine.GameObject go = pm.GetPrefab("Doober_Sparkle_01");
        if (go != null)
        {
            UnityEngine.Transform t2 = ((UnityEngine.GameObject)UnityEngine.Object.Instantiate(go)).transform;
            t2.parent = _sprite.transform;
            t2.localPosition = _sprite.transform.localPosition;
            t2.localRotation = UnityEngine.Quaternion.identity;
        }

        go = pm.GetPrefab("Doober_Godrays");
        if (go != null)
        {
            UnityEngine.Transform t3 = ((UnityEngine.GameObject)UnityEngine.Object.Instantiate(go)).transform;
            t3.parent = _sprite.transform;
            t3.localPosition = UnityEngine.Vector3.zero;
            t3.localRotation = UnityEngine.Quaternion.identity;
            t3.localScale = UnityEngine.Vector3.one;
        }
    }

    private void playFlyAni()
    {
        if (flyPos == UnityEngine.Vector3.zero)
        {
            collect();
            return;
        }
        //Spread all dooberAmount to an arc curve horizontally.
        flyPos.x = getPosXInList(index, dooberAmount, flyPos.x);

        // The fanned-out x is now in flyPos. The follower is switched off so only the tween
        // positions the sprite.
        GetComponent<SVUIFollowTarget>().enabled = false;

        // When the pop and the flight both finish, the sequence hands over to collect.
        Holoville.HOTween.Sequence mySequence = new Holoville.HOTween.Sequence(new Holoville.HOTween.SequenceParms().OnComplete(collect));
        UnityEngine.Vector3[] path = new UnityEngine.Vector3[] { flyPos };

        mySequence.Append(Holoville.HOTween.HOTween.To(_sprite.cachedTransform, 0.1f,
            new Holoville.HOTween.TweenParms()
                .Prop("localScale", _sprite.cachedTransform.localScale * maxScaleDivisor)
                .Ease(Holoville.HOTween.EaseType.EaseInOutElastic)));

        // Later members of a group fly faster. The factor is 1.0 at index 0 and 0.85 at index 3,
        // and it stops at 0.75 from index 5, so flyTime 0.5 gives 0.5, 0.425 and 0.375 seconds.
        mySequence.Append(Holoville.HOTween.HOTween.To(_sprite.cachedTransform, flyTime * UnityEngine.Mathf.Max(0.75f, 1 - index * 0.05f),
            new Holoville.HOTween.TweenParms()
                .Prop("position", new Holoville.HOTween.Plugins.PlugVector3Path(path, Holoville.HOTween.PathType.Curved))
                .Ease(Holoville.HOTween.EaseType.EaseOutExpo)));

        mySequence.Play();
    }

    private void collect()
    {
        //remove the Script SVUIFollowTarget, or it will update its location all the time..
        GetComponent<SVUIFollowTarget>().enabled = false;

        // Only this lookup sets _destinationIsHUD, so a preset desPos leaves it false.
        if (desPos == UnityEngine.Vector3.zero)
        {
            desPos = getDesPos();
        }

        // The move ends at 1.2 × 32 = 38.4, and the icon then settles to 32 over 0.3 s.
        UnityEngine.Vector3 scaleSmall = new UnityEngine.Vector3(32f, 32f, 32f);

        Holoville.HOTween.Sequence mySequence = new Holoville.HOTween.Sequence(new Holoville.HOTween.SequenceParms().OnComplete(OnCollectAnimationComplete));

        UnityEngine.Vector3 currentPos = _sprite.cachedTransform.position;
        UnityEngine.Vector3 middlePosX = new UnityEngine.Vector3(desPos.x, currentPos.y, currentPos.z);
        UnityEngine.Vector3 middlePosY = new UnityEngine.Vector3(currentPos.x, desPos.y, currentPos.z);

        // Bends each member's curve differently. The path's middle point lies between (desX, curY)
        // and (curX, desY) at 0.25 for index 0 and 0.35 for index 4, up to 0.45 from index 8.
        float tRate = UnityEngine.Mathf.Min(0.45f, 0.25f + index * 0.025f);
        UnityEngine.Vector3[] path = new UnityEngine.Vector3[2];
        path[0] = UnityEngine.Vector3.Lerp(middlePosX, middlePosY, tRate);
        // Keeps the icon at its current depth for the whole flight.
        desPos.z = currentPos.z;
        path[1] = desPos;

        if (pauseTime > 0)
        {
            mySequence.AppendInterval(pauseTime);
            if (flyPos == UnityEngine.Vector3.zero)
            {
                mySequence.Insert(0, Holoville.HOTween.HOTween.To(_sprite.cachedTransform, 0.1f,
                    new Holoville.HOTween.TweenParms()
                        .Prop("localScale", _sprite.cachedTransform.localScale * maxScaleDivisor)
                        .Ease(Holoville.HOTween.EaseType.EaseInOutElastic)));
            }
        }

        // OnReachHudReadout fires when the move ends, before the shrink and the fade, so the
        // inventory changes as the icon touches the readout.
        mySequence.Append(Holoville.HOTween.HOTween.To(_sprite.cachedTransform, collectionTime * UnityEngine.Mathf.Max(0.75f, 1 - index * 0.05f),
            new Holoville.HOTween.TweenParms()
                .Prop("position", new Holoville.HOTween.Plugins.PlugVector3Path(path, Holoville.HOTween.PathType.Curved))
                .Prop("localScale", scaleSmall * 1.2f)
                .Ease(Holoville.HOTween.EaseType.EaseInExpo)
                .OnComplete(OnReachHudReadout)));
        mySequence.Append(Holoville.HOTween.HOTween.To(_sprite.cachedTransform, 0.3f,
            new Holoville.HOTween.TweenParms().Prop("localScale", scaleSmall)));
        // Inserted at an absolute time. Because the move lasts at most collectionTime, the fade
        // starts at or after the move ends.
        mySequence.Insert(collectionTime + pauseTime, Holoville.HOTween.HOTween.To(_sprite, 0.3f,
            new Holoville.HOTween.TweenParms().Prop("alpha", 0)));

        mySequence.Play();

        // The text and the collected event fire as the collect flight starts, not when the icon
        // arrives.
        addDesc(_sprite.transform.position);
        SVDoober.RaiseDooberCollected(resourceType);
    }

    private void addDesc(UnityEngine.Vector3 position)
    {
        if (!showDesc)
            return;

        // When the icon flies to a HUD readout, only these resource types and visit mode still get
        // text. Other destinations always show it.
        if (!_destinationIsHUD || resourceType == "xp" || resourceType == "Event_Points" || resourceType == "coin" || resourceType == "key" || SVGameManager.VisitMode)
        {
            string str = string.Empty;
            if (resourceType != string.Empty)
            {
                // The localization key is chosen by the sign of amount. For example, -5 uses
                // "doober_negative".
                str = ZLoc.T2("App", amount < 0 ? "doober_negative" : "doober_positive",
                      "count", amount, "thing", ZLoc.TK("Item", resourceType + "_name", string.Empty, amount));
            }
            else
                str = "+" + amount + "贡献值";

            // Text appears where the icon was sent on its first flight, or at the icon itself when
            // that flight was skipped.
            if (SVFlyOffTextManager.Instance != null)
                SVFlyOffTextManager.Instance.SpawnText(str, flyPos == UnityEngine.Vector3.zero ? position : flyPos, 1.5f, textColor, false, false, null, false);
        }
    }

    private void remove()
    {
        UnityEngine.Object.Destroy(gameObject);
    }

    /// <summary>
    /// The slots are spaced one width apart and centred on 0. For example, amount 3 with width 0.6
    /// gives -0.6, 0 and 0.6; amount 4 gives -0.9, -0.3, 0.3 and 0.9. A negative index or
    /// non-positive amount gives 0.
    /// </summary>
    private float getPosXInList(int index, int amount, float width)
    {
        //Amount under 0, or the index out of range ,return default.
        if (index < 0 || amount <= 0)
            return 0;

        //Amount of doober is odd, the middle doober is at 0 place. And the float of start doober position is minus.
        float halfOfTotalWidth = (amount - 1) / 2 * width + (amount - 1) % 2 * width/2;
        //Each time, add one width,
        float posX = index * width - halfOfTotalWidth;// Start at farthest distance to the right..
        return posX;
    }

    private UnityEngine.Vector3 getDesPos()
    {
        UnityEngine.Vector3 vector = UnityEngine.Vector3.zero;
        //Is connected to a HUD item.
        JZHudResourceDisplay currentResourceDisplay = SVUIManager.Instance.CurrentHud.GetHudDisplayForResourceName(resourceType);
        // A display without an anchor leaves the vector at zero; it doesn't fall back to the
        // target.
        if (currentResourceDisplay != null)
        {
            if (currentResourceDisplay.DooberAnchor != null)
            {
                _destinationIsHUD = true;
                vector = currentResourceDisplay.DooberAnchor.transform.position;
            }
        }
        //Else use target.
        else
        {
            if (_dooberTarget != null)
            {
                // Projects the target through the main camera to viewport space, then into the HUD
                // camera's world, so the icon flies to where the target appears on screen.
                vector = UnityEngine.Camera.main.WorldToViewportPoint(_dooberTarget.transform.position);
                vector = SVUIManager.Instance.HudCamera.ViewportToWorldPoint(vector);
            }
        }
        //There is no HUD no are doobertarget.
        if (vector == UnityEngine.Vector3.zero)
        {
            // Use top left as destination if destination is nowhare.
            vector = SVUIManager.Instance.HudCamera.ViewportToWorldPoint(new UnityEngine.Vector3(0f, 1f, SVUIManager.Instance.HudCamera.nearClipPlane));
            vector = new UnityEngine.Vector3(-1, 1, 0.1f);
        }
        return vector;
    }

    private void OnCollectAnimationComplete()
    {
        // The HUD event is raised only when getDesPos found a HUD anchor.
        if (_destinationIsHUD)
            SVDoober.RaiseDooberToHUDTweenComplete(resourceType);

        // Destroy self.
        remove();

    }

    private void OnReachHudReadout()
    {
        // Moves the parked amount into currency on arrival. The currency is added even when no
        // doobers inventory held it.
        if (!grantImmediately)
        {
            SVPlayer.Instance.GetInventory("currency").Add(resourceType, amount, "dooberAnimFinished", false);
            if (_dooberInventory != null)
            {
                _dooberInventory.Remove(resourceType, amount, "dooberAnimFinished");
            }
        }
        if (FinishCallback != null)
        {
            FinishCallback.Invoke();
        }
    }
}
