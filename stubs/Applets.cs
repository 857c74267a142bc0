// Stand-in for the suite's framework: applets, their views and state, and the user's session that
// drives them as the web host would. A view's markup (plain ASP.NET) is read as XML, one control made
// per runat="server" element, and run through System.Web's own page lifecycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Xml.Linq;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web.Events
{
	public delegate Result EventDelegate(params object[] args);
}

namespace Welririx.UI.Web
{
	public class ViewContext
	{
		/// <summary>The posted values, keyed by client id; a grid's value is its GridState.</summary>
		public Hashtable ControlValues { get; } = new Hashtable();
		public string SourceID { get; set; }
	}

	public class AppletPage
	{
		private readonly Applet m_Applet;

		internal AppletPage(Applet applet)
		{
			m_Applet = applet;
		}

		public List<Command> Commands { get; } = new List<Command>();
		public string ViewPage { get { return m_Applet.TopView == null ? "" : m_Applet.TopView.Url; } }
		public string ViewId { get { return m_Applet.TopView == null ? "" : m_Applet.TopView.Root.ID; } }

		public Result AddCommand(Command command)
		{
			Commands.Add(command);
			m_Applet.Session.Shown.Add(command.ToString());
			return Result.Success;
		}
	}

	/// <summary>The applet's components, kept in its state under their ids.</summary>
	public class ComponentList
	{
		private const string s_Ids = "ComponentList";
		private readonly Applet m_Applet;

		internal ComponentList(Applet applet)
		{
			m_Applet = applet;
		}

		private List<string> Ids
		{
			get
			{
				if (m_Applet.GetStateValue(s_Ids) == null) m_Applet.SaveStateValue(s_Ids, new List<string>());
				return (List<string>)m_Applet.GetStateValue(s_Ids);
			}
		}

		public void Add(string typeName, string id)
		{
			Add(ServerApplication.NewComponent(typeName, m_Applet.CurrentUser), id);
		}

		public void Add(object component, string id)
		{
			m_Applet.SaveStateValue(id, component);
			if (!Ids.Contains(id)) Ids.Add(id);
		}

		public object GetByID(string id)
		{
			return m_Applet.GetStateValue(id);
		}

		public void Clear()
		{
			Ids.ForEach(m_Applet.ClearStateValue);
			Ids.Clear();
		}
	}

	internal class View
	{
		public string Url;
		public Control Root;
	}

	public abstract class Applet
	{
		internal readonly List<View> Views = new List<View>();
		internal UserSession Session;
		internal EventDelegate ParentDelegate;
		internal EventDelegate MessageHandler;

		protected Applet()
		{
			Page = new AppletPage(this);
			CompList = new ComponentList(this);
		}

		public AppletPage Page { get; private set; }
		public ViewContext VContext { get; } = new ViewContext();
		public ComponentList CompList { get; private set; }
		public IAccessUser CurrentUser { get { return Session.User; } }
		internal View TopView { get { return Views.LastOrDefault(); } }
		protected virtual string PageUrl { get { return null; } }

		/// <summary>The module's folder of views: the last part of the applet's namespace.</summary>
		protected string PagePath { get { return GetType().Namespace.Substring(GetType().Namespace.LastIndexOf('.') + 1); } }

		#region Lifecycle
		public virtual Result InitView()
		{
			return InitView(false, PageUrl);
		}

		public virtual Result InitView(object key)
		{
			return InitView();
		}

		/// <summary>Opens the view at the url, as a modal one or in the applet's tab.</summary>
		protected Result InitView(bool bModal, string url)
		{
			return OpenView(url, bModal ? "modal" : "tab", null);
		}

		protected internal virtual Result SetDefaultValues()
		{
			return Result.Success;
		}

		protected virtual Result InitialLoad()
		{
			return Result.Success;
		}

		protected virtual void CleanUpStateSettings()
		{
			CompList.Clear();
		}

		/// <summary>Closes the applet; a child hands its grid's selected key to its parent's delegate.</summary>
		protected internal void CloseView()
		{
			CleanUpStateSettings();
			Session.Applets.Remove(this);
			Session.Shown.Add("closed " + GetType().Name);
			if (ParentDelegate != null)
			{
				Grid grid = FindGrid();
				GridState state = grid == null ? null : grid.State;
				ParentDelegate(state == null || state.SelectedKey == null ? new object[0] : new[] { state.SelectedKey });
			}
		}

