using UnityEngine;
using System.Reflection;

/// <summary>
/// Base of the scripts that live on the playfield: caches the transform and the PlayfieldObject
/// beside it, and can publish its float members as the player's attributes.
/// </summary>
public class PlayfieldComponent : GameScript {
	
	protected Transform ourTransform;
	protected PlayfieldObject ourObject;
	Subscription attributeSubscription;
	
	/// <summary>
	/// Hides GameScript.Start, which it calls first; subclasses with their own Start call this one
	/// through base.Start.
	/// </summary>
	public new void Start(){
		base.Start();
		ourTransform = transform;
		ourObject = GetComponent<PlayfieldObject>();
	}
	
	/// <summary>
	/// Sends ("Player", "RegisterAttribute", name, value) for every public float field and settable
	/// float property the subclasses declare, then follows ("Player", "AttributeDidChange", name,
	/// value) by setting the member of that name.
	/// </summary>
	public void RegisterAttributes(){
		foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)){
			if (IsAttribute(field) && !field.IsInitOnly){
				SendMessage("Player", "RegisterAttribute", field.Name, (float)field.GetValue(this));
			}
		}
		foreach (PropertyInfo property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)){
			if (IsAttribute(property)){
				SendMessage("Player", "RegisterAttribute", property.Name, (float)property.GetValue(this, null));
			}
		}
		
		if (attributeSubscription == null){
			attributeSubscription = Subscribe("Player", "AttributeDidChange", new SubscriptionCallback(AttributeDidChange));
		}
	}
	
	/// <summary>
	/// Members declared below PlayfieldComponent only: a float field, or a float property with a
	/// getter and a public setter.
	/// </summary>
	bool IsAttribute(MemberInfo member){
		if (!member.DeclaringType.IsSubclassOf(typeof(PlayfieldComponent))){
			return false;
		}
		FieldInfo field = member as FieldInfo;
		if (field != null){
			return field.FieldType == typeof(float);
		}
		PropertyInfo property = (PropertyInfo)member;
		return property.PropertyType == typeof(float) && property.CanRead && property.GetSetMethod() != null
			&& property.GetIndexParameters().Length == 0;
	}
	
	void AttributeDidChange(Subscription subscription){
		string attribute = subscription.data[0].Read<string>();
		float value = subscription.data[1].Read<float>();
		
		FieldInfo field = GetType().GetField(attribute, BindingFlags.Public | BindingFlags.Instance);
		if (field != null && IsAttribute(field) && !field.IsInitOnly){
			field.SetValue(this, value);
			return;
		}
		PropertyInfo property = GetType().GetProperty(attribute, BindingFlags.Public | BindingFlags.Instance);
		if (property != null && IsAttribute(property)){
			property.SetValue(this, value, null);
		}
	}
}
