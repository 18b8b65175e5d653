/*
 * Repeatable method attribute that records a message a method sends: when, why, its domain and
 * name, and argument descriptions.
 */
using System;

[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public class MessageDocumentation : Attribute {
	
	public string condition;
	public string rationale;
	public string domain;
	public string message;
	public string[] args;
	
	public MessageDocumentation(string condition, string rationale, string domain, string message, params string[] args){
		this.condition = condition;
		this.rationale = rationale;
		this.domain = domain;
		this.message = message;
		this.args = args;
	}
	
	static string separator = ",";
	
	/// <summary>
	/// new hides rather than overrides, so a call through an object or Attribute reference gets the
	/// base ToString. This version joins all the fields with commas.
	/// </summary>
	public new string ToString(){
		string result = condition + separator + rationale + separator + domain + separator + message;
		foreach (string arg in args){
			result = result + separator + arg;
		}
		return result;
	}
	
	public static int Compare(MessageDocumentation x, MessageDocumentation y){
		if (x == null || y == null){
			return 0;
		}
		return string.Compare(x.message, y.message);
	}
}