		protected Result OpenWindow(string url, int width, int height)
		{
			return OpenView(url, "window " + width + "x" + height, null);
		}

		protected Result OpenModalWindow(string url, int width, int height, string title)
		{
			return OpenView(url, "modal " + width + "x" + height, title);
		}

		protected Result CloseModalView(bool bRefresh)
		{
			Session.Shown.Add("closed " + TopView.Url);
			Views.Remove(TopView);
			return Result.Success;
		}

		private Result OpenView(string url, string kind, string title)
		{
			View view = new View { Url = url, Root = ViewLoader.Load(url, "v" + ++Session.ViewCount) };
			Views.Add(view);
			foreach (EditBox input in Controls().OfType<EditBox>())
			{
				VContext.ControlValues[input.ClientID] = "";
			}
			InfoViewerPage page = view.Root as InfoViewerPage;
			title = title ?? (page == null ? null : page.HeaderTitle);
			Session.Shown.Add(kind + " " + url + (title == null ? "" : ": " + title));
			return InitialLoad();
		}
		#endregion

		#region State
		protected internal void SaveStateValue(string key, object value)
		{
			Session.State(GetType())[key] = value;
		}

		protected internal object GetStateValue(string key)
		{
			return Session.State(GetType())[key];
		}

		protected internal void ClearStateValue(string key)
		{
			Session.State(GetType()).Remove(key);
		}
		#endregion

		#region Controls
		internal IEnumerable<Control> Controls()
		{
			return TopView == null ? new Control[0] : All(TopView.Root);
		}

		private static IEnumerable<Control> All(Control parent)
		{
			return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
		}

		internal Grid FindGrid()
		{
			return Controls().OfType<Grid>().FirstOrDefault();
		}

		public Control FindControl(string id)
		{
			return TopView == null ? null : TopView.Root.FindControl(id);
		}

		/// <summary>The name's client id in the showing view: a user control's children carry its id as prefix.</summary>
		protected string GetDecoratedName(string name)
		{
			return TopView.Root is UserControl ? TopView.Root.ClientID + "_" + name : name;
		}

		protected object GetControlValue(string id)
		{
			return VContext.ControlValues[id];
		}

		private string KeyContaining(string part)
		{
			return VContext.ControlValues.Keys.Cast<string>().FirstOrDefault(k => k.Contains(part));
		}

		protected object GetControlValueContaining(string part)
		{
			string key = KeyContaining(part);
			return key == null ? null : VContext.ControlValues[key];
		}

		protected Result SetControlValue(string id, object value)
		{
			VContext.ControlValues[id] = value;
			Session.Shown.Add("value " + id + " = " + value);
			return Result.Success;
		}

		protected Result SetControlValueContaining(string part, object value)
		{
			string key = KeyContaining(part);
			return key == null ? Result.NoDataFound : SetControlValue(key, value);
		}

		protected Result EnableControl(string id, bool enable)
		{
			Control control = Controls().FirstOrDefault(c => c.ClientID == id);
			if (control == null) return Result.NoDataFound;
			((System.Web.UI.WebControls.WebControl)control).Enabled = enable;
			Session.Shown.Add((enable ? "enabled " : "disabled ") + id);
			return Result.Success;
		}

		/// <summary>Each required field of the showing view has a value; a message marks each that has none.</summary>
		protected bool ValidatePageControls()
		{
			bool valid = true;
			foreach (EditBox input in Controls().OfType<EditBox>().Where(c => c.Required && Converter.CastToString(GetControlValue(c.ClientID)) == ""))
			{
				Page.AddCommand(new CmdSetValidationMsg(input.ClientID, "A value is required."));
				valid = false;
			}
			return valid;
		}
		#endregion

		#region Services
		protected object NewComponent(string name, IAccessUser user)
		{
			return ServerApplication.NewComponent(name, user);
		}

		protected Result SetViewTabTitle(string title)
		{
			return Page.AddCommand(new CmdSetViewTabTitle(title, Page.ViewId));
		}

		protected Result LoadLocalString(ref string text, string key)
		{
			return ServerApplication.Strings.LoadLocalString(ref text, this, key);
		}

		protected Result OpenMessageBox(string message)
		{
			return OpenMessageBox(message, CmdShowMessageBox.MessageBoxType.Ok, null, CmdShowMessageBox.MessageBoxButton.Ok);
		}

