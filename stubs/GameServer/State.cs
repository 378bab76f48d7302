// Stand-in for the game's server: the state it keeps (users, tokens, defense logs, resource requests),
// saved as one JSON file; tests read it through Server's read-only view.
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace GameServer
{
	internal class State
	{
		public int NextId { get; set; } = 1;
		public List<User> Users { get; set; } = new List<User>();
		public Dictionary<string, int> Tokens { get; set; } = new Dictionary<string, int>();
		public List<DefenseLog> DefenseLogs { get; set; } = new List<DefenseLog>();
		public List<ResourceRequest> ResourceRequests { get; set; } = new List<ResourceRequest>();
	}

	public class User
	{
		[JsonInclude] public int Id { get; internal set; }
		[JsonInclude] public string Username { get; internal set; } = "";
		[JsonInclude] public string Fname { get; internal set; } = "";
		[JsonInclude] public string Lname { get; internal set; } = "";
		[JsonInclude] public string Email { get; internal set; } = "";
		[JsonInclude] public string FacebookId { get; internal set; }
		[JsonInclude] public string DeviceId { get; internal set; }
		[JsonInclude] public Status Status { get; internal set; } = new Status();
		/// <summary>The save game as the client last sent it (update_data), null before.</summary>
		[JsonInclude] public JsonObject SaveData { get; internal set; }
		/// <summary>The base level as the client last sent it (update_level's "data"), null before.</summary>
		[JsonInclude] public JsonObject Base { get; internal set; }
		/// <summary>The push token from device_register ("-1" = notifications off), and its system.</summary>
		[JsonInclude] public string PushToken { get; internal set; }
		[JsonInclude] public string PushSystem { get; internal set; }
	}

	public class Status
	{
		[JsonInclude] public int LifesNum { get; internal set; }
		/// <summary>Unix seconds when the lives ran out; 0 while the user has lives.</summary>
		[JsonInclude] public long LifesOutSince { get; internal set; }
		[JsonInclude] public int MatchesWon { get; internal set; }
		[JsonInclude] public int MatchesLost { get; internal set; }
		[JsonInclude] public int TrophyCount { get; internal set; }
		[JsonInclude] public double Xp { get; internal set; }
		[JsonInclude] public double Gold { get; internal set; }
		[JsonInclude] public double Silver { get; internal set; }
	}

	/// <summary>One raid on VictimId by AttackerId (save_multiplayer_game).</summary>
	public class DefenseLog
	{
		[JsonInclude] public int Id { get; internal set; }
		[JsonInclude] public int VictimId { get; internal set; }
		[JsonInclude] public int AttackerId { get; internal set; }
		[JsonInclude] public long Created { get; internal set; }
		[JsonInclude] public int Stars { get; internal set; }
		[JsonInclude] public int TrophyWon { get; internal set; }
		[JsonInclude] public bool Win { get; internal set; }
		[JsonInclude] public double SilverWon { get; internal set; }
		[JsonInclude] public double SilverSteal { get; internal set; }
		[JsonInclude] public bool Read { get; internal set; }
	}

	/// <summary>FromId asks ToId for Count of Resource. Status as ReqResMeta.Status: 0 Pending, 1 Accepted,
	/// 2 Rejected (by ToId), 3 Handled (by FromId).</summary>
	public class ResourceRequest
	{
		[JsonInclude] public int Id { get; internal set; }
		[JsonInclude] public int FromId { get; internal set; }
		[JsonInclude] public int ToId { get; internal set; }
		[JsonInclude] public double Count { get; internal set; }
		[JsonInclude] public string Resource { get; internal set; }
		[JsonInclude] public int Status { get; internal set; }
	}
}
