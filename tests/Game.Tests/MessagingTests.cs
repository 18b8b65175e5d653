using UnityEngine;
using Xunit;

public class MessagingTests : SceneTest {
	
	[Fact]
	public void Smoke(){
		var heard = Listen("Player", "PlayerDidSpawn");
		Engine.Step();
		Assert.Empty(heard);
	}
}