		/// <summary>Shows a message box; the user's answer calls the handler with the button's name.</summary>
		protected Result OpenMessageBox(string message, CmdShowMessageBox.MessageBoxType type, EventDelegate handler, CmdShowMessageBox.MessageBoxButton defaultButton)
		{
			MessageHandler = handler;
			return Page.AddCommand(new CmdShowMessageBox(message, type, defaultButton));
		}

		protected Result CallChildApplet(string name, EventDelegate closed, object[] args)
		{
			return Session.Open(name, args, closed);
		}
		#endregion
	}

	public abstract class SearchApplet : Applet
	{
		public virtual Result PerformSearch()
		{
			return PerformSearchAddingWhereOps(new DBOperativeCollection());
		}

		public virtual Result DefaultClearRule()
		{
			return Result.Success;
		}

		/// <summary>
		/// Fills the view's grid with the rows that the where ops select, with one more condition for
		/// each filled field that is bound to a common id.
		/// </summary>
		protected Result PerformSearchAddingWhereOps(DBOperativeCollection where)
		{
			Grid grid = FindGrid();
			if (grid == null) return new Result(-1, ResultSeverity.Error, "The view has no grid.");
			DBOperativeCollection ops = new DBOperativeCollection();
			ops.AddRange(where);
			foreach (EditBox field in Controls().OfType<EditBox>().Where(c => c.CommonID != null))
			{
				string value = Converter.CastToString(GetControlValue(field.ClientID));
				if (value != "") ops.Add(new IDOperativeByCommonID(PagePath, field.CommonID, ComparisonOperator.Equal, value));
			}

			List<GridColumn> columns = grid.Controls.OfType<GridColumn>().ToList();
			CDBSchema schema = null;
			DataSource source = new DataSource();
			DataViewPager rows = null;
			Result res = ServerApplication.GetSchemaLoader(CurrentUser.GetProvider()).GenerateSchemaByCommonID(PagePath, columns[0].CommonID.Split('.')[0], ref schema);
			if (res.IsSuccess) res += source.Init(schema, CurrentUser.GetProvider());
			if (res.IsSuccess) res += source.Select(columns.Select(c => new KeyValuePair<string, string>(c.DataField, c.CommonID)), ops, grid.DataKeyField, ref rows);
			if (!res.IsSuccess) return res;

			grid.State = new GridState { Data = rows, DataSource = rows };
			VContext.ControlValues[grid.ClientID] = grid.State;
			Session.Shown.Add("grid " + grid.ClientID + ": " + string.Join(" | ", columns.Select(c => c.DataField)));
			foreach (DataRowView row in rows)
			{
				Session.Shown.Add("  " + string.Join(" | ", row.Row.ItemArray));
			}
			return res;
		}
	}

	public abstract class InfoViewerApplet : Applet
	{
		private const string s_Component = "InfoViewerComponent";

		/// <summary>Names the component whose record the viewer shows.</summary>
		protected Result InitInfoViewer(object key, string componentId)
		{
			SaveStateValue(s_Component, componentId);
			return Result.Success;
		}

		/// <summary>Puts the record's values into the view's fields bound to its common ids.</summary>
		protected override Result InitialLoad()
		{
			Result res = Result.Success;
			object component = CompList.GetByID((string)GetStateValue(s_Component));
			foreach (EditBox field in Controls().OfType<EditBox>().Where(c => c.CommonID != null))
			{
				object value = component;
				foreach (string name in field.CommonID.Split('.').Skip(1))
				{
					value = value.GetType().GetProperty(name).GetValue(value);
				}
				res += SetControlValue(field.ClientID, value);
			}
			return res;
		}
	}

	public class InfoViewerPage : Page
	{
		public string HeaderTitle { get; set; }
	}

