/*
 * Abstract touch-handling base for construction sites that adds no members of its own.
 */
using UnityEngine;

public abstract class SVConstructionSite : SVTouchBehavior
{
}
