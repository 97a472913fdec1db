/*
 * Runs the messenger game service. It registers the messenger stub, takes channel setup,
 * service-manager connection and launch through the command-line interface, and serves channel
 * join, leave, history and send calls. Loaded players are cached by player key until they
 * disconnect. Channel membership is stored as player.ID and is cleared on reconnect or disconnect.
 * Each channel keeps at most the last MAX_QUEUE messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EasyGame;
using Backend;
using Game;
using HuaXian;
using HuaXian.Protocol;

namespace MessengerService
{
	interface ICmdLine
	{
		void AddChannel(string channels);

		Task ConnectServiceManager(string uri, int port, string sessionId);

		Task Launch();
	}

	class MessengerService : GameServiceBase, ICmdLine, HuaXian.IMessengerServiceImpl, IDataStorageNotify
	{
		/// <summary>
		/// Created by AddChannel or on first join; removed when LeaveChannel empties one.
		/// </summary>
		Dictionary<string, Channel> _channels = new Dictionary<string, Channel>();

		public MessengerService()
		{
			this.serivcePath = "Messenger";
			this.AddServiceStub(new IMessengerServiceStub(this));
		}

		void ICmdLine.AddChannel(string channels)
		{
			// "world,guild" yields two channels; a repeated name replaces the existing channel
			// with an empty one, dropping its members and history.
			foreach(var ch in channels.Split(','))
			{
				Log.Info("add Channel: {0}", ch);
				_channels[ch] = new Channel(ch) { Messages = new Queue<MessageData>(MAX_QUEUE) };
			}
		}

        Task ICmdLine.ConnectServiceManager(string uri, int port, string sessionId)
		{
			return this.ConnectServiceManager(uri, port, sessionId);
		}
		async Task ICmdLine.Launch()
		{
			// Connects only to agents that published custom info, and the status becomes LINKED
			// only after data storage connects.
			var agents = await this.ServiceManager.GetServicesInfo("Agent");
			foreach(var info in agents)
			{
				if(!string.IsNullOrEmpty(info.CustomInfo))
				{
					this.ConnectAgent(JSON.Parse<AgentInfo>(info.CustomInfo));
				}
			}

			await this.ConnectDataStorage(this.Name, "hello", this, "DataStorage");
			this.UpdateStatus(ServiceStatus.LINKED);
		}

		protected override async Task<User> LoadUser(int uid, long playerKey)
		{
			MessengerPlayer player;
			// A known player key is a reconnect: the cached object is kept but dropped from every
			// channel, so the player must join again.
			if(_players.TryGetValue(playerKey, out player))
			{
				Log.Info("reconnect User.ID={0} pk={1}", uid, playerKey);
				foreach (var ch in _channels.Values)
					ch.Leave(player.ID);
				player.Reconnect(uid);
				return player;
			}
			Log.Info("Loaduser User.ID={0} pk={1}", uid, playerKey);
			var data = await DataStorage.LoadPlayer(playerKey);
			player = new MessengerPlayer(uid, playerKey, data);
			_players[playerKey] = player;
			// Removing the key here makes the next LoadUser for it reload from data storage.
			player.OnDisconnect += () => 
			{
				Log.Debug("Player[{0}]断线", player.Info.name);
				_players.Remove(playerKey);
				foreach (var ch in _channels.Values)
					ch.Leave(player.ID);
			};
			return player;
		}

        private static Dictionary<long, MessengerPlayer> _players = new Dictionary<long, MessengerPlayer>();
		//------------------------------ Implementations ------------------------------
		const int MAX_QUEUE = 20;

		public MessageData[] GetMessages(Game.Player player, string channel, int lastMsg)
		{
			Channel ch;
			if (!_channels.TryGetValue(channel, out ch))
				return null;
			// Takes the oldest entries, not the newest: with 20 queued and lastMsg 5, the first
			// five enqueued are returned. A lastMsg of zero or less gives an empty array, and an
			// unknown channel gives null.
			return ch.Messages.Take(Math.Min(lastMsg, ch.Messages.Count)).ToArray();
		}
		public void JoinChannel(Game.Player player, string channel)
		{
			if (_channels.ContainsKey(channel))
				_channels[channel].Join(player.ID);
			else
			{
				Channel ch = new Channel(channel) { Messages = new Queue<MessageData>(MAX_QUEUE) };
				_channels.Add(channel, ch);
				ch.Join(player.ID);
			}
		}

		public void LeaveChannel(Game.Player player, string channel)
		{
			// The indexer throws for an unknown channel; a channel left empty is removed, so
			// rejoining starts it with no history.
			Channel ch = _channels[channel];
			ch.Leave(player.ID);
			if (ch.Players.Count == 0)
			{
				_channels.Remove(channel);
			}
		}

		public void SendMessage(Game.Player p, string channel, string content)
		{
			Channel ch = _channels[channel];
			// The cast throws unless the caller was loaded as a MessengerPlayer.
			MessengerPlayer player = (MessengerPlayer)p;
			MessageData msg = new MessageData()
			{
				id = 0,
				time = DateTime.Now,
				sender = player.Info,
				content = content,
			};

			// Members are notified before storing; the trim keeps at most 20, so the 21st message
			// evicts the oldest.
			IMessengerNotifyProxy.OnMessage(ch.GetConnection(), channel, msg);

			ch.Messages.Enqueue(msg);
			if (ch.Messages.Count > MAX_QUEUE)
				ch.Messages.Dequeue();
		}

		void IDataStorageNotify.OnLoadActivePlayers(List<Backend.PlayerData> players) { throw new NotImplementedException(); }
		void IDataStorageNotify.OnPlayerRecharge(List<Backend.OrderItem> orders) { throw new NotImplementedException(); }
		void IDataStorageNotify.OnPlayerMail(long playerKey) { throw new NotImplementedException(); }
		void IDataStorageNotify.OnPlayersMail(List<long> playerKeys) { throw new NotImplementedException(); }
		void IDataStorageNotify.OnActivities(List<ActivityData> newActivities, List<ActivityData> currentActivities, List<ActivityData> endedActivities) { throw new NotImplementedException(); }
		void IDataStorageNotify.OnSystemNotices(List<SystemNoticeData> notices) { throw new NotImplementedException(); }
		void IDataStorageNotify.OnPlunder(Backend.PlayerData player, int money, long target) { throw new NotImplementedException(); }
		void IDataStorageNotify.OnUpdatePlayerRankItemValue(int sid, int pid, int type, int value) { throw new NotImplementedException(); }


		public void JoinChannel(HuaXianPlayer huaXianPlayer, string channel)
		{
			throw new NotImplementedException();
		}

		public void LeaveChannel(HuaXianPlayer huaXianPlayer, string channel)
		{
			throw new NotImplementedException();
		}

		public MessageData[] GetMessages(HuaXianPlayer huaXianPlayer, string channel, int lastMsg)
		{
			throw new NotImplementedException();
		}

		public void SendMessage(HuaXianPlayer huaXianPlayer, string channel, string content)
		{
			throw new NotImplementedException();
		}
	}
}
