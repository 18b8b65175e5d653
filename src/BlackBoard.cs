using System.Collections.Generic;

/// <summary>
/// Named boards of named values that scripts share without holding references to each other,
/// usually a board per object name. A write is readable at once.
/// </summary>
public static class BlackBoard {
	
	static Dictionary<string, Dictionary<string, object>> boards = new Dictionary<string, Dictionary<string, object>>();
	
	public static void Write(string board, string field, object value){
		Dictionary<string, object> fields;
		if (!boards.TryGetValue(board, out fields)){
			fields = new Dictionary<string, object>();
			boards[board] = fields;
		}
		fields[field] = value;
	}
	
	/// <summary>
	/// Converts like MessageData.Read; a field never written reads as T's default, a string as empty.
	/// </summary>
	public static T Read<T>(string board, string field){
		Dictionary<string, object> fields;
		object value = null;
		if (board != null && boards.TryGetValue(board, out fields)){
			fields.TryGetValue(field, out value);
		}
		return MessageData.ConvertTo<T>(value);
	}
	
	/// <summary>
	/// Takes one field off a board, so GetAllBoardsContaining no longer lists the board for it.
	/// </summary>
	internal static void Remove(string board, string field){
		Dictionary<string, object> fields;
		if (board != null && boards.TryGetValue(board, out fields)){
			fields.Remove(field);
		}
	}
	
	public static void Clear(string board){
		if (board != null){
			boards.Remove(board);
		}
	}
	
	public static void Commit(){
		// Writes are readable at once, so there is nothing left to publish.
	}
	
	public static string[] GetAllBoardNames(){
		return new List<string>(boards.Keys).ToArray();
	}
	
	public static string[] GetAllFieldsFromBoard(string board){
		Dictionary<string, object> fields;
		if (board == null || !boards.TryGetValue(board, out fields)){
			return new string[0];
		}
		return new List<string>(fields.Keys).ToArray();
	}
	
	public static string[] GetAllBoardsContaining(string field){
		List<string> names = new List<string>();
		foreach (KeyValuePair<string, Dictionary<string, object>> board in boards){
			if (board.Value.ContainsKey(field)){
				names.Add(board.Key);
			}
		}
		return names.ToArray();
	}
}
