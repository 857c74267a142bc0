// Stand-in for the suite's framework: the commands an applet sends to the browser, kept on its page
// for the host to show.
using System.Linq;

namespace Welririx.UI.Web
{
	public abstract class Command
	{
		protected Command(params object[] args)
		{
			Args = args;
		}

		public object[] Args { get; private set; }

		public override string ToString()
		{
			return GetType().Name + "(" + string.Join(", ", Args.Select(a => "\"" + a + "\"")) + ")";
		}
	}

	public class CmdSetViewTabTitle : Command
	{
		public CmdSetViewTabTitle(string title, string viewId) : base(title, viewId) { }
	}

	public class CmdSetGroupTitle : Command
	{
		public CmdSetGroupTitle(string groupId, string title) : base(groupId, title) { }
	}

	public class CmdSetValidationMsg : Command
	{
		public CmdSetValidationMsg(string controlId, string message) : base(controlId, message) { }
	}

	public class CmdAddDropDownSelection : Command
	{
		public CmdAddDropDownSelection(string controlId, string text, string value) : base(controlId, text, value) { }
	}

	public class CmdSetControlValue : Command
	{
		public CmdSetControlValue(string controlId, object value) : base(controlId, value) { }
	}

	public class CmdSetControlAttribute : Command
	{
		public CmdSetControlAttribute(string controlId, string attribute, object value) : base(controlId, attribute, value) { }
	}

	public class CmdShowMessageBox : Command
	{
		public enum MessageBoxType { Ok, OkClose, YesNoCancel }
		public enum MessageBoxButton { Ok, Close, Yes, No, Cancel }

		public CmdShowMessageBox(string message, MessageBoxType type, MessageBoxButton defaultButton) : base(message, type, defaultButton) { }
	}
}
