using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using GameServer;
using Xunit;

public class ServerTests
{
	static readonly HttpClient ms_http = new HttpClient();

	// As the client sends a request: a GET with everything in the query, post= the escaped base64 of the JSON.
	static JsonObject get(Server server, string api, string postJson = null)
	{
		if (postJson != null)
		{
			api += (api.Contains('?') ? "&" : "?") + "base64=true&post=" + Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(postJson)));
		}
		return JsonNode.Parse(ms_http.GetStringAsync(server.BaseUrl + api).Result).AsObject();
	}

	[Fact]
	public void RestartedServerKeepsUsersTokensStatusAndBase()
	{
		string stateFile = Path.Combine(Path.GetTempPath(), "server-state-" + Guid.NewGuid().ToString("N") + ".json");
		try
		{
			Server server = new Server(stateFile);
			server.Start();
			JsonObject signup = get(server, "user/signup_device", "{\"username\":\"alice\",\"id_device\":\"device-1\"}");
			string token = (string)signup["token"];
			get(server, "actions/user/set_status?token=" + token + "&version=1", "{\"silver\":120,\"lifes_num\":-1}");
			get(server, "actions/user/update_level?token=" + token, "{\"data\":{\"pos\":{\"2\":{\"4\":\"2_1\"}}}}");
			server.Stop();

			Server restarted = new Server(stateFile);
			restarted.Start();
			try
			{
				// The client's cached token still finds its user, with the status deltas applied and the base.
				JsonObject user = get(restarted, "actions/user/get?token=" + token + "&get=social,status")["user"].AsObject();
				Assert.Equal((int)signup["user"]["id"], (int)user["id"]);
				Assert.Equal(120, (double)user["status"]["silver"]);
				Assert.Equal(4, (int)user["status"]["lifes_num"]);
				Assert.Equal("2_1", (string)get(restarted, "actions/user/get_level?token=" + token)["data"]["pos"]["2"]["4"]);
				Assert.Equal("alice", Assert.Single(restarted.Users).Username);
				// The same device logs in to the same user rather than creating one.
				get(restarted, "user/signup_device", "{\"username\":\"other\",\"id_device\":\"device-1\"}");
				Assert.Single(restarted.Users);
			}
			finally
			{
				restarted.Stop();
			}
		}
		finally
		{
			File.Delete(stateFile);
		}
	}

	[Fact]
	public void UnknownTokenAnswersTokenFalseAndGetsNoRefresh()
	{
		string stateFile = Path.Combine(Path.GetTempPath(), "server-state-" + Guid.NewGuid().ToString("N") + ".json");
		Server server = new Server(stateFile);
		server.Start();
		try
		{
			Assert.False((bool)get(server, "actions/user/get_data?token=unknown")["token"]);
			Assert.False((bool)get(server, "actions/users/get_unread_defense_log_count?token=unknown")["token"]);
			// reftoken gives a token only for one it issued.
			Assert.Null(get(server, "user/reftoken?token=unknown")["token"]);
			string token = (string)get(server, "user/signup_device", "{\"username\":\"bob\",\"id_device\":\"device-2\"}")["token"];
			Assert.Equal(token, (string)get(server, "user/reftoken?token=" + token)["token"]);
		}
		finally
		{
			server.Stop();
			File.Delete(stateFile);
		}
	}
}
