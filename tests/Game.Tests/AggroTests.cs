/*
 * Drives the aggro and attractor components through the simulated scene and checks what they leave
 * on the blackboard, in listened messages and in positions. Each test builds its objects with the
 * SceneTest helpers, advances time with Engine.Run or Engine.Step, and then reads the results. The
 * expected numbers follow from the ranges, strengths and distances the test sets.
 */
using System;
using UnityEngine;
using Xunit;

public class AggroTests : SceneTest {
	
	/// <summary>
	/// Each object's aggro is read back from the blackboard under its own name and the key Aggro.
	/// </summary>
	static float Aggro(string name){
		return BlackBoard.Read<float>(name, "Aggro");
	}
	
	[Fact]
	public void Aggro_NearPlayerRisesDecaysAndSpreadsToGroupAndNeighbours(){
		GameObject player = Player(new Vector3(2, 0, 0));
		GameObject wolf = Make("Wolf", Vector3.zero, typeof(PlayfieldObject), typeof(RangeAggro), typeof(DecayAggro), typeof(SocialAggro));
		wolf.GetComponent<RangeAggro>().range = 5f;
		wolf.GetComponent<SocialAggro>().range = 1f; // near enough to hear only its own gain
		Make("Packmate", new Vector3(20, 0, 0), typeof(PlayfieldObject), typeof(GroupAggro)).GetComponent<GroupAggro>().groupMembers = new System.Collections.Generic.List<string> { "Wolf" };
		Make("Stranger", new Vector3(20, 0, 0), typeof(PlayfieldObject), typeof(GroupAggro)).GetComponent<GroupAggro>().groupMembers = new System.Collections.Generic.List<string> { "Other" };
		Make("Neighbour", new Vector3(-3, 0, 0), typeof(PlayfieldObject), typeof(SocialAggro)).GetComponent<SocialAggro>().range = 4f;
		Make("Loner", new Vector3(-5, 0, 0), typeof(PlayfieldObject), typeof(SocialAggro)).GetComponent<SocialAggro>().range = 4f;
		var gains = Listen("Aggro", "DidGainAggro");
		Engine.Run(1f);
		// One gain per step over one second gives 60 messages. Each carries 3/60, so the wolf
		// gains 3 a second. Ending at 2 fits a decay of 1 a second.
		Assert.Equal(60, gains.Count);
		Assert.Equal("Wolf", gains[0][0].Read<string>());
		Assert.Equal(3f / 60, gains[0][1].Read<float>(), 4);
		Assert.Equal(2f, Aggro("Wolf"), 1);
		// The packmate lists Wolf as a group member and so matches it. The stranger lists another
		// name and stays at 0.
		Assert.Equal(Aggro("Wolf"), Aggro("Packmate"), 1);
		// The neighbour is 3 away with range 4 and ends at the wolf's full gain of 3, with no
		// decay of its own. The loner is 5 away and hears nothing.
		Assert.Equal(3f, Aggro("Neighbour"), 1);
		Assert.Equal(0f, Aggro("Stranger"));
		Assert.Equal(0f, Aggro("Loner"));
		
		// At x 9 the player is past the wolf's range of 5, so the wolf only decays, from 2 to 1.
		// The packmate and the neighbour keep what they had.
		player.transform.position = new Vector3(9, 0, 0);
		Engine.Run(1f);
		Assert.Equal(1f, Aggro("Wolf"), 1);
		Assert.Equal(2f, Aggro("Packmate"), 1);
		Assert.Equal(3f, Aggro("Neighbour"), 1);
	}
	
	/// <summary>
	/// A moth 5 away is pulled 0.4 toward a ball of opposite polarity, or pushed 0.4 away from a
	/// like one. At 2.5, inside 3, and at 11, past the ball's range of 10, it does not move.
	/// </summary>
	[Theory]
	[InlineData(5f, Attractor.Polarity.Negative, -0.4f)]
	[InlineData(5f, Attractor.Polarity.Positive, 0.4f)]
	[InlineData(2.5f, Attractor.Polarity.Negative, 0f)]
	[InlineData(11f, Attractor.Polarity.Negative, 0f)]
	public void Attractor_PullsOppositeAndPushesLikeBetweenThreeAndTheOthersRange(float x, Attractor.Polarity polarity, float moved){
		Attractor mine = Make("Moth", new Vector3(x, 0, 0), typeof(Attractor)).GetComponent<Attractor>();
		mine.polarity = polarity;
		mine.isMovableByAttractionForce = true;
		// The moth's own range of 0 keeps it from acting on the ball.
		mine.attractionRange = 0f;
		Attractor ball = Player(Vector3.zero, typeof(Attractor)).GetComponent<Attractor>();
		ball.attractionRange = 10f;
		ball.attractionStrength = 10f;
		var changes = Listen("Level", "AttractorChanged");
		Engine.Run(1f);
		Assert.Equal(x + moved, mine.transform.position.x, 1);
		// An AttractorChanged message whose fifth argument holds a new x must appear exactly when
		// the moth moved.
		Assert.Equal(moved != 0, changes.Exists(c => c[4].Read<Vector3>().x != x));
		Assert.Equal(Vector3.zero, ball.transform.position);
	}
	
	[Fact]
	public void Attractor_OneWokenLaterHearsTheOthersAndFollowsWhereTheyAreMoved(){
		Attractor ball = Player(Vector3.zero, typeof(Attractor)).GetComponent<Attractor>();
		ball.attractionRange = 20f;
		ball.attractionStrength = 50f;
		// The ball runs a step alone before the moth exists, so the moth must learn of the ball
		// after waking. Moving the ball below then drags the moth down too.
		Engine.Step();
		Attractor moth = Make("Moth", new Vector3(5, 0, 0), typeof(Attractor)).GetComponent<Attractor>();
		moth.polarity = Attractor.Polarity.Negative;
		moth.isMovableByAttractionForce = true;
		Engine.Run(0.5f);
		Assert.True(moth.transform.position.x < 4.5f);
		ball.transform.position = new Vector3(0, -8, 0);
		Engine.Run(1f);
		Assert.True(moth.transform.position.y < -0.2f);
	}
	
	[Fact]
	public void Attractor_MovedIntoTheRangeOfAStillOneFeelsIt(){
		Attractor ball = Player(Vector3.zero, typeof(Attractor)).GetComponent<Attractor>();
		ball.attractionRange = 10f;
		ball.attractionStrength = 10f;
		Attractor moth = Make("Moth", new Vector3(15, 0, 0), typeof(Attractor)).GetComponent<Attractor>();
		moth.polarity = Attractor.Polarity.Negative;
		moth.isMovableByAttractionForce = true;
		Engine.Run(0.5f);
		// The moth starts past the ball's range of 10 and feels nothing. Placed at 5, it ends 0.4
		// nearer, as in the attractor rows above.
		moth.transform.position = new Vector3(5, 0, 0);
		Engine.Run(1f);
		Assert.Equal(4.6f, moth.transform.position.x, 1);
	}
}
