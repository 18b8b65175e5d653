/*
 * Repeatable method attribute that records a subscription a method handles: condition, rationale,
 * domain, message name and argument descriptions.
 */
using System;

[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public class SubscriptionDocumentation : Attribute {
	
	public string condition;
	public string rationale;
	public string domain;
	public string message;
	public string[] args;
	
	public SubscriptionDocumentation(string condition, string rationale, string domain, string message, params string[] args){
		this.condition = condition;
		this.rationale = rationale;
		this.domain = domain;
		this.message = message;
		this.args = args;
	}
	
	static string separator = ",";
	
	public new string ToString(){
		string result = condition + separator + rationale + separator + domain + separator + message;
		// Each argument description is appended after the message name, separated by commas.
		foreach (string arg in args){
			result = result + separator + arg;
		}
		return result;
	}
	
	public static int Compare(SubscriptionDocumentation x, SubscriptionDocumentation y){
		// A null on either side compares as equal; otherwise the order follows the message name
		// only.
		if (x == null || y == null){
			return 0;
		}
		return string.Compare(x.message, y.message);
	}
}
