/*
 * Runs a line-driven console session against one AppletHost. Each line from standard input that is
 * not blank and does not start with # is echoed and split into words. Run dispatches it by its
 * first word to the matching host method. The failed result entries, the host's page commands and
 * the rendered view are then printed. An exception from a command becomes a single error result,
 * so the session goes on; quit or end of input ends it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Welririx.Core;
using Welririx.UI.Web;

namespace Welririx.Billing.Host
{
	/// <summary>
	/// The console host: does what the framework's host does for a user, one command a line from
	/// standard input, and prints after each command the result, the page commands and the view.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Text printed for the help command only; it is not parsed, so a new command needs both
		/// this text and a case in Run.
		/// </summary>
		private const string Help =
			"open <moniker> [args]         open an applet (a task applet: <schedule key> [<config xml>])\n" +
			"set <control> [value]         type a value into a control (no value: empty)\n" +
			"click <handler> [source|-] [args]  raise a handler, as the source control does\n" +
			"answer <button>               answer the message box (Yes, No, Ok, Close)\n" +
			"select <control> <keys>       select grid rows by key, or a tree node\n" +
			"sort <grid> <column> [desc]   sort a grid\n" +
			"save | next <key> | previous <key>   information viewer toolbar\n" +
			"validate | condition          task applet: validate, read the condition\n" +
			"close | show | help | quit";

		public static int Main()
		{
			AppletHost host = new AppletHost();
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				line = line.Trim();
				// Blank lines and lines starting with # are skipped without echo or output, so
				// input can hold comment lines.
				if (line.Length == 0 || line.StartsWith("#"))
				{
					continue;
				}
				Console.WriteLine("> " + line);
				List<object> words = Split(line);
				// Split may have parsed the first word as an int, so it goes through
				// Convert.ToString before lower-casing; commands are case-insensitive.
				string command = Convert.ToString(words[0]).ToLowerInvariant();
				object[] rest = words.Skip(1).ToArray();
				if (command == "quit")
				{
					break;
				}
				if (command == "help")
				{
					Console.WriteLine(Help);
					continue;
				}
				Result result;
				try
				{
					result = Run(host, command, rest);
				}
				catch (Exception e)
				{
					// Any exception from Run, for instance an index error from sort given no
					// column, becomes an error result with code -1 and is printed like any other
					// failure.
					result = new Result(-1L, ResultSeverity.Error, "Bad command: " + e.Message);
				}
				// A Result enumerates its entries; only the non-success ones are printed.
				foreach (Result entry in result.Where(r => !r.IsSuccess))
				{
					Console.WriteLine("error {0}: {1}", entry.Code, entry.Description);
				}
				foreach (string pageCommand in host.Commands)
				{
					Console.WriteLine("command: " + pageCommand);
				}
				Console.Write(host.Show());
			}
			return 0;
		}

		private static Result Run(AppletHost host, string command, object[] args)
		{
			string first = args.Length > 0 ? Convert.ToString(args[0]) : null;
			switch (command)
			{
				case "open":
					return host.Open(first, args.Skip(1).ToArray());
				case "set":
					return host.Set(first, string.Join(" ", args.Skip(1)));
				case "click":
					// A source of - or no source passes null as the source control; the handler
					// arguments start at the third word.
					return host.Click(first, args.Length > 1 && Convert.ToString(args[1]) != "-" ? Convert.ToString(args[1]) : null, args.Skip(2).ToArray());
				case "answer":
					return host.Answer(first);
				case "select":
					return host.Select(first, args.Skip(1).Select(Convert.ToString).ToArray());
				case "sort":
					return host.Sort(first, Convert.ToString(args[1]), args.Length > 2 && Convert.ToString(args[2]) == "desc");
				case "save":
					return host.Save();
				case "next":
					return host.Next(first);
				case "previous":
					return host.Previous(first);
				case "validate":
					return host.Validate();
				case "condition":
					string config;
					Result result = host.Condition(out config);
					if (config != null)
					{
						// Whitespace between tags is removed so the condition XML prints on one
						// line.
						Console.WriteLine("condition: " + Regex.Replace(config, @">\s+<", "><"));
					}
					return result;
				case "close":
					return host.Close();
				case "show":
					return Result.Success;
				default:
					return new Result(-1L, ResultSeverity.Error, "Unknown command " + command + "; try help.");
			}
		}

		/// <summary>Words of a line: whole numbers as int; a word starting with &lt; takes the rest of the line.</summary>
		private static List<object> Split(string line)
		{
			List<object> words = new List<object>();
			while (line.Length > 0)
			{
				// A word starting with < runs to the end of the line, so XML with spaces stays one
				// word; e.g. open T 5 <c a='1'/> gives open, T, 5 as an int, and <c a='1'/>.
				int end = line.StartsWith("<") ? line.Length : line.IndexOf(' ') < 0 ? line.Length : line.IndexOf(' ');
				string word = line.Substring(0, end);
				int number;
				words.Add(int.TryParse(word, out number) ? (object)number : word);
				line = line.Substring(end).TrimStart();
			}
			return words;
		}
	}
}
