// Stand-in for the suite's framework: the web controls that the module's views declare. They are
// System.Web WebControls; an input field or grid bound to a common id carries it in CommonID.
using System.Collections.Generic;
using System.Data;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
	public class EditBox : WebControl
	{
		public string CommonID { get; set; }
		public bool Required { get; set; }
	}

	public class DropDownBox : EditBox
	{
		public readonly List<DropDownItem> Items = new List<DropDownItem>();
	}

	public class DropDownItem
	{
		public DropDownItem(string text, string value, object tag)
		{
			Text = text;
			Value = value;
		}

		public string Text { get; private set; }
		public string Value { get; private set; }
	}

	public class GroupBox : WebControl { }
	public class NavigationBar : WebControl { }
	public class TabPane : WebControl { }
	public class SearchGridLayout : WebControl { }
	public class SearchRange : WebControl { }

	/// <summary>A grid of search results; its GridColumn children name the columns, DataKeyField the key.</summary>
	public class Grid : WebControl
	{
		public string DataKeyField { get; set; }
		public GridState State { get; set; }
	}

	public class GridColumn : WebControl
	{
		public string DataField { get; set; }
		public string CommonID { get; set; }
	}

	public class GridState
	{
		public DataView Data { get; set; }
		public object DataSource { get; set; }
		public object SelectedKey { get; set; }
		public List<GridRow> SelectedRows { get; } = new List<GridRow>();

		public class GridRow
		{
			public Dictionary<string, GridCell> Cells { get; } = new Dictionary<string, GridCell>();
		}

		public class GridCell
		{
			public object Value { get; set; }
		}
	}
}
