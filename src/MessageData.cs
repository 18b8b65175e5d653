using System;
using UnityEngine;

/// <summary>
/// One argument of a Dispatcher message, read back as the type the subscriber asks for.
/// </summary>
public class MessageData {
	
	object value;
	
	public MessageData(object value){
		this.value = value;
	}
	
	public T Read<T>(){
		return ConvertTo<T>(value);
	}
	
	/// <summary>
	/// The conversion MessageData and BlackBoard share: the value itself when it is a T; null as
	/// T's default (a string as empty); a number or enum as the number or enum asked for
	/// (fractions cut off like a cast); a Vector3 as a Vector2 and back.
	/// </summary>
	internal static T ConvertTo<T>(object value){
		if (value is T){
			return (T)value;
		}
		
		Type type = typeof(T);
		if (value == null){
			return type == typeof(string) ? (T)(object)string.Empty : default(T);
		}
		
		if (type == typeof(Vector2) && value is Vector3){
			Vector3 v = (Vector3)value;
			return (T)(object)new Vector2(v.x, v.y);
		}
		if (type == typeof(Vector3) && value is Vector2){
			Vector2 v = (Vector2)value;
			return (T)(object)new Vector3(v.x, v.y, 0f);
		}
		
		if (IsNumeric(value.GetType())){
			if (value is float || value is double || value is decimal){
				if (type.IsEnum || IsIntegral(type)){
					value = Math.Truncate(System.Convert.ToDouble(value));
				}
			}
			if (type.IsEnum){
				return (T)Enum.ToObject(type, System.Convert.ToInt64(value));
			}
			if (IsNumeric(type)){
				return (T)System.Convert.ChangeType(value, type);
			}
		}
		
		throw new InvalidCastException("Cannot read a " + value.GetType().Name + " as " + type.Name);
	}
	
	/// <summary>
	/// Numbers and enums (an enum's type code is its underlying number's).
	/// </summary>
	static bool IsNumeric(Type type){
		TypeCode code = Type.GetTypeCode(type);
		return code >= TypeCode.SByte && code <= TypeCode.Decimal;
	}
	
	static bool IsIntegral(Type type){
		TypeCode code = Type.GetTypeCode(type);
		return code >= TypeCode.SByte && code <= TypeCode.UInt64;
	}
}
