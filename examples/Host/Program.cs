/*
 * Reads commands from standard input, one per line, runs each against a single UserSession, and
 * prints what the session recorded in Shown followed by the result's text. Main sets the default
 * data provider from the DatabaseFolder setting before any command runs. Run checks for a
 * signed-in user and an open applet before it dispatches on the first word, and Argument turns
 * numeric words into ints. Exceptions are caught per line, so one failing command does not end the
 * loop.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Reflection;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.UI.Web;

namespace Welririx.Host
{
	/// <summary>
	/// The web host's part, typed: reads one command a line and prints what the user would now see.
	/// user NAME | open APPLET [ARG...] | set CONTROL VALUE | call METHOD | select KEY | answer BUTTON | close
	/// </summary>
	internal static class Program
	{
		private static void Main()
		{
			DataProvider.Default = new DataProvider(ConfigurationManager.AppSettings["DatabaseFolder"]);
			UserSession session = new UserSession();
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0) continue;
				Result res = null;
				try
				{
					res = Run(session, words);
				}
				catch (Exception e)
				{
					// Calls made through reflection, such as MethodInfo.Invoke in the session's
					// Call, wrap the thrown exception in a TargetInvocationException; unwrapping
					// it prints the applet's own exception type and message.
					Exception cause = e is TargetInvocationException ? e.InnerException : e;
					Console.WriteLine("  error: " + cause.GetType().Name + ": " + cause.Message);
				}
				session.Shown.ForEach(s => Console.WriteLine("  " + s));
				session.Shown.Clear();
				if (res != null && res.Text != "") Console.WriteLine("  result: " + res.Text);
			}
		}

		private static Result Run(UserSession session, string[] words)
		{
			if (words[0] != "user" && session.User == null) return new Result(-1, ResultSeverity.Error, "Sign in first: user NAME");
			if (words[0] != "user" && words[0] != "open" && session.Top == null) return new Result(-1, ResultSeverity.Error, "No applet is open.");
			switch (words[0])
			{
				// A command that is missing its word, such as a bare "user", throws at words[1],
				// and Main prints that as an error line.
				case "user":
					return session.SignIn(words[1]);
				case "open":
					return session.Open(words[1], words.Skip(2).Select(Argument).ToArray());
				case "set":
					return session.Set(words[1], string.Join(" ", words.Skip(2)));
				case "call":
					return session.Call(words[1]);
				case "select":
					return session.Select(int.Parse(words[1]));
				case "answer":
					return session.Answer(words[1]);
				case "close":
					return session.Close();
				default:
					return new Result(-1, ResultSeverity.Error, "Commands: user, open, set, call, select, answer, close.");
			}
		}

		private static object Argument(string word)
		{
			int number;
			// For example, "42" becomes the boxed int 42, while "4x" stays a string.
			return int.TryParse(word, out number) ? (object)number : word;
		}
	}
}
