using System;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The game as the host starts it, with a prefs file of its own; a script's error fails the test.</summary>
public abstract class Round : IDisposable
{
	protected readonly string prefs = Path.GetTempFileName();
	protected GameHost host;

	protected Round()
	{
		Engine.onError = ExceptionDispatchInfo.Throw;
		Random.InitState(11);
		host = new GameHost(false, prefs);
	}

	public void Dispose() { File.Delete(prefs); }

	/// <summary>Typed commands; the screen after the last.</summary>
	protected string Run(params string[] lines)
	{
		string screen = null;
		foreach (string line in lines)
		{
			screen = host.Run(line);
		}
		return screen;
	}

	protected static MainManager Main => Camera.main.GetComponent<MainManager>();
	protected static HurcUpdate Mine => Main.mineHurc.GetComponent<HurcUpdate>();
	protected static int Count(string tag) => GameObject.FindGameObjectsWithTag(tag).Length;
	protected static RobotUpdate[] Robots => GameObject.FindGameObjectsWithTag("TAG_HURC").Select(g => g.GetComponent<RobotUpdate>()).Where(r => r != null).ToArray();

	protected static void Put(Component c, float x, float z) { c.transform.position = new Vector3(x, 0.3f, z); }

	/// <summary>Robots and clouds go, and the player's storm waits on open sea at (30, 32) with the earth
	/// copies back at the origin (it passes x = -10 so both copies settle).</summary>
	protected static void Alone()
	{
		foreach (GameObject go in GameObject.FindGameObjectsWithTag("TAG_CLOUD").Concat(Robots.Select(r => r.gameObject)))
		{
			Object.Destroy(go);
		}
		Put(Mine, -10, 32);
		Engine.Frame();
		Put(Mine, 30, 32);
		Engine.Frame();
	}

	/// <summary>The player's storm sits on top of another object for that long.</summary>
	protected static void Touch(Component other, float seconds)
	{
		for (int i = 0; i < Math.Round(seconds * 60); i++)
		{
			Put(Mine, other.transform.position.x, other.transform.position.z);
			Engine.Frame();
		}
	}

	/// <summary>A robot made as MainManager makes them.</summary>
	protected static RobotUpdate Robot(float mph, float x, float z)
	{
		RobotUpdate robot = Object.Instantiate(Main.preHurcRobot, new Vector3(x, 0.3f, z), Quaternion.identity).GetComponent<RobotUpdate>();
		robot.setWindSpeed(mph);
		Engine.Frame();
		return robot;
	}

	/// <summary>A cloud made as MainManager makes them, then moved to the open sea at (30, 32).</summary>
	protected static CloudUpdate Cloud()
	{
		CloudUpdate cloud = ((GameObject)Object.Instantiate(Resources.Load("pre_mycloud_1"), Vector3.zero, Quaternion.identity)).GetComponent<CloudUpdate>();
		Engine.Frame();
		Put(cloud, 30, 32);
		return cloud;
	}

	/// <summary>The player's storm, nearly gone, is put on land; a second later the game-over panel is up.</summary>
	protected static void Die()
	{
		Put(Mine, 10, 5);
		Mine.windSpeed = 25.01f;
		Engine.Run(1.2f);
	}

	/// <summary>An offline round in mode 1 ends, and Continue goes online.</summary>
	protected string GoOnline()
	{
		Run("play 1 Ann");
		Die();
		return Run("continue");
	}
}
