// Stand-in for the maker's HuaXian game library: players' base info, messages and the messenger's interface.
using System;

namespace HuaXian
{
	public class PlayerKey
	{
		public long value;

		public PlayerKey(long value)
		{
			this.value = value;
		}
	}

	public class PlayerBaseInfo
	{
		public PlayerKey id;
		public int level;
		public string name;
		public int icon;
		public int gender;
	}

	public class MessageData
	{
		public int id;
		public DateTime time;
		public PlayerBaseInfo sender;
		public string content;
	}

	public class HuaXianPlayer { }

	public interface IMessengerServiceImpl
	{
		void JoinChannel(Game.Player player, string channel);
		void LeaveChannel(Game.Player player, string channel);
		MessageData[] GetMessages(Game.Player player, string channel, int lastMsg);
		void SendMessage(Game.Player player, string channel, string content);
	}
}
