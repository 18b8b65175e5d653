/// <summary>
/// A message waiting to be sent: its domain, its name and its arguments. Sent at once by the
/// Dispatcher or later by a Timer.
/// </summary>
public class Publisher {
	
	public string domain;
	public string message;
	public object[] args;
	
	public Publisher(string domain, string message, params object[] args){
		this.domain = domain;
		this.message = message;
		// A lone null argument arrives as a null array; it means no arguments.
		this.args = args ?? new object[0];
	}
	
	/// <summary>
	/// One MessageData per argument, in order.
	/// </summary>
	internal MessageData[] MakeData(){
		MessageData[] data = new MessageData[args.Length];
		for (int i = 0; i < args.Length; i++){
			data[i] = new MessageData(args[i]);
		}
		return data;
	}
}
