/*
 * Drives the booted game through its own screens to check each SDK-backed job end to end: Facebook
 * login and account switching, a rewarded shop ad, push token registration, store purchases with
 * and without approval, and the example Pay menu. Each test boots a GameWorld, presses buttons
 * through Driver and steps frames with RunFrames or RunUntil. It then compares client state on
 * Session with server state read through GameWorld.Server and GameWorld.Me. Server call counts are
 * sampled before an action so that only the calls the action caused are inspected.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// The SDK stand-ins doing their part in the game's jobs (issue 8): Facebook login (J24), a rewarded ad (J8),
/// push registration (J25) and billing (J13), each through the screens the player opens; and the Facebook example Pay menu.
public class SdkJobTests
{
	[Fact]
	public void FacebookLoginSignsUpTheSocialUserAndLinkingSwitchesTheAccount()
	{
		// A fresh id on each run means the Single lookup below can only match the user linked by
		// this login.
		string facebookId = "fb_" + Guid.NewGuid().ToString("N");
		// The login reads its account from these variables, so the finally block clears them to
		// keep later tests from starting with an account.
		Environment.SetEnvironmentVariable("FB_USER_ID", facebookId);
		Environment.SetEnvironmentVariable("FB_USER_NAME", "Ada Lovelace");
		try
		{
			// Profile -> Connect -> the login popup's Connect: this device's user is linked to the account.
			var world = new GameWorld();
			world.Boot();
			int userId = Session.sharedSession.user.id;
			int callsBefore = GameWorld.Server.Calls.Count;
			PopupProfile2 profile = Driver.OpenProfile(world);
			Driver.Press(GameWorld.Field<UIButtonNative>(profile, "m_connectButton"));
			// Two frames let the login popup open, so sharedPopup is set before its Connect button
			// is pressed.
			world.RunFrames(2);
			Driver.Press(GameWorld.Field<UIButtonNative>(LoginFbPopup2.sharedPopup, "m_connectButton"));
			// Waits until the popup has closed and the user record holds the id. The next line
			// then shows that the existing user was linked rather than a new user created.
			Assert.True(world.RunUntil(() => !LoginFbPopup2.sharedPopup && GameWorld.Me.FacebookId == facebookId));
			Assert.Equal(userId, GameWorld.Server.Users.Single(u => u.FacebookId == facebookId).Id);
			// The two-word name from FB_USER_NAME is split at the space into a first and a last
			// name.
			Assert.Equal("Ada", GameWorld.Me.Fname);
			Assert.Equal("Lovelace", GameWorld.Me.Lname);
			Assert.True(GameWorld.Field<GameObject>(profile, "m_disconnectPopup").activeSelf);
			// The login downloads the save game again.
			Assert.True(world.RunUntil(() => GameWorld.Server.Calls.Skip(callsBefore).SkipWhile(c => c != "user/signup").Contains("actions/user/get_data")));
			// Disconnect logs out of Facebook.
			Driver.Press(GameWorld.Field<UIButtonNative>(profile, "m_disconnectButton"));
			// Disconnect acts within the press, so the logout is checked without stepping any
			// frames.
			Assert.False(Facebook.Unity.FB.IsLoggedIn);
			Assert.True(GameWorld.Field<GameObject>(profile, "m_connectPopup").activeSelf);

			// On another device the same Facebook account switches to that account and downloads its save game.
			var other = new GameWorld();
			other.Boot();
			// A second Boot gives a new device user, and its id must differ for the later switch
			// to prove anything.
			Assert.NotEqual(userId, Session.sharedSession.user.id);
			callsBefore = GameWorld.Server.Calls.Count;
			profile = Driver.OpenProfile(other);
			Driver.Press(GameWorld.Field<UIButtonNative>(profile, "m_connectButton"));
			other.RunFrames(2);
			Driver.Press(GameWorld.Field<UIButtonNative>(LoginFbPopup2.sharedPopup, "m_connectButton"));
			Assert.True(other.RunUntil(() => Session.sharedSession.user.id == userId));
			// As on the first device, a save-game download must follow the sign-up call.
			Assert.True(other.RunUntil(() => GameWorld.Server.Calls.Skip(callsBefore).SkipWhile(c => c != "user/signup").Contains("actions/user/get_data")));
			Assert.Empty(PlayerLoopHost.Exceptions);
		}
		finally
		{
			Environment.SetEnvironmentVariable("FB_USER_ID", null);
			Environment.SetEnvironmentVariable("FB_USER_NAME", null);
		}
	}

	[Fact]
	public void FacebookLoginWithoutAnAccountEndsCancelledWithoutAnAlert()
	{
		// With an empty id the login has no account, so it ends cancelled.
		Environment.SetEnvironmentVariable("FB_USER_ID", "");
		var world = new GameWorld();
		world.Boot();
		int callsBefore = GameWorld.Server.Calls.Count;
		PopupProfile2 profile = Driver.OpenProfile(world);
		Driver.Press(GameWorld.Field<UIButtonNative>(profile, "m_connectButton"));
		world.RunFrames(2);
		LoginFbPopup2 login = LoginFbPopup2.sharedPopup;
		Driver.Press(GameWorld.Field<UIButtonNative>(login, "m_connectButton"));
		// Thirty frames give the cancelled login time to settle before the checks.
		world.RunFrames(30);

		// Cancelled (code 5): no sign-up, no alert, the popup stays open and ready for another try.
		Assert.DoesNotContain("user/signup", GameWorld.Server.Calls.Skip(callsBefore));
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<UIAlertView>());
		// This uses the bool conversion on Unity objects, so it passes only while the popup is
		// still alive.
		Assert.True(login);
		// The flag is cleared, so another press of Connect can start a new try.
		Assert.False(login.isConnecting);
		Assert.True(GameWorld.Field<GameObject>(profile, "m_connectPopup").activeSelf);
		Assert.Null(GameWorld.Me.FacebookId);
		Assert.Empty(PlayerLoopHost.Exceptions);
	}

	[Fact]
	public void RewardedGemsAdFromTheShopCommitsTheGoldDelta()
	{
		var world = new GameWorld();
		world.Boot();
		PopupShop2 shop = Driver.OpenShop(world);
		Button watch = GameWorld.Field<Button>(shop, "m_watchVideoButton");
		Assert.True(watch.gameObject.activeInHierarchy);

		Driver.Press(watch);
		// Gold is credited on the client at the press, before any frame runs. RunUntil then waits
		// for the server to commit the delta of 1.
		Assert.Equal(1, Session.sharedSession.userStatus.gold);
		Assert.Equal("1", GameWorld.Field<Text>(shop, "m_balanceLabel").text);
		Assert.True(world.RunUntil(() => GameWorld.Me.Status.Gold == 1));
		Assert.Empty(PlayerLoopHost.Exceptions);
	}

	[Fact]
	public void PushRegistrationReachesDeviceRegister()
	{
		var world = new GameWorld();
		world.Boot();
		// Registration completes over several frames, so the test waits for the server to store a
		// token.
		Assert.True(world.RunUntil(() => GameWorld.Me.PushToken != null));
		Assert.StartsWith("local-push-token-", GameWorld.Me.PushToken);
		Assert.Equal("android", GameWorld.Me.PushSystem);
		Assert.Equal(GameWorld.Me.PushToken, PushNotificationService.sharedService.token);
	}

	[Fact]
	public void ShopPurchaseEndsUnpaidAndCreditsNothing()
	{
		var world = new GameWorld();
		world.Boot();
		PopupShop2 shop = Driver.OpenShop(world);
		int callsBefore = GameWorld.Server.Calls.Count;

		// In the approving test below, button 1 credits 100 gold once gems_100 is approved.
		Driver.Press(Driver.BuyButton(shop, 1));
		world.RunFrames(30);
		Assert.Equal(0, Session.sharedSession.userStatus.gold);
		// Without approval no status update reaches the server, and ads stay enabled.
		Assert.DoesNotContain("actions/user/set_status", GameWorld.Server.Calls.Skip(callsBefore));
		Assert.Equal(0, GameWorld.Me.Status.Gold);
		Assert.False(AdManager.sharedManager.adsDisabledByPurchase);
		Assert.Empty(PlayerLoopHost.Exceptions);
	}

	[Fact]
	public void PurchaseThatTheTestApprovesCreditsTheItemsGold()
	{
		var world = new GameWorld();
		world.Boot();
		PopupShop2 shop = Driver.OpenShop(world);

		// Approval is registered before the press so the purchase succeeds. It credits 100 gold
		// and disables ads.
		PlayerLoopHost.ApprovePurchase("gems_100");
		Driver.Press(Driver.BuyButton(shop, 1));
		Assert.True(world.RunUntil(() => GameWorld.Me.Status.Gold == 100));
		Assert.Equal(100, Session.sharedSession.userStatus.gold);
		Assert.Equal("100", GameWorld.Field<Text>(shop, "m_balanceLabel").text);
		Assert.True(AdManager.sharedManager.adsDisabledByPurchase);
		Assert.Empty(PlayerLoopHost.Exceptions);
	}

	[Fact]
	public void FacebookPayMenuSendsTheTypedProductAndAnswersUnpaid()
	{
		var world = new GameWorld();
		world.Boot();
		int callsBefore = GameWorld.Server.Calls.Count;
		// The example Pay type is found by name in the game's assembly and added to a new object,
		// so its GUI runs in the frame loop.
		Component pay = new GameObject("Pay").AddComponent(typeof(Session).Assembly.GetType("Facebook.Unity.Example.Pay"));
		TextWriter console = Console.Out;
		var log = new StringWriter();
		// Console output is captured so the error responses can be counted. The finally block
		// restores the original writer even if a frame throws.
		Console.SetOut(log);
		try
		{
			PlayerLoopHost.TypeText("gems_100");
			world.RunFrames(1);
			PlayerLoopHost.PressGuiButton("Call Pay");
			world.RunFrames(30);
		}
		finally
		{
			Console.SetOut(console);
		}

		Assert.Equal("gems_100", GameWorld.Field<string>(pay, "payProduct"));
		// Splitting on the message and skipping the first piece leaves one piece per occurrence,
		// so Single means exactly one unpaid answer was logged.
		Assert.Single(log.ToString().Split("Error Response: payment not made").Skip(1));
		Assert.Equal(0, Session.sharedSession.userStatus.gold);
		Assert.DoesNotContain("actions/user/set_status", GameWorld.Server.Calls.Skip(callsBefore));
		Assert.Empty(PlayerLoopHost.Exceptions);
	}
}
