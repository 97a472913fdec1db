/*
 * Entry point. It installs a last-chance exception logger, switches the console to UTF-8, hands a
 * MessengerService to the command-line launcher, and runs the context until it exits, then closes
 * the service.
 */
using System;
using EasyGame;
using System.Collections.Generic;
using Backend;
using HuaXian;
using HuaXian.Protocol;

namespace MessengerService
{
	class Program
	{
		static void Main(string[] args)
		{
			ServiceContext context = new ServiceContext();

			// unhandled exception
			AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
			{
				// 记录错误日志
				Exception e2 = (Exception)e.ExceptionObject;
				// Logs each inner exception while descending, so the fatal entry reports the
				// innermost one, not the outer exception.
				while(e2.InnerException !=  null)
				{
					e2 = e2.InnerException;
					Log.Error("Error message: {0}\n\tCall Stack:{1}", e2.Message, e2.StackTrace);
				}

				Log.Fatal("UnhandledException. Error message: {0}\n\tCall Stack:{1}\n\n", e2.Message, e2.StackTrace);
				context.Exit();
			};
			try
			{
				Console.InputEncoding = System.Text.Encoding.UTF8;
				Console.OutputEncoding = System.Text.Encoding.UTF8;

				System.Threading.Thread.CurrentThread.Name = "Main";

				MessengerService service = new MessengerService();
				context.LaunchCmdline(typeof(ICmdLine), service);
				context.Run();
				Log.Info("service exit");
				service.Close();
			}
			catch (Exception ex)
			{
				// A failure during setup or the run loop is logged here, and the service is not
				// closed.
				Log.Error("service failed. error:{0}\ncall stack:{1}", ex.Message, ex.StackTrace);
			}
		}
	}
}
