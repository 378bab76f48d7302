using System.Linq;
using Xunit;

// The account sync through the game's own Session and Api classes against the server stand-in.
public class ServerJobTests
{
	[Fact]
	public void StatusDeltaIsPushedAndReadBackByTheNextStart()
	{
		GameWorld world = new GameWorld();
		world.Boot();
		double gold = GameWorld.Me.Status.Gold;
		UserStatusMeta delta = new UserStatusMeta();
		delta.gold = 25;
		Session.sharedSession.commitUserStatusMeta(delta);
		// A second commit while the push runs goes in the next push, and the first is not sent again.
		world.RunFrames(1);
		UserStatusMeta more = new UserStatusMeta();
		more.gold = 5;
		Session.sharedSession.commitUserStatusMeta(more);
		Assert.True(world.RunUntil(() => GameWorld.Me.Status.Gold == gold + 30), "set_status never reached the server");
		world.RunFrames(30);
		Assert.Equal(gold + 30, GameWorld.Me.Status.Gold);

		int reads = GameWorld.Server.Calls.Count(c => c == "actions/user/get");
		world.Restart();
		Assert.True(world.RunUntil(() => world.MapAndMenuShown && GameWorld.Server.Calls.Count(c => c == "actions/user/get") > reads));
		world.RunFrames(10);
		Assert.Equal(gold + 30, Session.sharedSession.userStatus.gold);
	}

	[Fact]
	public void ExpiredTokenIsRefreshedAndThePushRetried()
	{
		GameWorld world = new GameWorld();
		world.Boot();
		string oldToken = Session.sharedSession.accessToken;
		GameWorld.Server.ExpireToken(oldToken);
		double silver = GameWorld.Me.Status.Silver;
		UserStatusMeta delta = new UserStatusMeta();
		delta.silver = 7;
		Session.sharedSession.commitUserStatusMeta(delta);

		Assert.True(world.RunUntil(() => GameWorld.Me.Status.Silver == silver + 7), "the push was not retried with a new token");
		Assert.Contains("user/reftoken", GameWorld.Server.Calls);
		Assert.NotEqual(oldToken, Session.sharedSession.accessToken);
	}
}
