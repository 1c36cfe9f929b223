/*
 * Each frame, copies ColorChannel onto the UIWidget on the same GameObject.
 */
using UnityEngine;

public class SVColorCopy : MonoBehaviour
{
    public Color ColorChannel;
    private UIWidget _widget;

    void Start()
    {
        _widget = this.gameObject.GetComponent<UIWidget>();
    }

    void Update()
    {
        this._widget.color = this.ColorChannel;
    }
}
