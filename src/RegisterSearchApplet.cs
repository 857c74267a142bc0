using System;

using Welririx.Core;
using Welririx.UI.Web;

namespace Welririx.Cashiering
{
	/// <summary>
	/// Lists the cash registers; closing it hands the selected register's key to the caller.
	/// </summary>
	public class RegisterSearchApplet : SearchApplet
	{
		protected override string PageUrl
		{
			get { return PagePath + "/RegisterSearch.ascx"; }
		}

		protected override Result InitialLoad()
		{
			Result res = base.InitialLoad();
			if (res.IsSuccess)
			{
				res += PerformSearch();
			}
			return res;
		}
	}
}
