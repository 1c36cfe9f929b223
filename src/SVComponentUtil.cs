/*
 * Static helpers that turn every MonoBehaviour on a GameObject on or off together. Both public
 * methods go through one shared setter.
 */
using UnityEngine;

public class SVComponentUtil : MonoBehaviour
{
    public static void DisableAllComponents(GameObject gameObject)
    {
        SetAllComponentsEmabled(gameObject, false);
    }

    public static void EnableAllComponents(GameObject gameObject)
    {
        SetAllComponentsEmabled(gameObject, true);
    }

    private static void SetAllComponentsEmabled(GameObject gameObject, bool value)
    {
        // Only components derived from MonoBehaviour are changed, so built-in components such as
        // renderers keep their state.
        MonoBehaviour[] components = gameObject.GetComponents<MonoBehaviour>();
        foreach (MonoBehaviour member in components)
        {
            member.enabled = value;
        }
    }
}
