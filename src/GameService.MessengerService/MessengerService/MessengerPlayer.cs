/*
 * Wraps a game player with its backend player key and, when stored data is given, a base-info
 * snapshot of id, level, name, icon and gender copied from that data.
 */
using EasyGame;
using Backend;
using HuaXian;
using Game;
using HuaXian.Protocol;

namespace MessengerService
{
	class MessengerPlayer : Game.Player
	{
		public HuaXian.PlayerBaseInfo Info { get; private set; }

		public MessengerPlayer(int id, long pk, Backend.PlayerData data)
			: base(id, pk)
		{
			this.data = data;
			this.Key = new Backend.PlayerKey(pk);
			// With null data, Info stays null.
			if (data != null)
			{
				this.Info = new HuaXian.PlayerBaseInfo();

				this.Info.id = new HuaXian.PlayerKey(data.id);
				this.Info.level = data.info.level;
				this.Info.name = data.info.name;
				this.Info.icon = data.info.icon;
				this.Info.gender = data.info.gender;
			}
		}
	}
}
