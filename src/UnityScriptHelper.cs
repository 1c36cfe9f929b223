/*
 * Collects once, at type initialization, the loaded assemblies whose full name contains
 * Assembly-CSharp.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class UnityScriptHelper {
    public static List<Assembly> Assemblies =
        System.AppDomain.CurrentDomain.GetAssemblies().Where(x => x.FullName.Contains("Assembly-CSharp")).ToList();
}
