using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// The boot job (J1, J2): from the scene root through the player loop against the server stand-in.
public class BootJobTests
{
	[Fact]
	public void BootSignsUpThroughTheMenuAndReachesTheMapThenLogsInFromTheCache()
	{
		var world = new GameWorld();
		int callsBefore = GameWorld.Server.Calls.Count;

		// The menu opens in loading mode while the session loads the metadata, then asks for a username.
		world.RunFrames(1);
		Assert.True(MainMenu2.sharedMenu.isInLoadingMode);
		Assert.True(world.RunUntil(() => world.UsernamePromptShown));
		Assert.False(Map.sharedMap);
		world.EnterUsername("boot_" + System.Environment.ProcessId);
		Assert.True(world.RunUntil(() => world.MapAndMenuShown));

		var calls = GameWorld.Server.Calls.Skip(callsBefore).ToList();
		foreach (var api in new[] { "setting/general", "rows/bricks", "rows/balls", "rows/skills", "rows/powerups", "rows/paddles",
			"rows/chapters", "rows/levels", "setting/def_level", "user/signup_device", "actions/user/get_data", "actions/user/get_level" })
		{
			Assert.Contains(api, calls);
		}
		Assert.True(calls.IndexOf("user/signup_device") < calls.IndexOf("actions/user/get_data"));
		var user = GameWorld.Server.Users.Single(u => u.Username == "boot_" + System.Environment.ProcessId);
		Assert.Equal(user.Id, Session.sharedSession.user.id);
		Assert.True(HudMap2.sharedHudMap);

		// The menu shows Play / Challenge / Profile / Settings; the map lists the chapter with its levels.
		foreach (var name in new[] { "m_playButton", "m_challengeButton", "m_profileButton", "m_settingsButton" })
		{
			Assert.True(GameWorld.Field<UIButtonNative>(MainMenu2.sharedMenu, name).gameObject.activeInHierarchy);
		}
		Assert.False(GameWorld.Field<GameObject>(MainMenu2.sharedMenu, "m_pickUsernameModule").activeSelf);
		Assert.Equal(3, Object.FindObjectsOfType<MapLevel>().Length);
		Assert.Empty(PlayerLoopHost.Exceptions);

		// A second start on the same PlayerPrefs: metadata and login from the cache, no new sign-up.
		callsBefore = GameWorld.Server.Calls.Count;
		world.Restart();
		Assert.True(world.RunUntil(() => world.MapAndMenuShown));
		Assert.False(world.UsernamePromptShown);
		calls = GameWorld.Server.Calls.Skip(callsBefore).ToList();
		Assert.DoesNotContain("user/signup_device", calls);
		Assert.DoesNotContain("rows/levels", calls);
		Assert.Contains("actions/user/get_data", calls);
		Assert.Equal(user.Id, Session.sharedSession.user.id);

		// And a start on the files this test left: the server stand-in restarted from its state file.
		GameWorld.RestartServer();
		world.Restart();
		Assert.True(world.RunUntil(() => world.MapAndMenuShown));
		Assert.Equal(user.Id, Session.sharedSession.user.id);
		Assert.DoesNotContain("user/signup_device", GameWorld.Server.Calls);
		Assert.Empty(PlayerLoopHost.Exceptions);
	}

	[Fact]
	public void AnEmptyUsernameIsRefusedWithAnAlert()
	{
		var world = new GameWorld();
		Assert.True(world.RunUntil(() => world.UsernamePromptShown));
		int callsBefore = GameWorld.Server.Calls.Count;
		world.EnterUsername("");
		world.RunFrames(30);

		var alert = Assert.Single(Object.FindObjectsOfType<UIAlertView>());
		Assert.Equal("Username is required", GameWorld.Field<string>(alert, "m_message"));
		Assert.True(world.UsernamePromptShown);
		Assert.Null(Session.sharedSession.user);
		Assert.DoesNotContain("user/signup_device", GameWorld.Server.Calls.Skip(callsBefore));
	}
}
