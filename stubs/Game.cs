// Stand-in for the maker's Game library: the player that a service's user is.
using EasyGame;

namespace Game
{
	public class Player : User
	{
		public Backend.PlayerData data;
		public Backend.PlayerKey Key;

		public Player(int id, long pk)
			: base(id)
		{
		}
	}
}
