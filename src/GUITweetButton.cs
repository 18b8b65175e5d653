using UnityEngine;
using System.Runtime.InteropServices;

public class GUITweetButton : GUIButton {
	public enum TweetType { MainscreenComposed, ResultScreen, Custom }
	
	public TweetType tweetType;
	public string customString;

#if UNITY_IPHONE

	[DllImport ("__Internal")]
	private static extern int _CanSendTweet ();

	[DllImport ("__Internal")]
	private static extern void _SendTweetUsingComposeView (string str);

#endif

	public void Start () {
		base.Start();
		
#if UNITY_IPHONE
		try {
			if (_CanSendTweet () == 0) {
				gameObject.SetActiveRecursively(false);
			}
		} catch (System.EntryPointNotFoundException) {}
#endif
	}
	
	public override void OnButton () {
		string largeString = customString;

		switch (tweetType) {
		case TweetType.MainscreenComposed:
			break;
		
		case TweetType.ResultScreen:
			break;
		}
		
#if UNITY_IPHONE
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			_SendTweetUsingComposeView (largeString);
		} else
#endif
		Debug.Log("Send tweet: |" + largeString + "| (" + largeString.Length + " chars)");
	}
}
