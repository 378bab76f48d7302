// Stand-in for the game's server: answers the client's api/v1 endpoints over HTTP on 127.0.0.1 from state kept
// in memory and in a JSON file, and serves the metadata from metadata.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
	public class Server
	{
		/// <summary>The id of the bot victim that random/get answers when no other user has a base.</summary>
		public const int BotId = 1000000;

		static readonly string[] ms_rows = { "bricks", "balls", "skills", "powerups", "paddles", "chapters", "levels" };
		static readonly HashSet<string> ms_authed = new HashSet<string> {
			"actions/user/change_username", "actions/user/set_status", "actions/user/get_data", "actions/user/update_data",
			"actions/user/get_level", "actions/user/update_level", "actions/user/get", "rows/user", "rows/purchases",
			"actions/users/save_multiplayer_game", "actions/users/get_unread_defense_log_count", "actions/users/defense_log",
			"actions/user/requestResources", "actions/user/getResourcesRequest", "actions/user/getResourcesRequestAnswer",
			"actions/user/handleResourcesRequest", "actions/user/device_register" };
		static readonly JsonSerializerOptions ms_json = new JsonSerializerOptions { WriteIndented = true };

		readonly string m_stateFile;
		readonly JsonObject m_meta;
		readonly State m_state;
		readonly List<string> m_calls = new List<string>();
		readonly HashSet<string> m_expiredTokens = new HashSet<string>();
		readonly HashSet<string> m_failNext = new HashSet<string>();
		HttpListener m_listener;

		public Server(string stateFile, string metadataFile = null)
		{
			m_stateFile = stateFile;
			m_meta = JsonNode.Parse(File.ReadAllText(metadataFile ?? Path.Combine(AppContext.BaseDirectory, "metadata.json"))).AsObject();
			m_state = File.Exists(stateFile) ? JsonSerializer.Deserialize<State>(File.ReadAllText(stateFile), ms_json) : new State();
		}

		public string BaseUrl { get; private set; }

		// The read-only view for tests: copies taken between requests.
		public IReadOnlyList<User> Users { get { lock (m_state) return m_state.Users.ToArray(); } }
		public IReadOnlyDictionary<string, int> Tokens { get { lock (m_state) return new Dictionary<string, int>(m_state.Tokens); } }
		public IReadOnlyList<DefenseLog> DefenseLogs { get { lock (m_state) return m_state.DefenseLogs.ToArray(); } }
		public IReadOnlyList<ResourceRequest> ResourceRequests { get { lock (m_state) return m_state.ResourceRequests.ToArray(); } }
		/// <summary>The api path of every request answered, in order (e.g. "actions/user/get").</summary>
		public IReadOnlyList<string> Calls { get { lock (m_state) return m_calls.ToArray(); } }

		/// <summary>A test's own call: the token fails the authed endpoints until user/reftoken renews it.</summary>
		public void ExpireToken(string token) { lock (m_state) m_expiredTokens.Add(token); }

		/// <summary>A test's own call: the next request to the api (e.g. "actions/user/update_level") fails with a server error.</summary>
		public void FailNext(string api) { lock (m_state) m_failNext.Add(api); }

		public void Start(int port = 0)
		{
			if (port == 0)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			m_listener = new HttpListener();
			m_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			m_listener.Start();
			BaseUrl = "http://127.0.0.1:" + port + "/api/v1/";
			HttpListener listener = m_listener;
			new Thread(() => loop(listener)) { IsBackground = true, Name = "GameServer" }.Start();
		}

		public void Stop()
		{
			m_listener?.Close();
			m_listener = null;
		}

		void loop(HttpListener listener)
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return; // stopped
				}
				try
				{
					handle(context);
				}
				catch (Exception e)
				{
					// e.g. the client gave up on the request (URLRequest.cancel)
					Console.Error.WriteLine("GameServer: " + context.Request.RawUrl + ": " + e.Message);
				}
			}
		}

		void handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string[] target = request.RawUrl.Split('?', 2);
			string api = target[0].StartsWith("/api/v1/") ? target[0].Substring("/api/v1/".Length) : target[0];
			// The client sends everything in the query, unescaped or percent-escaped; a "+" is never read as a
			// space (it is base64). A form body is read too.
			Dictionary<string, string> query = parse(target.Length > 1 ? target[1] : "", Uri.UnescapeDataString);
			if (request.HasEntityBody)
			{
				using StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8);
				foreach (KeyValuePair<string, string> field in parse(reader.ReadToEnd(), WebUtility.UrlDecode))
				{
					query[field.Key] = field.Value;
				}
			}
			int code = 200;
			JsonObject answer;
			lock (m_state)
			{
				m_calls.Add(api);
				try
				{
					bool fail = m_failNext.Remove(api);
					answer = fail ? error("Refused by the test") : respond(api, query);
					if (fail)
					{
						code = 500;
					}
					else if (answer == null)
					{
						Console.Error.WriteLine("GameServer: unknown api " + request.RawUrl);
						code = 404;
						answer = error("Unknown api " + api);
					}
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("GameServer: " + request.RawUrl + ": " + e);
					code = 500;
					answer = error(e.Message);
				}
			}
			byte[] body = Encoding.UTF8.GetBytes(answer.ToJsonString());
			context.Response.StatusCode = code;
			context.Response.ContentType = "application/json; charset=utf-8";
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}

		static Dictionary<string, string> parse(string text, Func<string, string> decode)
		{
			Dictionary<string, string> fields = new Dictionary<string, string>();
			foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				string[] kv = pair.Split('=', 2);
				fields[decode(kv[0])] = kv.Length > 1 ? decode(kv[1]) : "";
			}
			return fields;
		}

		JsonObject respond(string api, Dictionary<string, string> q)
		{
			string rows = api.StartsWith("rows/") ? api.Substring("rows/".Length) : null;
			if (api == "setting/general") return new JsonObject { ["general"] = m_meta["general"].DeepClone() };
			if (api == "setting/def_level") return new JsonObject { ["level"] = m_meta["def_level"].DeepClone() };
			if (ms_rows.Contains(rows)) return new JsonObject { ["list"] = m_meta[rows].DeepClone() };
			if (api == "user/signup_device") return signupDevice(post(q));
			if (api == "user/signup") return signup(post(q));
			if (api == "user/reftoken")
			{
				// Tokens expire only by a test's call: an expired one is renewed, a known one handed back,
				// an unknown one gets no token.
				string token = q.GetValueOrDefault("token");
				if (token != null && m_expiredTokens.Remove(token) && m_state.Tokens.Remove(token, out int owner))
				{
					return login(find(owner));
				}
				return token != null && m_state.Tokens.ContainsKey(token) ? new JsonObject { ["token"] = token } : error("Unknown token");
			}
			if (!ms_authed.Contains(api))
			{
				return null;
			}
			string userToken = q.GetValueOrDefault("token") ?? "";
			User u = !m_expiredTokens.Contains(userToken) && m_state.Tokens.TryGetValue(userToken, out int userId) ? find(userId) : null;
			if (u == null)
			{
				return new JsonObject { ["token"] = false };
			}
			JsonObject p = post(q);
			switch (api)
			{
				case "actions/user/change_username":
				{
					string name = q.GetValueOrDefault("username") ?? "";
					if (name == "" || m_state.Users.Any(x => x != u && string.Equals(x.Username, name, StringComparison.OrdinalIgnoreCase)))
					{
						return error(name == "" ? "Username is empty" : "Username already taken");
					}
					if (u.Fname == u.Username)
					{
						u.Fname = name;
					}
					u.Username = name;
					save();
					return new JsonObject { ["valid"] = true };
				}
				case "actions/user/set_status":
					addStatus(u.Status, p);
					save();
					return new JsonObject { ["user"] = userJson(u, "social,status") };
				case "actions/user/get_data":
					return new JsonObject { ["data"] = u.SaveData?.DeepClone() ?? new JsonObject() };
				case "actions/user/update_data":
					u.SaveData = p;
					save();
					return new JsonObject { ["valid"] = true };
				case "actions/user/get_level":
					return u.Base == null ? new JsonObject() : new JsonObject { ["data"] = u.Base.DeepClone() };
				case "actions/user/update_level":
					u.Base = p["data"].DeepClone().AsObject();
					save();
					return new JsonObject { ["valid"] = true };
				case "actions/user/get":
				{
					User other;
					if (q.GetValueOrDefault("random") == "true")
					{
						List<User> victims = m_state.Users.Where(x => x != u && x.Base != null).ToList();
						other = victims.Count > 0 ? victims[Random.Shared.Next(victims.Count)] : bot();
					}
					else if (q.ContainsKey("id_social"))
					{
						other = m_state.Users.FirstOrDefault(x => x.FacebookId != null && x.FacebookId == q["id_social"]);
					}
					else if (q.ContainsKey("id_user"))
					{
						other = int.Parse(q["id_user"]) == BotId ? bot() : find(int.Parse(q["id_user"]));
					}
					else
					{
						other = u;
					}
					return other == null ? error("User not found") : new JsonObject { ["user"] = userJson(other, q.GetValueOrDefault("get") ?? "") };
				}
				case "rows/user":
				{
					HashSet<string> ids = p["social"]?["facebook"]?.AsArray().Select(n => (string)n).ToHashSet() ?? new HashSet<string>();
					string get = (string)p["get"] ?? "";
					return new JsonObject { ["list"] = new JsonArray(m_state.Users.Where(x => x.FacebookId != null && ids.Contains(x.FacebookId)).Select(x => (JsonNode)userJson(x, get)).ToArray()) };
				}
				case "rows/purchases":
					return new JsonObject { ["list"] = m_meta["purchases"].DeepClone() };
				case "actions/users/save_multiplayer_game":
				{
					// The attacker keeps the silver collected, and on a win the victim's silver_steal too; the victim
					// loses silver_steal on a win and gets a defense log.
					bool win = (string)p["win"] == "true";
					double won = number(p, "silver_won"), steal = number(p, "silver_steal");
					u.Status.Silver += won + (win ? steal : 0);
					u.Status.TrophyCount += (int)number(p, "trophy_won");
					if (win) u.Status.MatchesWon++; else u.Status.MatchesLost++;
					User victim = find((int)number(p, "player_id"));
					if (victim != null)
					{
						if (win)
						{
							victim.Status.Silver = Math.Max(0, victim.Status.Silver - steal);
						}
						m_state.DefenseLogs.Add(new DefenseLog { Id = m_state.NextId++, VictimId = victim.Id, AttackerId = u.Id, Created = now(),
							Stars = (int)number(p, "stars"), TrophyWon = (int)number(p, "trophy_won"), Win = win, SilverWon = won, SilverSteal = steal });
					}
					save();
					return new JsonObject { ["user"] = userJson(u, "social,status") };
				}
				case "actions/users/get_unread_defense_log_count":
					return new JsonObject { ["total"] = m_state.DefenseLogs.Count(l => l.VictimId == u.Id && !l.Read) };
				case "actions/users/defense_log":
				{
					// Newest first; a page the client fetched counts as read.
					List<DefenseLog> logs = m_state.DefenseLogs.Where(l => l.VictimId == u.Id).OrderByDescending(l => l.Id).ToList();
					int start = int.TryParse(q.GetValueOrDefault("start"), out int s) ? s : 0;
					int limit = int.TryParse(q.GetValueOrDefault("limit"), out int n) ? n : logs.Count;
					List<DefenseLog> page = logs.Skip(start).Take(limit).ToList();
					page.ForEach(l => l.Read = true);
					save();
					return new JsonObject {
						["list"] = new JsonArray(page.Select(l => (JsonNode)new JsonObject {
							["id"] = l.Id, ["created_timestamp"] = l.Created, ["stars"] = l.Stars, ["trophy_won"] = l.TrophyWon,
							["win"] = l.Win ? 1 : 0, ["data"] = new JsonObject { ["silver_won"] = l.SilverWon, ["silver_steal"] = l.SilverSteal },
							["user"] = userJson(find(l.AttackerId), "level,social,status") }).ToArray()),
						["total"] = logs.Count };
				}
				case "actions/user/requestResources":
				{
					User target = find(int.Parse(q["id_user"]));
					if (target == null)
					{
						return new JsonObject { ["logged"] = 0 };
					}
					m_state.ResourceRequests.Add(new ResourceRequest { Id = m_state.NextId++, FromId = u.Id, ToId = target.Id,
						Count = double.Parse(q["count"]), Resource = q.GetValueOrDefault("resource") });
					save();
					return new JsonObject { ["logged"] = 1 };
				}
				case "actions/user/getResourcesRequest":
					// Pending requests to me, the requester under fUser.
					return new JsonObject { ["rows"] = new JsonArray(m_state.ResourceRequests.Where(r => r.ToId == u.Id && r.Status == 0)
						.Select(r => (JsonNode)new JsonObject { ["id"] = r.Id, ["count"] = r.Count, ["status"] = r.Status,
							["fUser"] = userJson(find(r.FromId), "social,status") }).ToArray()), ["logged"] = 1 };
				case "actions/user/getResourcesRequestAnswer":
					// My requests that were accepted or rejected, the target under tUser.
					return new JsonObject { ["rows"] = new JsonArray(m_state.ResourceRequests.Where(r => r.FromId == u.Id && (r.Status == 1 || r.Status == 2))
						.Select(r => (JsonNode)new JsonObject { ["id"] = r.Id, ["count"] = r.Count, ["status"] = r.Status,
							["tUser"] = userJson(find(r.ToId), "social,status") }).ToArray()), ["logged"] = 1 };
				case "actions/user/handleResourcesRequest":
				{
					// The target accepts (1) or rejects (2); the requester marks the answer handled (3). Silver is
					// not moved here: both clients commit it through set_status.
					ResourceRequest r = m_state.ResourceRequests.FirstOrDefault(x => x.Id == int.Parse(q["id_request"]));
					int status = int.Parse(q["status"]);
					if (r == null || !((status == 1 || status == 2) && r.ToId == u.Id || status == 3 && r.FromId == u.Id))
					{
						return new JsonObject { ["logged"] = 0 };
					}
					r.Status = status;
					save();
					return new JsonObject { ["logged"] = 1 };
				}
				case "actions/user/device_register":
					u.PushToken = q.GetValueOrDefault("deviceID");
					u.PushSystem = q.GetValueOrDefault("system");
					save();
					return new JsonObject { ["valid"] = true };
			}
			return null;
		}

		JsonObject signupDevice(JsonObject p)
		{
			// A known device logs in its user; otherwise the username makes a new user unless it is taken.
			string name = (string)p["username"] ?? "", device = (string)p["id_device"];
			User u = m_state.Users.FirstOrDefault(x => device != null && x.DeviceId == device);
			if (u == null)
			{
				if (m_state.Users.Any(x => string.Equals(x.Username, name, StringComparison.OrdinalIgnoreCase)))
				{
					return error("Username already taken");
				}
				u = newUser();
				u.Username = u.Fname = name;
				u.DeviceId = device;
			}
			return login(u);
		}

		JsonObject signup(JsonObject p)
		{
			// The Facebook user if known, else this device's user not yet linked to Facebook (linked now), else a
			// new user; names and e-mail come from Facebook.
			string social = (string)p["social"] == "facebook" ? (string)p["id_social"] : null, device = (string)p["id_device"];
			User u = (social == null ? null : m_state.Users.FirstOrDefault(x => x.FacebookId == social))
				?? m_state.Users.FirstOrDefault(x => device != null && x.DeviceId == device && (social == null || x.FacebookId == null))
				?? newUser();
			u.FacebookId ??= social;
			u.DeviceId ??= device;
			string fname = (string)p["fname"], lname = (string)p["lname"], email = (string)p["email"];
			if (!string.IsNullOrEmpty(fname)) u.Fname = fname;
			if (!string.IsNullOrEmpty(lname)) u.Lname = lname;
			if (!string.IsNullOrEmpty(email)) u.Email = email;
			return login(u);
		}

		User newUser()
		{
			User u = new User { Id = m_state.NextId++ };
			u.Status.LifesNum = maxLifes;
			m_state.Users.Add(u);
			return u;
		}

		JsonObject login(User u)
		{
			string token = Guid.NewGuid().ToString("N");
			m_state.Tokens[token] = u.Id;
			save();
			return new JsonObject { ["valid"] = true, ["token"] = token, ["user"] = userJson(u, "social,status") };
		}

		User bot()
		{
			User u = new User { Id = BotId, Username = "bot", Fname = "Bot", Base = m_meta["def_level"].DeepClone().AsObject() };
			u.Status.LifesNum = maxLifes;
			return u;
		}

		User find(int id) => m_state.Users.FirstOrDefault(x => x.Id == id);

		/// <summary>UserMeta as the client reads it; get lists the optional parts: social, status, level.</summary>
		JsonObject userJson(User u, string get)
		{
			string[] parts = get.Split(',');
			JsonObject o = new JsonObject { ["id"] = u.Id, ["username"] = u.Username, ["fname"] = u.Fname, ["lname"] = u.Lname, ["email"] = u.Email };
			if (parts.Contains("social"))
			{
				o["social"] = u.FacebookId == null ? new JsonObject() : new JsonObject { ["facebook"] = u.FacebookId };
			}
			if (parts.Contains("status"))
			{
				Status s = u.Status;
				// lifes_time: seconds until the client refills the lives, counted from when they ran out; the
				// whole refill time while lives remain (the client counts it down from its last life lost).
				double refill = number(m_meta["general"].AsObject(), "refill_life_time");
				o["status"] = new JsonObject {
					["lifes_num"] = s.LifesNum, ["lifes_time"] = s.LifesNum > 0 ? refill : Math.Max(0, refill - (now() - s.LifesOutSince)),
					["matches_won"] = s.MatchesWon, ["matches_lost"] = s.MatchesLost, ["trophy_count"] = s.TrophyCount,
					["xp"] = s.Xp, ["gold"] = s.Gold, ["silver"] = s.Silver };
			}
			if (parts.Contains("level") && u.Base != null)
			{
				o["level"] = u.Base.DeepClone();
			}
			return o;
		}

		/// <summary>set_status: the UserStatusMeta delta as the client merges it: added, each total at least 0, lives
		/// at most maximum_lives_num.</summary>
		void addStatus(Status s, JsonObject delta)
		{
			s.LifesNum = Math.Min(maxLifes, Math.Max(0, s.LifesNum + (int)number(delta, "lifes_num")));
			s.MatchesWon = Math.Max(0, s.MatchesWon + (int)number(delta, "matches_won"));
			s.MatchesLost = Math.Max(0, s.MatchesLost + (int)number(delta, "matches_lost"));
			s.TrophyCount = Math.Max(0, s.TrophyCount + (int)number(delta, "trophy_count"));
			s.Xp = Math.Max(0, s.Xp + number(delta, "xp"));
			s.Gold = Math.Max(0, s.Gold + number(delta, "gold"));
			s.Silver = Math.Max(0, s.Silver + number(delta, "silver"));
			s.LifesOutSince = s.LifesNum > 0 ? 0 : s.LifesOutSince == 0 ? now() : s.LifesOutSince;
		}

		int maxLifes => (int)number(m_meta["general"].AsObject(), "maximum_lives_num");

		static double number(JsonObject o, string key) => o?[key] is JsonValue v && v.TryGetValue(out double d) ? d : 0;

		static long now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

		static JsonObject error(string message) => new JsonObject { ["valid"] = false, ["errors"] = new JsonArray(message) };

		/// <summary>The post= payload: base64 of JSON when base64=true (padding and URL-safe letters accepted).</summary>
		static JsonObject post(Dictionary<string, string> q)
		{
			if (!q.TryGetValue("post", out string text))
			{
				return new JsonObject();
			}
			if (q.GetValueOrDefault("base64") == "true")
			{
				text = text.Replace(' ', '+').Replace('-', '+').Replace('_', '/').TrimEnd('=');
				text = Encoding.UTF8.GetString(Convert.FromBase64String(text.PadRight((text.Length + 3) / 4 * 4, '=')));
			}
			return JsonNode.Parse(text).AsObject();
		}

		void save() => File.WriteAllText(m_stateFile, JsonSerializer.Serialize(m_state, ms_json));
	}
}
