using UnityEngine;

/// <summary>
/// Values kept across runs, in PlayerPrefs.
/// </summary>
public static class PersistentStorage {
	
	/// <summary>
	/// The stored value, converted like MessageData.Read; a key never stored reads as T's default,
	/// a string as empty.
	/// </summary>
	public static T Read<T>(string key){
		if (!PlayerPrefs.HasKey(key)){
			return MessageData.ConvertTo<T>(null);
		}
		
		System.Type type = typeof(T);
		if (type == typeof(bool)){
			return (T)(object)(PlayerPrefs.GetInt(key) != 0);
		}
		if (type == typeof(int) || type.IsEnum){
			return MessageData.ConvertTo<T>(PlayerPrefs.GetInt(key));
		}
		if (type == typeof(float)){
			return MessageData.ConvertTo<T>(PlayerPrefs.GetFloat(key));
		}
		return MessageData.ConvertTo<T>(PlayerPrefs.GetString(key));
	}
}
