using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The game's config data: the ProtoDatabase shipped as Resources/Config/ProtoDatabase, loaded by
/// the start-up. Each entry's id is its key in the database.
/// </summary>
public class SVProtoDatabase : MonoBehaviour
{
	private static Dictionary<string, ProtoData> datas = new Dictionary<string, ProtoData>();

	private void Awake()
	{
		SVStartupManager.AddInitializer(StartupInitializer, new object[0]);
	}

	private IEnumerator StartupInitializer()
	{
		Load(Resources.Load<TextAsset>("Config/ProtoDatabase").bytes);
		yield break;
	}

	public static void Load(byte[] serialized)
	{
		ProtoDatabase database;
		using (var stream = new MemoryStream(serialized))
			database = ProtoBuf.Serializer.Deserialize<ProtoDatabase>(stream);
		datas = database.datas ?? new Dictionary<string, ProtoData>();
		foreach (var entry in datas)
			entry.Value.id = entry.Key;
	}

	/// <summary>
	/// Null for a null or unknown id, or an entry of another type.
	/// </summary>
	public static T GetDataByTypeAndId<T>(string id) where T : ProtoData
	{
		ProtoData data;
		return id != null && datas.TryGetValue(id, out data) ? data as T : null;
	}

	public static ProtoLevel GetProtoLevelForLevel(int level)
	{
		foreach (var data in datas.Values)
		{
			var protoLevel = data as ProtoLevel;
			if (protoLevel != null && protoLevel.level == level)
				return protoLevel;
		}
		return null;
	}

	/// <summary>
	/// The value of the setting of that id, or null.
	/// </summary>
	public static object GetSetting(string id)
	{
		var setting = GetDataByTypeAndId<ProtoSetting>(id);
		return setting == null ? null : setting.value;
	}
}
