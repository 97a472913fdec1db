// Stand-in for the maker's HuaXian.Protocol: the messenger's service stub and its notify proxy.
using EasyGame;

namespace HuaXian.Protocol
{
	public class IMessengerServiceStub : ServiceStub
	{
		public IMessengerServiceStub(IMessengerServiceImpl impl)
			: base(typeof(IMessengerServiceImpl), impl)
		{
		}
	}

	public static class IMessengerNotifyProxy
	{
		public static void OnMessage(Connection conn, string channel, MessageData msg)
		{
			conn.Send("OnMessage", channel, msg);
		}
	}
}
