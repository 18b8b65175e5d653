using UnityEngine;

/// <summary>
/// Publishes what the playfield object is (ropable, collectable, lethal, its material) and where
/// it is on the blackboard under its name, so other scripts can find it without a reference.
/// </summary>
public class PlayfieldObject : GameScript {
	
	/// <summary>
	/// What the rope hits, for the particles RopeParticleRenderer shows.
	/// </summary>
	public enum MaterialType {
		None,
		Concrete,
		ConcreteBreak,
		Dusty,
		WoodBreak,
		Wood
	}
	
	public bool isRopable;
	public bool isCollectable;
	public bool isLethal;
	public MaterialType materialType;
	
	bool hasHadRopeConnection;
	
	public new void Start(){
		base.Start();
		Subscribe(name, "SetLethality", new SubscriptionCallback(SetLethality));
		Subscribe(name, "RopeThrownTo", new SubscriptionCallback(RopeThrownTo));
		UpdateBlackboardAttributes();
	}
	
	void Update(){
		BlackBoard.Write(name, "Position", transform.position);
	}
	
	/// <summary>
	/// Writes the flags, the material and the position under the object's name. Only a lethal
	/// object carries IsLethal: BritneyExpressions counts every board holding it as a danger.
	/// </summary>
	public void UpdateBlackboardAttributes(){
		BlackBoard.Write(name, "IsRopable", isRopable);
		BlackBoard.Write(name, "IsCollectable", isCollectable);
		if (isLethal){
			BlackBoard.Write(name, "IsLethal", true);
		} else {
			BlackBoard.Remove(name, "IsLethal");
		}
		BlackBoard.Write(name, "MaterialType", materialType);
		BlackBoard.Write(name, "Position", transform.position);
	}
	
	void SetLethality(Subscription subscription){
		isLethal = subscription.data[0].Read<bool>();
		UpdateBlackboardAttributes();
	}
	
	/// <summary>
	/// The first time the player's rope connects here, reports it with the object's position for
	/// the connection combos.
	/// </summary>
	void RopeThrownTo(Subscription subscription){
		if (hasHadRopeConnection || subscription.data.Length == 0 || subscription.data[0].Read<string>() != "Player"){
			return;
		}
		hasHadRopeConnection = true;
		SendMessage("Player", "DidFirstTimeRopeConnection", name, transform.position);
	}
}
