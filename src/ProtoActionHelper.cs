/*
 * Collects every type in the assemblies UnityScriptHelper exposes that derives from
 * SVProtoActionController.
 */
using System;
using System.Linq;
using System.Reflection;

public static class ProtoActionHelper
{
	public static Type[] GetActionTypes()
	{
		var baseType = typeof(SVProtoActionController);
		return UnityScriptHelper.Assemblies.SelectMany(c => c.GetTypes()).Where(x => x.IsSubclassOf(baseType)).ToArray();
	}
}