	internal static class ViewLoader
	{
		/// <summary>Builds the view from its markup and runs it through System.Web's lifecycle.</summary>
		public static Control Load(string url, string id)
		{
			string markup = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, url));
			Match inherits = Regex.Match(markup, "<%@[^%]*Inherits=\"([^\"]+)\"");
			Type type = inherits.Success ? ServerApplication.FindType(inherits.Groups[1].Value) : url.EndsWith(".ascx") ? typeof(UserControl) : typeof(Page);
			Control root = (Control)Activator.CreateInstance(type);
			Page page = root as Page ?? new Page();
			root.ID = id;
			if (root != page) page.Controls.Add(root);
			AddControls(root, XElement.Parse("<view>" + Regex.Replace(markup, "<%@.*?%>", "", RegexOptions.Singleline) + "</view>"));
			((IHttpHandler)page).ProcessRequest(new HttpContext(new HttpRequest(url, "http://localhost/" + url, ""), new HttpResponse(TextWriter.Null)));
			return root;
		}

		private static void AddControls(Control parent, XElement element)
		{
			foreach (XElement child in element.Elements())
			{
				Control control = parent;
				if (child.Attribute("runat") != null)
				{
					control = (Control)Activator.CreateInstance(ServerApplication.FindType("Welririx.UI.Web.Controls." + child.Name.LocalName));
					foreach (XAttribute attribute in child.Attributes().Where(a => a.Name != "runat"))
					{
						PropertyInfo prop = control.GetType().GetProperty(attribute.Name.LocalName);
						prop.SetValue(control, TypeDescriptor.GetConverter(prop.PropertyType).ConvertFromInvariantString(attribute.Value));
					}
					parent.Controls.Add(control);
				}
				AddControls(control, child);
			}
		}
	}

	/// <summary>
	/// A signed-in user's session: the applets open, top last, their state, and what the user was
	/// shown since the host last read it.
	/// </summary>
	public class UserSession
	{
		private readonly Dictionary<Type, Hashtable> m_States = new Dictionary<Type, Hashtable>();
		internal int ViewCount;

		public IAccessUser User { get; private set; }
		public List<Applet> Applets { get; } = new List<Applet>();
		public List<string> Shown { get; } = new List<string>();
		public Applet Top { get { return Applets.LastOrDefault(); } }

		internal Hashtable State(Type applet)
		{
			if (!m_States.ContainsKey(applet)) m_States[applet] = new Hashtable();
			return m_States[applet];
		}

		public Result SignIn(string name)
		{
			AccessUser user = new AccessUser { UserName = name };
			Result res = user.Load();
			if (user.IsLoaded)
			{
				User = user;
				Shown.Add("signed in as " + name);
			}
			return res;
		}

		/// <summary>Creates the applet, sets its defaults and calls the InitView that fits the arguments.</summary>
		public Result Open(string name, object[] args)
		{
			return Open(name, args, null);
		}

		internal Result Open(string name, object[] args, EventDelegate closed)
		{
			Applet applet = ServerApplication.NewComponent(name, User) as Applet;
			if (applet == null) return new Result(-1, ResultSeverity.Error, "There is no applet " + name + ".");
			applet.Session = this;
			applet.ParentDelegate = closed;
			Applets.Add(applet);
			Result res = applet.SetDefaultValues();
			return res + (Result)applet.GetType().InvokeMember("InitView", BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, applet, args ?? new object[0]);
		}

		/// <summary>Types the value into the field, named by its client id or the id it ends with; it becomes the event's source.</summary>
		public Result Set(string control, string value)
		{
			string key = Top.VContext.ControlValues.Keys.Cast<string>().FirstOrDefault(k => k == control || k.EndsWith("_" + control));
			if (key == null) return Result.NoDataFound;
			Top.VContext.ControlValues[key] = value;
			Top.VContext.SourceID = key;
			return Result.Success;
		}

		public Result Call(string method)
		{
			return Top.GetType().GetMethod(method).Invoke(Top, null) as Result ?? Result.Success;
		}

		public Result Select(int key)
		{
			Grid grid = Top.FindGrid();
			DataRowView row = grid == null || grid.State == null ? null : grid.State.Data.Cast<DataRowView>().FirstOrDefault(r => Converter.CastToInt(r[grid.DataKeyField]) == key);
			if (row == null) return Result.NoDataFound;
			GridState.GridRow selected = new GridState.GridRow();
			foreach (GridColumn column in grid.Controls.OfType<GridColumn>())
			{
				selected.Cells[column.CommonID] = new GridState.GridCell { Value = row[column.DataField] };
			}
			grid.State.SelectedKey = key;
			grid.State.SelectedRows.Clear();
			grid.State.SelectedRows.Add(selected);
			Shown.Add("selected " + key);
			return Result.Success;
		}

		public Result Answer(string button)
		{
			EventDelegate handler = Top.MessageHandler;
			Top.MessageHandler = null;
			return handler == null ? Result.Success : handler(button);
		}

		public Result Close()
		{
			Top.CloseView();
			return Result.Success;
		}
	}
}
