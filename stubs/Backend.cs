// Stand-in for the maker's Backend library, with the DataStorage server that holds players.
using System.Collections.Generic;
using System.Threading.Tasks;
using EasyGame;

namespace Backend
{
	public class PlayerInfo
	{
		public int level;
		public string name;
		public int icon;
		public int gender;
	}

	public class PlayerData
	{
		public int id;
		public PlayerInfo info;
	}

	public class PlayerKey
	{
		public PlayerKey(long value)
		{
		}
	}

	public class OrderItem { }
	public class ActivityData { }
	public class SystemNoticeData { }

	public interface IDataStorageNotify
	{
		void OnLoadActivePlayers(List<PlayerData> players);
		void OnPlayerRecharge(List<OrderItem> orders);
		void OnPlayerMail(long playerKey);
		void OnPlayersMail(List<long> playerKeys);
		void OnActivities(List<ActivityData> newActivities, List<ActivityData> currentActivities, List<ActivityData> endedActivities);
		void OnSystemNotices(List<SystemNoticeData> notices);
		void OnPlunder(PlayerData player, int money, long target);
		void OnUpdatePlayerRankItemValue(int sid, int pid, int type, int value);
	}

	public class DataStorage
	{
		Dictionary<long, PlayerData> players = JSON.Load<Dictionary<long, PlayerData>>("DataStorage.json");

		public Task<PlayerData> LoadPlayer(long playerKey)
		{
			return Task.FromResult(this.players.GetValueOrDefault(playerKey));
		}
	}
}
