/*
 * Models one named chat channel: the set of member player ids, a message queue that its owner
 * creates and fills, and a multicast target built from the members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EasyGame;
using Game;
using HuaXian;


namespace MessengerService
{
	class Channel
	{
		public string Name { get; private set; }
		public Queue<MessageData> Messages;
		public HashSet<int> Players = new HashSet<int>();

		public Channel(string name)
		{
			this.Name = name;
		}

		/// <summary>
		/// Passes a list copy of the current member ids to User.Multicast on each call, so later
		/// joins or leaves are not reflected in a connection already returned.
		/// </summary>
		public EasyGame.Connection GetConnection()
		{
			return User.Multicast(Players.ToList());
		}

		public void Join(int playerId)
		{
			if(!Players.Contains(playerId))
				Players.Add(playerId);
		}

		public void Leave(int playerId)
		{
			Players.Remove(playerId);
		}
	}
}
