using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Xunit;

namespace MessengerService.Tests
{
	public class MessengerServiceTests
	{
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
				process.StandardInput.Close();
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}

		[Fact]
		public void StartsAndLinksOneAgent()
		{
			string output = Run(new[] { "1 1001 JoinChannel world", "Nothing" }.Concat(Start).ToArray());
			Assert.Contains("ERROR 1 1001 JoinChannel world: no agent linked", output);
			Assert.Contains("ERROR Nothing:", output);
			Assert.Single(output.Split('\n'), l => l.StartsWith("INFO Agent "));
			Assert.Contains("INFO Agent 127.0.0.1:7100 connected", output);
			Assert.Contains("INFO Messenger LINKED", output);
			Assert.Contains("INFO service exit", output);
		}
	}
}
