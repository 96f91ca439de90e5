// Stands in for the phone's user: reads touches from standard input, one a line, and prints the screen after each.
using System;
using System.Threading;

namespace Handset
{
	static class Program
	{
		const string Help = @"help                          this list
screen                        show the screen again (so does an empty line)
tap <text>                    tap a button, toolbar item or list row by its text
type <placeholder> = <text>   type into the entry with that placeholder
return <placeholder>          press return in that entry
back                          the back button
drawer                        open the drawer
refresh                       pull the list down to refresh
answer <choice>               answer the open alert or action sheet
quit                          end the app";

		static int Main()
		{
			using (var phone = new Phone())
			{
				var opened = 0;
				Console.WriteLine(Settle(phone));
				string line;
				while ((line = Console.ReadLine()) != null)
				{
					line = line.Trim();
					var space = line.IndexOf(' ');
					var verb = space < 0 ? line : line.Substring(0, space);
					var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
					try
					{
						switch (verb)
						{
							case "": case "screen": break;
							case "help": Console.WriteLine(Help); continue;
							case "quit": return 0;
							case "tap": phone.Tap(rest); break;
							case "type":
								var equals = rest.IndexOf('=');
								if (equals < 0) throw new ArgumentException("type <placeholder> = <text>");
								phone.Type(rest.Substring(0, equals).Trim(), rest.Substring(equals + 1).Trim());
								break;
							case "return": phone.Return(rest); break;
							case "back": phone.Back(); break;
							case "drawer": phone.Drawer(); break;
							case "refresh": phone.Refresh(); break;
							case "answer": phone.Answer(rest); break;
							default: Console.WriteLine("unknown command; type help"); continue;
						}
					}
					catch (Exception e) when (e is InvalidOperationException || e is ArgumentException)
					{
						Console.WriteLine("! " + e.Message.Split('\n')[0]);
						if (e.InnerException != null)
						{
							Console.WriteLine(e.InnerException);
							return 1;
						}
						continue;
					}
					var screen = Settle(phone);
					var started = phone.Started;
					for (; opened < started.Count; opened++)
						Console.WriteLine("(the phone opens " + started[opened] + ")");
					Console.WriteLine(screen);
				}
			}
			return 0;
		}

		/// <summary>
		/// The app answers asynchronously: the screen is printed once it has not changed for a
		/// moment (5 s at most).
		/// </summary>
		static string Settle(Phone phone)
		{
			var screen = phone.Screen();
			var until = DateTime.UtcNow.AddSeconds(5);
			var stableSince = DateTime.UtcNow;
			// A real screen shows changes as they happen. Here the app is only looked at after a
			// command, so anything it changes after the 5 s cap, or between commands, appears only
			// with the next command.
			while (DateTime.UtcNow < until && DateTime.UtcNow - stableSince < TimeSpan.FromMilliseconds(400))
			{
				Thread.Sleep(50);
				var next = phone.Screen();
				if (next != screen || next.Contains("(busy)") || next.Contains("(refreshing)"))
				{
					screen = next;
					stableSince = DateTime.UtcNow;
				}
			}
			return screen;
		}
	}
}
