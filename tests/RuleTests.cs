/*
 * Tests of the game rules, each driven through the host and helpers of Round. They check category
 * names by wind band, how land and a stronger storm drain wind, when a storm is gone, and the
 * score for beating a player. They also check how the earth copies and wrapping robots and clouds
 * handle the map seams, and where Continue takes the player.
 */
using UnityEngine;
using Xunit;

/// <summary>The rules that the jobs rest on.</summary>
public class RuleTests : Round
{
	[Fact]
	public void CategoryNamesFollowTheWindBands()
	{
		Run("play 2 Ann");
		(float mph, string name)[] bands =
		{
			(38.9f, "TROPICAL DEPRESSION"), (39f, "TROPICAL STORM"), (74f, "CATEGORY 1"), (96f, "CATEGORY 2"),
			(111f, "CATEGORY 3"), (130f, "CATEGORY 4"), (157f, "CATEGORY 5"), (200f, "MONSTER STORM"),
		};
		foreach ((float mph, string name) in bands)
		{
			Mine.windSpeed = mph;
			Assert.Equal(name, Mine.getCategoryName());
		}
	}

	[Fact]
	public void LandCountsOnceAFrameAndAStrongerStormDrainsByItsShare()
	{
		Run("play 2 Ann");
		Alone();
		Put(Mine, 10, 17);
		// The arrival frame goes first so that the drain is measured over one whole frame spent on
		// land.
		Engine.Frame();
		float before = Mine.windSpeed;
		Engine.Frame();
		Assert.Equal(before - 0.016f, Mine.windSpeed, 4);

		RobotUpdate robot = Robot(100f, 30, 32);
		// Two frames of touching come before the measured one; after that a 100 mph robot takes
		// 0.1 mph per frame.
		Touch(robot, 2f / 60);
		before = Mine.windSpeed;
		Touch(robot, 1f / 60);
		Assert.Equal(before - 0.1f, Mine.windSpeed, 4);
	}

	[Fact]
	public void TheStormIsGoneOnlyWhenItsWindReaches25()
	{
		Run("play 2 Ann");
		Alone();
		Put(Mine, 10, 5);
		Engine.Frame();
		// 25.02 less the 0.016 land drain gives 25.004, so the storm stays visible for one frame;
		// the next drain brings it to 24.988 and it disappears.
		Mine.windSpeed = 25.02f;
		Engine.Frame();
		Assert.True(Mine.GetComponent<MeshRenderer>().enabled);
		Engine.Frame();
		Assert.False(Mine.GetComponent<MeshRenderer>().enabled);
	}

	[Fact]
	public void ABeatenPlayerScores500Once()
	{
		GoOnline();
		Alone();
		// Bo's storm sits on the player's storm at 25 mph; the extra second below shows the 500
		// points are not added twice.
		Run("peer Bo 30 32 25", "peer Bo rpc hurcTrigger true", "wait 1");
		Assert.Equal(500, Main.scoreNum);
		Assert.Equal(1, Main.roundKilled);
		Assert.Contains("score 500", Run("wait 1"));
	}

	[Fact]
	public void EarthCopiesLeapfrogSoPosInEarthStaysOnTheMapPastBothSeams()
	{
		Run("play 2 Ann");
		Alone();
		Put(Mine, 85, 32);
		Run("move 1 0", "wait 3");
		float x = Mine.transform.position.x;
		// Both earth copies sit at 180 here, so posInEarth is the world x minus 180.
		Assert.InRange(x, 90f, 100f);
		Assert.Equal(new[] { 180f, 180f }, new[] { Main.earth.transform.position.x, Main.earthWest.transform.position.x });
		Assert.Equal(x - 180f, Mine.posInEarth.x, 0.06f);

		Put(Mine, -85, 32);
		Run("move -1 0", "wait 3");
		x = Mine.transform.position.x;
		Assert.InRange(x, -100f, -90f);
		Assert.Equal(new[] { -180f, -180f }, new[] { Main.earth.transform.position.x, Main.earthEast.transform.position.x });
		Assert.Equal(x + 180f, Mine.posInEarth.x, 0.06f);
	}

	[Fact]
	public void RobotsWrapAcrossTheSeamOntoTheOtherEarthHalf()
	{
		Run("play 2 Ann");
		Alone();
		RobotUpdate robot = Robot(30f, 89f, 20f);
		// Sensitivity 0 holds the robot to the set heading, so one second carries it across the
		// seam onto earthWest.
		robot.robotSensitivity = 0;
		robot.moveDirection = new Vector3(1, 0, 0);
		robot.moveSpeedScale = 1;
		Engine.Run(1);
		Assert.InRange(robot.transform.localPosition.x, -89f, -87f);
		Assert.Same(Main.earthWest.transform, robot.transform.parent);
	}

	[Fact]
	public void CloudsDriftWithTheWorldsWindAndWrapOntoTheOtherEarthHalf()
	{
		Run("play 2 Ann");
		Alone();
		CloudUpdate cloud = Cloud();
		MainManager.WindyDirection = new Vector3(1, 0, 0.5f);
		Put(cloud, 89.8f, 32);
		Engine.Run(1);
		Assert.InRange(cloud.transform.localPosition.x, -89.8f, -89.6f);
		Assert.Equal(32.25f, cloud.transform.localPosition.z, 0.01f);
		Assert.Same(Main.earthWest.transform, cloud.transform.parent);
	}

	[Fact]
	public void ContinueGoesToANewRoomOrTheNamedPartyRoomAndFallsBackOffline()
	{
		Assert.Contains("network  online", GoOnline());
		Room room = PhotonNetwork.room;
		// The new room keeps the game type, the player limit and the world's WindyDirection as
		// room properties.
		Assert.Equal(new object[] { 1, MenuNet.MaxPlayers }, new object[] { room.CustomProperties["gtype"], room.MaxPlayers });
		Assert.Equal((Vector3)room.CustomProperties["WindyDirection"], MainManager.WindyDirection);

		Run("exit");
		Run("play 3 Ann club");
		Die();
		Run("continue");
		Assert.Equal("club", PhotonNetwork.room.Name);
		Assert.Equal(MenuNet.MaxPlayersParty, PhotonNetwork.room.MaxPlayers);

		host = new GameHost(true, prefs);
		string screen = GoOnline();
		Assert.Contains("network  offline", screen);
		Assert.Contains("| 30 mph |", screen);
	}
}
