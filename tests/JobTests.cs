/*
 * Drives the game through the host's text commands and checks both the screen text that Run
 * returns and the live objects, one test per part of a round: its start, steering, wind gain and
 * loss, beaten robots, chase and flight, paid skills, coins, the rank table, game over, the reward
 * and continue, leaving, the online room, and saved totals. Most tests start with "play 2 Ann" and
 * call Alone, then place clouds, robots and the player at fixed spots.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>One test a job of the game, as the player sees it.</summary>
public class JobTests : Round
{
	[Fact]
	public void OfflineRoundStartsWithSavedTotalsAndFillsTheWorld()
	{
		// Saved totals of 3 coins, 40 score and 2 kills show at once, and mode 1 starts at 30 mph
		// with 10 coins, 60 stuff, 100 drops, 26 clouds and 15 robots of 30 to 800 mph, the player
		// outside every land box.
		PlayerPrefs.SetInt("hurc_prefs_coin", 3);
		PlayerPrefs.SetInt("hurc_prefs_score", 40);
		PlayerPrefs.SetInt("hurc_prefs_totalkilled", 2);
		string screen = Run("play 1 Ann");

		Assert.Contains("HUD      Ann | 30 mph | TROPICAL DEPRESSION", screen);
		Assert.Contains("coins    3 | score 40", screen);
		Assert.Equal(2, Main.killedNum);
		Assert.DoesNotContain(Main.earth.GetComponents<BoxCollider>(), b => b.bounds.Contains(Mine.transform.position));
		Assert.Equal(new[] { 10, 60, 100, 26 }, new[] { "TAG_COIN", "TAG_STUFF", "TAG_DROP", "TAG_CLOUD" }.Select(Count));
		Assert.Equal(15, Robots.Length);
		Assert.All(Robots, r => Assert.InRange(r.windSpeed, 30f, 800f));
		Assert.Contains("banner shown", screen);
		Assert.InRange(Mine.hurcNO, 2, 6);
		Assert.Contains($"| hur_{Mine.hurcNO} " + (Mine.transform.position.z >= 0 ? "northern" : "southern"), screen);
	}

	[Fact]
	public void StormGoesWhereSteeredGlidesToAStopAndStaysInsideTheMap()
	{
		// After "move 1 0" and wait 5, z stays 32 and x ends between 45 and 46; after stop the
		// storm glides 0.5 to 1.1 further, then holds; "move 0 1" halts z within 40 to 40.06.
		Run("play 2 Ann");
		Alone();
		Run("move 1 0", "wait 5");
		Vector3 moved = Mine.transform.position;
		Assert.Equal(32f, moved.z, 3);
		Assert.InRange(moved.x, 45f, 46f);

		Run("stop", "wait 2");
		Assert.InRange(Mine.transform.position.x - moved.x, 0.5f, 1.1f);
		float stopped = Mine.transform.position.x;
		Run("wait 1");
		Assert.Equal(stopped, Mine.transform.position.x);

		Run("move 0 1", "wait 5");
		Assert.InRange(Mine.transform.position.z, 40f, 40.06f);
	}

	[Fact]
	public void CloudsRaiseTheWindLandLowersItAndTheHudFollows()
	{
		Run("play 2 Ann");
		Alone();
		ParticleSystem waves = Mine.transform.GetChild(0).GetComponent<ParticleSystem>();
		// Touching a cloud for 5 gives 32 mph, needle 49, a larger storm and waves above speed
		// 0.4; parked at (10, 5) for wait 5, it drops to 27 mph and the waves slow.
		Touch(Cloud(), 5);
		string screen = host.Screen();
		Assert.Contains("| 32 mph | TROPICAL DEPRESSION | needle 49", screen);
		Assert.True(waves.main.startSpeed > 0.4f && Mine.transform.localScale.x > HurcUpdate.HURC_MIN_SIZE);

		Put(Mine, 10, 5);
		screen = Run("wait 5");
		Assert.Contains("| 27 mph |", screen);
		Assert.True(waves.main.startSpeed < 0.4f);
	}

	[Fact]
	public void BeatenRobotDrainsIntoThePlayerScoresOnceAndShowsAFadingLabel()
	{
		Run("play 2 Ann");
		Alone();
		// A 27 mph robot touched for 0.5 gives score 100, one kill and a "+100" label; 0.4 more
		// touch raises and fades the label with no second score, removes the robot and lifts the
		// player past 31.9.
		RobotUpdate robot = Robot(27f, 30, 32);
		Touch(robot, 0.5f);
		Assert.Equal(100, Main.scoreNum);
		Assert.Equal(1, Main.roundKilled);
		Text label = GameObject.Find("/MainCanvas/Name_layer/pre_label_score").GetComponent<Text>();
		Assert.Equal("+100", label.text);
		Vector3 from = label.transform.position;

		Touch(robot, 0.4f);
		Assert.True(label.transform.position.y > from.y && label.color.a < 1f);
		Assert.Contains("score 100", Run("wait 1"));
		Assert.True(robot == null);
		Assert.True(Mine.windSpeed > 31.9f);
		Run("wait 3");
		Assert.True(label == null);
	}

	[Fact]
	public void RobotsChaseWhenStrongerFleeWhenWeakerAndFadeOutAt25()
	{
		Run("play 2 Ann");
		Alone();
		// With sensitivity 10, one Engine.Run brings the 100 mph hunter within 7.5 of the player
		// while the 29 mph prey stays beyond 4.5; the 25.1 mph robot still counts among 4 storms,
		// then is gone.
		RobotUpdate hunter = Robot(100f, 38, 32), prey = Robot(29f, 26, 32);
		hunter.robotSensitivity = prey.robotSensitivity = 10;
		Engine.Run(1);
		Assert.True(Vector3.Distance(hunter.transform.position, Mine.transform.position) < 7.5f);
		Assert.True(Vector3.Distance(prey.transform.position, Mine.transform.position) > 4.5f);

		RobotUpdate faint = Robot(25.1f, 10, 5);
		Engine.Run(1);
		Assert.Equal(4, Count("TAG_HURC"));
		Engine.Run(1);
		Assert.True(faint == null);
	}

	[Fact]
	public void SkillsCostTheirCoinsOrSayThereAreTooFew()
	{
		Run("play 2 Ann");
		Alone();
		// Sprint takes 9 coins to 4, so it costs 5; 4 plus 6 is 10 and hiding leaves 0, so it
		// costs 10 and 9 was too few. While hidden, a 100 mph robot 3 away keeps its heading.
		Main.addCoin(9);
		string screen = Run("hide");
		Assert.Contains("tip      Not enough coins!", screen);
		Assert.Contains("ActionFail", screen);
		Assert.False(Mine.isSkillHide);

		screen = Run("sprint", "move 1 0", "wait 1");
		Assert.Contains("coins    4", screen);
		Assert.InRange(Mine.transform.position.x, 38f, 41f);
		Run("stop", "wait 3");
		Assert.Equal(1f, Mine.skillSprintScale);

		Main.addCoin(6);
		screen = Run("hide");
		Assert.Contains("coins    0", screen);
		Assert.True(Mine.isSkillHide);
		RobotUpdate robot = Robot(100f, Mine.transform.position.x + 3, 32);
		robot.robotSensitivity = 10;
		Vector3 heading = robot.moveDirection;
		Engine.Run(1);
		Assert.Equal(heading, robot.moveDirection);
		Run("wait 23");
		Assert.False(Mine.isSkillHide);
	}

	[Fact]
	public void TouchingACoinAddsOneAndCoinsAreToppedUpOnTheMap()
	{
		Run("play 2 Ann");
		Alone();
		// One frame of touch takes one coin, leaving 9 on the map; after the player moves to x 210
		// and waits 5, there are 10 again, each a child of earthWest or earthEast.
		Touch(GameObject.FindGameObjectsWithTag("TAG_COIN")[0].transform, 1f / 60);
		Assert.Contains("coins    1", host.Screen());
		Assert.Equal(9, Count("TAG_COIN"));
		Put(Mine, 210, 32); // past the seam, over the same sea
		Run("wait 5");
		Assert.Equal(10, Count("TAG_COIN"));
		Assert.All(GameObject.FindGameObjectsWithTag("TAG_COIN"), c => Assert.Contains(c.transform.parent.gameObject, new[] { Main.earthWest, Main.earthEast }));
	}

	[Fact]
	public void RankButtonSwitchesBetweenTheLineAndATableStrongestFirst()
	{
		Run("play 2 Ann");
		Alone();
		// Robots of 100, 50 and 20 mph plus the player at 30 give 4 rows strongest first, Ann
		// third, and a me row "3 Ann"; a second rank press brings the Survival line back.
		Robot(100f, -20, 32);
		Robot(50f, -30, 32);
		Robot(20f, -40, 32);
		Assert.Contains("rank     Survival", Run("wait 1"));

		string[] rows = Run("rank", "wait 2").Split('\n').Where(l => l.StartsWith("rank ") || l.StartsWith("me ")).ToArray();
		Assert.Equal(5, rows.Length);
		Assert.Equal(new[] { "100 mph", "50 mph", "30 mph", "20 mph" }, rows.Take(4).Select(r => string.Join(" ", r.Split(' ').TakeLast(2))));
		Assert.Contains("Ann", rows[2]);
		Assert.StartsWith("me    3 Ann", rows[4]);
		Assert.Contains("rank     Survival", Run("rank", "wait 2"));
	}

	[Fact]
	public void GameOverAt25ShowsTheRoundReportsItAndOffersTheReward()
	{
		Run("play 2 Ann");
		Alone();
		// A cloud gives a peak of 31 mph; at (10, 5) the wind falls to 25 within wait 9, which
		// ends the round and reports hurc_winds 31, and the reward video is offered 2 later.
		Touch(Cloud(), 2.5f);
		Put(Mine, 10, 5);
		string screen = Run("wait 9");
		Assert.Contains("GAME OVER  peak 31 mph | kills 0 | score 0", screen);
		Assert.Contains("reported hurc_winds 31", screen);
		Assert.Contains("PlayerDie", screen);
		Assert.Contains("GAME OVER  a reward video is offered", Run("wait 2"));
	}

	[Fact]
	public void AfterGameOverRewardShowsTheVideoContinuePlaysOnAndLeaveGoesToTheTitle()
	{
		Run("play 2 Ann");
		Die();
		Assert.Contains("video shown", Run("wait 2", "reward"));
		// Continue restarts offline at 30 mph with 16 storms, the player and 15 robots as at a
		// round's start.
		string screen = Run("continue");
		Assert.DoesNotContain("GAME OVER", screen);
		Assert.Contains("network  offline", screen);
		Assert.Contains("| 30 mph |", screen);
		Assert.Equal(16, Count("TAG_HURC"));
		Die();
		Assert.Contains("== game_title", Run("leave"));
	}

	[Fact]
	public void ExitDuringARoundGoesToTheTitleReportingOnlyOnline()
	{
		// Exit offline reports nothing; online, exit after reaching 31 mph reports hurc_winds 31.
		string screen = Run("play 2 Ann", "exit");
		Assert.Contains("== game_title", screen);
		Assert.DoesNotContain("reported", screen);

		GoOnline();
		Alone();
		Touch(Cloud(), 2.5f);
		screen = Run("exit");
		Assert.Contains("== game_title", screen);
		Assert.Contains("network  not connected", screen);
		Assert.Contains("reported hurc_winds 31", screen);
	}

	[Fact]
	public void OnlineRoomGivesRobotsToALonePlayerUntilAPeerJoins()
	{
		// A lone online player at 500 mph gets 5 robots named with "#"; when peer Bo joins at (10,
		// 30) with 120 mph, they leave 2 storms, Bo at height 0.3 with texture scale y of -1.
		GoOnline();
		Alone();
		Mine.windSpeed = 500f;
		string screen = Run("wait 12");
		Assert.Contains("tip      You are so lonely, 5 robots join the world!", screen);
		Assert.Contains("storms   6 alive", screen);
		Assert.StartsWith("#", Robots[0].robotName);

		screen = Run("peer Bo 10 30 120", "wait 12");
		Assert.Contains("tip      A new player join the world, robots gone.", screen);
		Assert.Contains("storms   2 alive", screen);
		HurcUpdate bo = GameObject.FindGameObjectsWithTag("TAG_HURC").Select(g => g.GetComponent<HurcUpdate>()).Single(h => h != Mine);
		Assert.Equal(new Vector3(10, 0.3f, 30), bo.transform.position);
		Assert.Equal(120f, bo.windSpeed);
		Assert.Equal(-1f, bo.GetComponent<MeshRenderer>().materials[0].GetTextureScale("_MainTex").y);

		// Rank 1 / 2 since 500 beats 120; Bo's rpc calls hide his renderer and play his second
		// child's particles.
		Assert.Contains("rank     1 / 2", Run("peer Bo 88 30 120", "wait 3"));
		Assert.Equal(88f, bo.transform.position.x, 1);
		Run("peer Bo -88 30 120");
		Assert.True(bo.transform.position.x < -88f);

		Run("peer Bo rpc skillHideRPC", "wait 2");
		Assert.False(bo.GetComponent<Renderer>().enabled);
		Run("peer Bo rpc playerGameOver");
		Assert.True(bo.transform.GetChild(1).GetComponent<ParticleSystem>().isPlaying);
		screen = Run("peer Bo leave");
		Assert.Contains("storms   1 alive", screen);
		Assert.Contains("1 player(s)", screen);
	}

	[Fact]
	public void TotalsSurviveANewStartOfTheGame()
	{
		Run("play 2 Ann");
		Main.addCoin(4);
		Main.addScore(300);
		Main.addKilled(2);
		// A new GameHost on the same prefs restores the coins, score and kills added before.
		host = new GameHost(false, prefs);
		Assert.Contains("coins    4 | score 300", Run("play 2 Ann"));
		Assert.Equal(2, Main.killedNum);
	}
}
