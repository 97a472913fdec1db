// Stand-in for the maker's EasyGame framework, with the ServiceManager server and the Agent that forwards requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Backend;

namespace EasyGame
{
	public static class Log
	{
		public static void Debug(string format, params object[] args)
		{
			Write("DEBUG", format, args);
		}

		public static void Info(string format, params object[] args)
		{
			Write("INFO", format, args);
		}

		public static void Error(string format, params object[] args)
		{
			Write("ERROR", format, args);
		}

		public static void Fatal(string format, params object[] args)
		{
			Write("FATAL", format, args);
		}

		static void Write(string level, string format, object[] args)
		{
			Console.WriteLine(level + " " + string.Format(format, args));
		}
	}

	public static class JSON
	{
		internal static JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

		public static T Parse<T>(string json)
		{
			return JsonSerializer.Deserialize<T>(json, Options);
		}

		internal static T Load<T>(string file)
		{
			return Parse<T>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, file)));
		}
	}

	public class ServiceContext
	{
		Type type;
		object target;
		bool exited;

		public void LaunchCmdline(Type type, object target)
		{
			this.type = type;
			this.target = target;
		}

		public void Run()
		{
			string line;
			while (!this.exited && (line = Console.ReadLine()) != null)
			{
				var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0)
					continue;
				try
				{
					if (int.TryParse(words[0], out _))
						((GameServiceBase)this.target).Forward(words).Wait();
					else
					{
						var method = Find(this.type, words[0]);
						(method.Invoke(this.target, Arguments(method, words.Skip(1))) as Task)?.Wait();
					}
				}
				catch (Exception e)
				{
					while (e.InnerException != null)
						e = e.InnerException;
					Log.Error("{0}: {1}", line, e.Message);
				}
			}
		}

		public void Exit()
		{
			this.exited = true;
		}

		internal static MethodInfo Find(Type type, string name)
		{
			return type.GetMethod(name) ?? throw new MissingMethodException(type.Name, name);
		}

		internal static object[] Arguments(MethodInfo method, IEnumerable<string> words, params object[] first)
		{
			var parameters = method.GetParameters();
			return first.Concat(words.Select((w, i) => Convert.ChangeType(w, parameters[first.Length + i].ParameterType))).ToArray();
		}
	}

	public enum ServiceStatus
	{
		LINKED
	}

	public class AgentInfo
	{
		public string Host;
		public int Port;
	}

	public class ServiceInfo
	{
		public string CustomInfo;
	}

	public class ServiceManager
	{
		Dictionary<string, List<ServiceInfo>> services = JSON.Load<Dictionary<string, List<ServiceInfo>>>("ServiceManager.json");

		public Task<List<ServiceInfo>> GetServicesInfo(string type)
		{
			return Task.FromResult(this.services[type]);
		}
	}

	public class ServiceStub
	{
		Type type;
		object impl;

		public ServiceStub(Type type, object impl)
		{
			this.type = type;
			this.impl = impl;
		}

		internal void Call(User user, string[] words)
		{
			var method = ServiceContext.Find(this.type, words[0]);
			var result = method.Invoke(this.impl, ServiceContext.Arguments(method, words.Skip(1), user));
			if (method.ReturnType != typeof(void))
				User.Multicast(new List<int> { user.ID }).Send(words[0], result);
		}
	}

	public abstract class GameServiceBase
	{
		protected string serivcePath;
		ServiceStub stub;
		AgentInfo agent;
		Dictionary<int, User> users = new Dictionary<int, User>();

		public ServiceManager ServiceManager { get; private set; }
		public DataStorage DataStorage { get; private set; }
		public string Name { get { return this.serivcePath; } }

		public void AddServiceStub(ServiceStub stub)
		{
			this.stub = stub;
		}

		public Task ConnectServiceManager(string uri, int port, string sessionId)
		{
			Log.Info("ServiceManager {0}:{1} session {2}", uri, port, sessionId);
			this.ServiceManager = new ServiceManager();
			return Task.CompletedTask;
		}

		public void ConnectAgent(AgentInfo info)
		{
			Log.Info("Agent {0}:{1} connected", info.Host, info.Port);
			this.agent = info;
		}

		public Task ConnectDataStorage(string name, string password, IDataStorageNotify notify, string serviceType)
		{
			this.DataStorage = new DataStorage();
			Log.Info("{0} connected as {1}", serviceType, name);
			return Task.CompletedTask;
		}

		public void UpdateStatus(ServiceStatus status)
		{
			Log.Info("{0} {1}", this.Name, status);
		}

		protected abstract Task<User> LoadUser(int uid, long playerKey);

		internal async Task Forward(string[] words)
		{
			if (this.agent == null)
				throw new InvalidOperationException("no agent linked");
			int uid = int.Parse(words[0]);
			User user;
			if (words[2] == "Disconnect")
			{
				user = this.users[uid];
				this.users.Remove(uid);
				user.Disconnect();
				return;
			}
			if (!this.users.TryGetValue(uid, out user))
				this.users[uid] = user = await this.LoadUser(uid, long.Parse(words[1]));
			this.stub.Call(user, words[2..]);
		}

		public void Close()
		{
			Log.Info("{0} closed", this.Name);
		}
	}

	public class User
	{
		public int ID { get; private set; }
		public event Action OnDisconnect;

		public User(int id)
		{
			this.ID = id;
		}

		public void Reconnect(int uid)
		{
			this.ID = uid;
		}

		internal void Disconnect()
		{
			this.OnDisconnect?.Invoke();
		}

		public static Connection Multicast(List<int> ids)
		{
			return new Connection(ids);
		}
	}

	public class Connection
	{
		List<int> ids;

		public Connection(List<int> ids)
		{
			this.ids = ids;
		}

		public void Send(string name, params object[] args)
		{
			string json = JsonSerializer.Serialize(args, JSON.Options);
			foreach (int id in this.ids)
				Console.WriteLine("-> {0} {1} {2}", id, name, json);
		}
	}
}
