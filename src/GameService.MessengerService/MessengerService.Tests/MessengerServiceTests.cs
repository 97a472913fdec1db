/*
 * Runs the built messenger service as a child process, feeds it console commands on standard
 * input, and checks the log and reply lines it prints. Lines starting with a number are player
 * requests: user id, player key, method and arguments. Chat puts the Start setup ahead of a test's
 * requests.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Xunit;

namespace MessengerService.Tests
{
	public class MessengerServiceTests
	{
		/// <summary>
		/// Channel setup, service manager connection and launch. Launch should link exactly one
		/// agent, which player requests need.
		/// </summary>
		static readonly string[] Start = { "AddChannel world,guild", "ConnectServiceManager 127.0.0.1 7000 s1", "Launch" };

		static string Run(params string[] lines)
		{
			var info = new ProcessStartInfo("dotnet", "MessengerService.dll")
			{
				WorkingDirectory = AppContext.BaseDirectory,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				StandardOutputEncoding = Encoding.UTF8,
			};
			using (var process = Process.Start(info))
			{
				foreach (var line in lines)
					process.StandardInput.WriteLine(line);
				// Closing input lets the service's read loop reach end of input and exit. Output
				// is read to the end before WaitForExit so that a full pipe cannot stall the
				// child.
				process.StandardInput.Close();
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}

		static string Chat(params string[] lines)
		{
			return Run(Start.Concat(lines).ToArray());
		}

		[Fact]
		public void StartsAndLinksOneAgent()
		{
			// Requests sent before Start find no linked agent. An unknown command name logs an
			// error and does not stop the service.
			string output = Run(new[] { "1 1001 JoinChannel world", "Nothing" }.Concat(Start).ToArray());
			Assert.Contains("ERROR 1 1001 JoinChannel world: no agent linked", output);
			Assert.Contains("ERROR Nothing:", output);
			Assert.Single(output.Split('\n'), l => l.StartsWith("INFO Agent "));
			Assert.Contains("INFO Agent 127.0.0.1:7100 connected", output);
			Assert.Contains("INFO Messenger LINKED", output);
			Assert.Contains("INFO service exit", output);
		}

		[Fact]
		public void LoadsReconnectsAndDisconnectsPlayer()
		{
			// Users 1 and 3 share player key 1001, so the third request reconnects rather than
			// loads. After 3 disconnects, user 4 with that key is loaded afresh.
			string output = Chat("1 1001 JoinChannel world", "2 1002 JoinChannel world", "3 1001 JoinChannel guild",
				"2 1002 SendMessage world hi", "3 1001 Disconnect", "4 1001 JoinChannel world");
			Assert.Contains("Loaduser User.ID=1 pk=1001", output);
			Assert.Contains("\"level\":7,\"name\":\"XiShi\",\"icon\":5,\"gender\":2", output);
			Assert.Contains("reconnect User.ID=3 pk=1001", output);
			Assert.Contains("-> 2 OnMessage", output);
			Assert.DoesNotContain("-> 1 OnMessage", output);
			Assert.DoesNotContain("-> 3 OnMessage", output);
			Assert.Contains("Player[LiBai]断线", output);
			Assert.Contains("Loaduser User.ID=4 pk=1001", output);
		}

		[Fact]
		public void MessageReachesEveryMember()
		{
			string output = Chat("1 1001 JoinChannel tea", "2 1002 JoinChannel tea", "1 1001 SendMessage tea hello");
			Assert.Contains("-> 1 OnMessage [\"tea\",", output);
			Assert.Contains("-> 2 OnMessage [\"tea\",", output);
			Assert.Contains("\"name\":\"LiBai\",\"icon\":3,\"gender\":1},\"content\":\"hello\"", output);
		}

		[Fact]
		public void HistoryKeepsTwentyMessages()
		{
			// Twenty-two sends into a history capped at 20 drop m1 and m2. The three reply lines
			// are picked out in request order.
			var sends = Enumerable.Range(1, 22).Select(i => "1 1001 SendMessage world m" + i);
			string[] output = Chat(new[] { "1 1001 JoinChannel world" }.Concat(sends)
				.Concat(new[] { "1 1001 GetMessages world 30", "1 1001 GetMessages world 2", "1 1001 GetMessages nowhere 5" }).ToArray())
				.Split('\n').Where(l => l.StartsWith("-> 1 GetMessages")).ToArray();
			Assert.Equal(20, output[0].Split("\"content\"").Length - 1);
			Assert.DoesNotContain("\"m2\"", output[0]);
			Assert.Contains("\"m22\"", output[0]);
			Assert.Equal(new[] { "m3", "m4" }, output[1].Split("\"content\":\"").Skip(1).Select(s => s.Split('"')[0]));
			// For a channel that does not exist, the null result is printed as [null] in the
			// reply's argument array.
			Assert.Equal("-> 1 GetMessages [null]", output[2]);
		}

		[Fact]
		public void LeavingStopsMessagesAndEmptyChannelGoes()
		{
			// Once both members leave, the empty channel is gone, so the last send logs a
			// missing-key error and the service still exits.
			string output = Chat("1 1001 JoinChannel tea", "2 1002 JoinChannel tea", "2 1002 LeaveChannel tea",
				"1 1001 SendMessage tea hi", "1 1001 LeaveChannel tea", "1 1001 SendMessage tea again");
			Assert.Contains("-> 1 OnMessage", output);
			Assert.DoesNotContain("-> 2 OnMessage", output);
			Assert.Contains("ERROR 1 1001 SendMessage tea again: The given key 'tea' was not present", output);
			Assert.Contains("INFO service exit", output);
		}
	}
}
