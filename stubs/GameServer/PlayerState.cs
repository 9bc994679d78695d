// Stand-in server's memory of its one player (the wire lists live in Data, as player.json sends them).
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public class PlayerState
	{
		public bool Registered;
		public string Uuid;
		public long PublicId;
		public string Ssid;
		public string TransferCode;
		public string TransferToken;
		public string LoginDay;
		public int LoginCount;
		public int ThisMonthCharge;
		/// <summary>u_player, u_unit, u_item, u_room, ... plus u_box, u_box_history, u_gasha, u_gasha_box.</summary>
		public JObject Data;
		public List<long> Follows = new List<long>();
		public List<long> Followers = new List<long>();
		public List<int> ChallengesTaken = new List<int>();
		public int BattleWins;
		/// <summary>The battle that puzzle/*start.json opened (its request), until result/retire.</summary>
		public JObject Battle;
		public ulong TutorialGashaUnit;
		/// <summary>The public id of a friend whose visit to this mansion waits to be reported and collected (0: none).</summary>
		public long PendingVisit;

		public JObject Player { get { return (JObject)Data["u_player"]; } }
		public string Name { get { return (string)Player["player_name"]; } }

		public static PlayerState New(JToken template)
		{
			return new PlayerState { Data = (JObject)template.DeepClone() };
		}
	}
}
