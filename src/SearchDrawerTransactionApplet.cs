using System;
using System.Data;
using System.Collections;

using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Configuration;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.Core.DataMapping;
using Welririx.Core.Business;
using Welririx.Core.Scheduler;
using Welririx.Core.SessionMonitor;
using Welririx.Core.XML;
using Welririx.Core.XML.Serialization;
using Welririx.Core.XML.Validation;
using Welririx.Core.XML.Tools.SchemaGenerator;

using Welririx.Apps.Common;
using Welririx.BusinessProcess;
using Welririx.Core.Log;
using Welririx.Logging;

using Welririx.BusinessFunctions;
using Welririx.BusinessRules.Common;

using Welririx.Interfaces;
using Welririx.UI.Web;
using Welririx.UI.Web.Commands;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.ScreenLayout;
using Welririx.UI.WebForm;

using Welririx.Resources;
using Welririx.Resources.Interfaces;

using Welririx.Search;

using Welririx.Cashiering;
using Welririx.Cashiering.Interfaces;

namespace Welririx.Cashiering
{
    /// <summary>
    /// This is the drawer transaction lookup. When it is opened with a drawer key, its search is
    /// limited to that drawer and to its register or cashier.
    /// </summary>
    public class SearchDrawerTransactionApplet : SearchApplet
    {
        private const string m_Decorator = "DecoratorID";
        private const string m_sAccessPath = "Cashiering/Register Groups/";

        private const string s_DrawerToFilter = "DrawerToFilter";
		/// <summary>
		/// Used to restrict search based on information from the active drawer drop down
		/// </summary>
		private ICashDrawer m_DrawerToFilter;
        #region Properties

        // declare a reference to your main page
        protected override string PageUrl
        {
            get { return PagePath + @"/SearchDrawerTransaction.ascx"; }
        }
		
		protected string DecoratorID
        {
            // If the value was never saved, this returns an empty string. Names built from it are
            // then the bare control names.
            get { return (this.GetStateValue(m_Decorator) != null) ? (string)this.GetStateValue(m_Decorator) : "";  }
            set { this.SaveStateValue(m_Decorator, value); }
        }
		/// <summary>
		/// Used to restrict search based on information from the active drawer drop down
		/// </summary>
		protected ICashDrawer oDrawerToFilter
		{
			get
			{
				if (m_DrawerToFilter == null)
				{
					// This resolves lazily to the component that SetDefaultValues registers under
					// s_DrawerToFilter. It stays null if nothing by that ID implements
					// ICashDrawer.
					m_DrawerToFilter = CompList.GetByID(s_DrawerToFilter) as ICashDrawer;
				}
				return m_DrawerToFilter;
			}
			set
			{
				m_DrawerToFilter = value;
			}
		}


        #endregion Properties

        #region Constructors

		public SearchDrawerTransactionApplet()
			: base()
		{
		}

        #endregion Constructors

        #region Methods

        public override Result InitView()
        {
            Result oResult = Result.Success;

            SaveStateValue("CurrentPage", "SearchDrawerTransactions.ascx");

            // Load the SearchApplet.
            oResult += base.InitView(false, PageUrl);
            return oResult;
        }

        /// <summary>
        /// A null key does nothing and returns Success. The drawer is keyed and loaded before
        /// InitView, so InitialLoad can see its CashDrawerKey.
        /// </summary>
        public override Result InitView(object iDrawerKey)
        {
            Result oResult = Result.Success;

            if (iDrawerKey != null)
            {
                oDrawerToFilter.CashDrawerKey = Converter.CastToInt(iDrawerKey);
                oResult += oDrawerToFilter.LoadByKey();
                oResult += InitView();
            }
            return oResult;
        }

        protected override Result InitialLoad()
        {
            Result oResult = Result.Success;
            oResult = base.InitialLoad();
            
            if (oResult.IsSuccess)
            {
                oResult += Page.AddCommand(new CmdSetViewTabTitle("Lookup Drawer Transactions", Page.ViewId));

                // get the client ID of the results groupbox
                GroupBox results = FindControl("gbSearchResults") as GroupBox;
                if (results != null)
                {
                    // The text before "gbSearchResults" in the client ID is the naming prefix for
                    // every other control on this page. For example, a client ID of
                    // view1_gbSearchResults gives view1_ as the prefix. If the ID starts with the
                    // name (position 0) or lacks it (-1), DecoratorID is left unchanged.
                    int _pos = results.ClientID.IndexOf("gbSearchResults");
                    if (_pos > 0)
                    {
                        string svID = results.ClientID.Substring(0, _pos);
                        this.DecoratorID = svID;
                    }
                }

                //Insert CDR search fields into the CDR Application dropdown
                oResult += RenderCDRApplicationSearch();
                oResult += RenderAccountNumberSearch();

                // Only drawer keys above 999 start the drawer-restricted search. The default key
                // of 0, left when InitView ran without a drawer key, keeps the normal empty search
                // form.
                if (oDrawerToFilter.CashDrawerKey > 999)
                {
                    oResult += LoadActiveDrawer();
                    oResult += PerformSearch_WithDrawer();
                }
            }
            return oResult;
        }

        protected override Result SetDefaultValues()
        {
            Result oResult = Result.Success;
            oResult = base.SetDefaultValues();
			// This registers the drawer component under the ID that oDrawerToFilter reads. It must
			// run before that property is first used.
			CompList.Add("Welririx.Cashiering.CashDrawer", s_DrawerToFilter);

            return oResult;
        }

        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();

            // This clears the state values saved in InitView and InitialLoad, so a reused view
            // does not keep a stale page or naming prefix.
            ClearStateValue("CurrentPage");
            ClearStateValue(m_Decorator);
        }

        public override Result PerformSearch()
        {
            Result oResult = Result.Success;

            int iTranNoFrom = 0;
            int iTranNoTo = 0;

            object valFrom = this.GetControlValueContaining("ebTransNumFrom");
            object valTo = this.GetControlValueContaining("ebTransNumTo");
            // Both boxes must hold whole numbers. Blank text fails TryParse, so no search runs and
            // Success is returned. A value of 0 or less parses but adds no bound, because of the
            // checks below.
            bool bFromValid = Int32.TryParse(valFrom.ToString(), out iTranNoFrom);
            bool bToValid = Int32.TryParse(valTo.ToString(), out iTranNoTo);

            if (bFromValid)
            {
                if (bToValid)
                {
                    DBOperativeCollection oWhere = new DBOperativeCollection();
                    //exclude any transactions with register groups in the exclude list
                    IRegisterGroupSetupCollection oRegList = (IRegisterGroupSetupCollection)NewComponent("Welririx.Cashiering.RegisterGroupSetupCollection", CurrentUser);
                    
                    oResult = oRegList.Load(true);

                    foreach (IRegisterGroupSetup oReg in oRegList)
                    {
                        // Each register group the user lacks access to adds its own NotEqual
                        // condition, so those groups' transactions never appear.
                        if (CurrentUser.HasAccess(oReg.AccessItem.AccessId) == false)
                        {
                            oWhere.Add(new IDOperativeByCommonID("Cashiering", "DrawerTransaction.CashRegister.RegisterGroupSetupKey.RegisterGroup", ComparisonOperator.NotEqual, oReg.RegisterGroup));
                        }
                    }

                    if (iTranNoFrom > 0)
                    {
                        oWhere.Add(new IDOperativeByCommonID("Cashiering", "DrawerTransaction.TransactionNumber", ComparisonOperator.GreaterThanOrEqual, iTranNoFrom));
                    }
                    if (iTranNoTo > 0)
                    {
                        oWhere.Add(new IDOperativeByCommonID("Cashiering", "DrawerTransaction.TransactionNumber", ComparisonOperator.LessThanOrEqual, iTranNoTo));
                    }
                    oResult += GetCDRApplicationSearch(ref oWhere);
                    oResult += GetBillingAccountSearch(ref oWhere);

                    // Drawer Transactions that represent 'Funds added or removed' are not shown
                    oWhere.Add(new IDOperativeByCommonID("Cashiering", "DrawerTransaction.TransactionType", ComparisonOperator.NotEqual, 'N'));

                    if (oWhere.Count > 0)
                    {
                        oResult = PerformSearchAddingWhereOps(oWhere);
                    }
                    else
                    {
                        oResult += base.PerformSearch();
                    }

                    if (oResult.IsSuccess)
                    {
                        // Totals run only after a successful search, because
                        // UpdateTransactionTotals reads the where conditions from the grid's data
                        // source.
                        oResult += UpdateTransactionTotals();
                    }
                }
            }
            return oResult;
        }

        /// <summary>
        /// Searches the drawer transactions restricted to the active drawer
        /// </summary>
        /// <returns></returns>
        public Result PerformSearch_WithDrawer()
        {
            Result oResult = Result.Success;
            

            DBOperativeCollection oWhere = new DBOperativeCollection();
            //exclude any transactions with register groups in the exclude list
            IRegisterGroupSetupCollection oRegList = (IRegisterGroupSetupCollection)NewComponent("Welririx.Cashiering.RegisterGroupSetupCollection", CurrentUser);

            oResult += oRegList.Load(true);

            foreach (IRegisterGroupSetup oReg in oRegList)
            {
                if (CurrentUser.HasAccess(oReg.AccessItem.AccessId) == false)
                {
                    oWhere.Add(new IDOperativeByCommonID("Cashiering", "DrawerTransaction.CashRegister.RegisterGroupSetupKey.RegisterGroup", ComparisonOperator.NotEqual, oReg.RegisterGroup));
                }
            }

            ICashieringSetup oSetup = NewComponent("Welririx.Cashiering.CashieringSetup", CurrentUser) as ICashieringSetup;
            // The setup record with key 1000 holds CashDrawerStyle. That style decides whether
            // drawer transactions are matched by register ID or by cashier employee ID.
            oSetup.CashieringSetupKey = 1000;
            oResult += oSetup.LoadByKey();

            // If the drawer or the setup failed to load, no drawer, register or cashier condition
            // is added. The search then spans every register group the user may access.
            if (oDrawerToFilter != null && oDrawerToFilter.IsLoaded && oSetup.IsLoaded)
            {
                if (oSetup.CashDrawerStyle == CashDrawerStyle.StaticWithCashRegister)
                {
                    oWhere.Add(new IDOperativeByCommonID("Cashiering", "DrawerTransaction.CashRegister.RegisterID", ComparisonOperator.Equal, oDrawerToFilter.CashRegister.RegisterID));
                }
                else
                {
                    oWhere.Add(new IDOperativeByCommonID("Cashiering", "DrawerTransaction.Cashier.EmployeeID", ComparisonOperator.Equal, oDrawerToFilter.Cashier.EmployeeID));
                }
                // The drawer key condition is always added alongside the register or cashier
                // condition, so only this drawer's transactions match.
                oWhere.Add(new IDOperativeByCommonID("Cashiering", "DrawerTransaction.CashDrawer.CashDrawerKey", ComparisonOperator.Equal, oDrawerToFilter.CashDrawerKey));
            }

            // Drawer Transactions that represent 'Funds added or removed' are not shown
            oWhere.Add(new IDOperativeByCommonID("Cashiering", "DrawerTransaction.TransactionType", ComparisonOperator.NotEqual, 'N'));

            oResult += PerformSearchAddingWhereOps(oWhere);

            // get transaction amount total, display in groupbox
            if (oResult.IsSuccess)
            {
				DBOperativeCollection oColumns = new DBOperativeCollection();
                // The raw SUM column is run against the same oWhere used for the grid search, so
                // the title total matches the results shown.
                oColumns.Add(new IDOperativeRawValue("SUM(DRAWERTRANSACTION.TRANSACTIONAMOUNT)"));

                CDBSchema oSchema = null;
                DataSource dsDetail = new DataSource();
                SchemaLoader oSLoader = ServerApplication.GetSchemaLoader(CurrentUser.GetProvider());

                oResult += oSLoader.GenerateSchemaByCommonID("Cashiering", "DrawerTransaction", ref oSchema);
                // RegisterTransaction is added to the schema on top of DrawerTransaction before
                // the sum is run.
                oResult += oSLoader.AddToSchemaByCommonID("Cashiering", "RegisterTransaction", ref oSchema);

                if(oResult.IsSuccess)
                    oResult += dsDetail.Init(oSchema, CurrentUser.GetProvider());

                if(oResult.IsSuccess)
                {
                    double sum = 0 ;
                    oResult += dsDetail.SelectSum(oColumns, oWhere, ref sum);

                    // The "N" format uses the current culture with group separators and two
                    // decimals; for example, 1234.5 becomes 1,234.50.
                    string svAmount = sum.ToString("N");
                    oResult += SetGroupBoxTitle(svAmount);
                }
                
            }

            return oResult;
        }

        private Result UpdateTransactionTotals()
        {
            Result oResult = Result.Success;

            // get transaction amount total, display in groupbox
            GridState gsSelList = FindGridState("gcDrawerTran");
            // With no grid state for gcDrawerTran, the title is left unchanged and Success is
            // returned.
            if (gsSelList != null)
            {
                // The total reuses the exact where conditions the grid was searched with, so the
                // sum covers the same rows the grid shows. The schema is then extended from those
                // conditions, since they reference related tables such as CashRegister.
                DBOperativeCollection oWhere = ((DataViewPager)gsSelList.DataSource).Table.DataSet.WhereOps;
                DBOperativeCollection oColumns = new DBOperativeCollection();
                oColumns.Add(new IDOperativeByCommonID("Cashiering", "DrawerTransaction.TransactionAmount"));

                CDBSchema oSchema = null;
                DataSource dsDetail = new DataSource();
                SchemaLoader oSLoader = ServerApplication.GetSchemaLoader(CurrentUser.GetProvider());

                oResult += oSLoader.GenerateSchemaByCommonID("Cashiering", "DrawerTransaction", ref oSchema);
                oResult += oSLoader.AddBestEffortSchemaInformation(oWhere, ref oSchema);

                if(oResult.IsSuccess)
                    oResult += dsDetail.Init(oSchema, CurrentUser.GetProvider());

                if(oResult.IsSuccess)
                {
                    double sum = 0 ;
                    oResult += dsDetail.SelectSum(oColumns, oWhere, ref sum);

                    string svAmount = sum.ToString("N");
                    oResult += SetGroupBoxTitle(svAmount);
                
                }
            }
            return oResult;
        }

        //This method handles the OnClick event of the Apply command ("gbSearchCommands_exbApply")
        public void Close()
        {
            CloseView();
        }


        //This method handles the Check event of the register id edit box
        public Result OnRegisterIdClicked()
        {
            Result oResult = Result.Success;

            oResult = CallChildApplet("Welririx.Cashiering.RegisterSearchApplet", new EventDelegate(RegisterSearchClosed), 
                                    null);
            return oResult;
        }


        public Result RegisterSearchClosed(params object[] key)
        {
            Result oResult = Result.Success;

            // key[0] is taken as the register key returned by the register search. An empty key
            // array, as after a cancel, leaves the field untouched.
            if (key.Length > 0)
            {
                ICashRegister oRegister = (ICashRegister)NewComponent("Welririx.Cashiering.CashRegister", CurrentUser);

                if (oRegister != null)
                {
                    oRegister.CashRegisterKey = Converter.CastToInt(key[0]);
                    oResult = oRegister.LoadByKey();

                    if (oResult.IsSuccess)
                    {
                        // The register ID is written into the control named with the prefix
                        // captured in InitialLoad.
                        SetControlValue(this.DecoratorID + "SearchEdit_ebRegisterID", oRegister.RegisterID);
                    }
                }
            }
            return oResult;
        }


		/// <summary>
		/// Searches for the active drawer and record it's cashregister ID
		/// </summary>
		/// <returns></returns>
		private Result LoadActiveDrawer()
		{
			Result oResult = Result.Success;

			//Get the default setup information(is it cashier based or register based).
			ICashieringSetup oSetup = NewComponent("Welririx.Cashiering.CashieringSetup", CurrentUser) as ICashieringSetup;
			oSetup.CashieringSetupKey = 1000;
			oResult += oSetup.LoadByKey();

            // The drawer's register or cashier, and its drawer number, are written into the search
            // fields and locked. This keeps the visible criteria the same as the drawer
            // restriction.
            if (oDrawerToFilter != null && oDrawerToFilter.IsLoaded && oSetup.IsLoaded)
			{
				//If Register based - get the register ID and set it to the Register ID control.
				if (oSetup.CashDrawerStyle == CashDrawerStyle.StaticWithCashRegister)
				{
					oResult += SetControlValue(DecoratorID + "SearchEdit_ebRegisterID", oDrawerToFilter.CashRegister.RegisterID.ToString());
					//Disable the register id control
					oResult += EnableControl(GetDecoratedName("SearchEdit_ebRegisterID"), false);
				}
				else
				{ //If cashier based - get the employee ID and set it to the employee id control.
					oResult += SetControlValue(DecoratorID + "SearchEdit_ebCashier", oDrawerToFilter.Cashier.EmployeeID.ToString());
						//Disable the cashier ID control
						oResult += EnableControl(GetDecoratedName("SearchEdit_ebCashier"), false);

				}
				//Disable the CDN Control
				oResult += SetControlValue(DecoratorID + "SearchEdit_ebCashDrawerNum", oDrawerToFilter.CashDrawerKey.ToString());
				oResult += EnableControl(GetDecoratedName("SearchEdit_ebCashDrawerNum"), false);

			}
			return oResult;
		}


        // Method will render the controllers associated to CDR Applications search
        private Result RenderCDRApplicationSearch()
        {
            Result oResult = Result.Success;

            EditBox oAPNoBox      = FindControl("SearchEdit_edbAPNO") as EditBox;
            DropDownBox oDDFamily = FindControl("SearchCombo_ddbCDRFamily") as DropDownBox;

            if (oAPNoBox != null && oDDFamily != null)
            {
                // The AP number box and family dropdown are shown if the user holds any CDR
                // license. Each license then adds only its own family, and the item values feed
                // the switch in GetCDRApplicationSearch.
                if (CurrentUser.HasLicense("CDR Building Permits") ||
                    CurrentUser.HasLicense("CDR Licensing") ||
                    CurrentUser.HasLicense("CDR Code Enforcement") ||
                    CurrentUser.HasLicense("CDR Planning") ||
                    CurrentUser.HasLicense("CDR Project") ||
                    CurrentUser.HasLicense("CDR Trade Licensing") ||
                    CurrentUser.HasLicense("CDR Use"))
                {
                    oAPNoBox.Visible      = true;
                    oDDFamily.Visible     = true;

                    if (CurrentUser.HasLicense("CDR Building Permits"))
                    {
                        oDDFamily.Items.Add(new DropDownItem("Building Permit", "7", null));
                    }

                    if (CurrentUser.HasLicense("CDR Licensing"))
                    {
                        oDDFamily.Items.Add(new DropDownItem("Business License", "6", null));
                    }
                    if (CurrentUser.HasLicense("CDR Code Enforcement"))
                    {
                        oDDFamily.Items.Add(new DropDownItem("Case", "4", null));
                    }
                    if (CurrentUser.HasLicense("CDR Planning"))
                    {
                        oDDFamily.Items.Add(new DropDownItem("Planning Application", "3", null));
                    }
                    if (CurrentUser.HasLicense("CDR Project"))
                    {
                        oDDFamily.Items.Add(new DropDownItem("Project Application", "8", null));
                    }
                    if (CurrentUser.HasLicense("CDR Trade Licensing"))
                    {
                        oDDFamily.Items.Add(new DropDownItem("Trade License", "5", null));
                    }
                    if (CurrentUser.HasLicense("CDR Use"))
                    {
                        oDDFamily.Items.Add(new DropDownItem("Use Permit", "2", null));
                    }

                }
                else
                {
                    oAPNoBox.Visible = false;
                    oDDFamily.Visible = false;
                }
            }
            else
            {
                // Missing controls are reported with Information severity and code -1. The
                // caller's load carries on.
                oResult += new Result(-1, ResultSeverity.Information, "The following controls are required to exist on the page: \"edbAPNO\" \"ddbCDRFamily\".");
            }


            return oResult;
        }

        private Result RenderAccountNumberSearch()
        {
            Result oResult = Result.Success;

            if (CurrentUser.HasLicense("Billing"))
            {
                EditBox oAccountNumberBox = FindControl("SearchEdit_ebAccountNumber") as EditBox;

                if (oAccountNumberBox != null)
                {
                    oAccountNumberBox.Visible = true;
                }
                else
                {
                    // The box is shown only for Billing license holders. A missing control is
                    // reported with Information severity instead of failing the load.
                    oResult += new Result(-1, ResultSeverity.Information, "The following controls are required to exist on the page: \"ebAccountNumber\".");
                }
            }

            return oResult;
        }


        // This method will bring all CDR Applications associated to the provided application code
        // The return data will be used to get all applicable drawer transaction numbers
        private Result GetCDRApplicationSearch(ref DBOperativeCollection oWhere)
        {
            Result oResult = Result.Success;

            // grab the parameters required for the search
            object strAPNo = this.GetControlValueContaining("SearchEdit_edbAPNO") ?? String.Empty;
            // The family value is read through the decorated control name, while the AP number is
            // found by a partial name match.
            object strFamilyValue = this.GetControlValue(this.GetDecoratedName("SearchCombo_ddbCDRFamily"));

            // if we have a valid AP No and the drawer transaction criteria is valid, proceed
            if (strAPNo.ToString() != string.Empty && strFamilyValue != null)
            {
                int iFamilyValue = Converter.CastToInt(strFamilyValue);

                // local variables
                string query = String.Empty;
                string cdrSpecificTable = String.Empty;
                string APNOFieldToUse = "APNO";

                // employ the value in the dropdown box to modify the main query
                // 1) Set the values used to build the query
                // 2) Build the query
                switch (iFamilyValue)
                {
                    case 7:     // CDR Building Permit
                        cdrSpecificTable = "CDR_BUILDING.BLDGAPPL";
                    break;
                    case 6:     // CDR Business License
                        cdrSpecificTable = "CDR_BUSINESSLICENSE.LICAPPL";
                        APNOFieldToUse = "LICENSENO";
                    break;
                    case 4:     // CDR Code Enforcement Case
                        cdrSpecificTable = "CDR_CODEENFORCEMENT.CASEINFO";
                    break;
                    case 3:     // CDR Planning
                        cdrSpecificTable = "CDR_PLANNING.PLANAPPL";
                    break;
                    case 8:     // CDR Project Application
                        cdrSpecificTable = "CDR_PROJECT.PROJAPPL";
                    break;
                    case 5:     // CDR Trade License
                        cdrSpecificTable = "CDR_TRADELICENSE.TRADELICENSE";
                        APNOFieldToUse = "LICENSENO";
                    break;
                    case 2:     // CDR Use
                        cdrSpecificTable = "CDR_USE.USEAPPL";
                    break;
                    default:
                        return oResult;
                }

                // build the query
                query  = "SELECT DISTINCT( DRWRTRAN.DRWRTRANNO ) FROM CASHIERING.DRAWERTRANSACTION DRWRTRAN INNER JOIN ";
                query += "CASHIERING.REGISTERTRANSACTION REGTRAN ON (REGTRAN.REGTRANNO = DRWRTRAN.REGTRANNO) INNER JOIN ";
                query += "CASHIERING.CHARGE CHARGE ON (REGTRAN.REGTRANNO=CHARGE.REGTRANNO) INNER JOIN ";
                query += "CASHIERING.INTERNALCHARGE INTERNAL ON (CHARGE.INTERNALCHARGE = INTERNAL.INTERNALCHARGESKEY) INNER JOIN ";
                query += "CDR.AP APPLICATION ON (INTERNAL.APKEY = APPLICATION.APKEY) INNER JOIN ";
                query += String.Format("{0} CDRSPECIFIC ON (APPLICATION.APKEY=CDRSPECIFIC.APKEY) ", cdrSpecificTable);
                // The AP number is used as a LIKE pattern, so any % or _ the user types acts as a
                // wildcard. Single quotes are doubled and both sides are upper-cased, so the match
                // ignores case; for example ab'12% becomes 'AB''12%'.
                query += String.Format("WHERE UPPER(CDRSPECIFIC.{0}) like '{1}' ", APNOFieldToUse, strAPNo.ToString().ToUpper().Replace("'", "''"));

                // build the collection of resulting drawer transaction numbers from the execution of the query
                DataSet oResults = null;
                ArrayList resultingDrawerTransNumbers = new ArrayList();
                oResult += DataServices.ExecSQL(CurrentUser.GetProvider(), query, null, ref oResults);
                if (oResults != null && oResult.IsSuccess)
                {
                    // go through the resulting rows from the query
                    //    - if there are drawer transactions associated to this CDR Application
                    //    - add the TRANS_NO to the temporary collection which we will use to apply to the main query        
                    if (oResults.Tables[0].Rows.Count > 0)
                    {
                        foreach(DataRow row in oResults.Tables[0].Rows)
                        {
                            // add the resulting drawer transaction number to the temporary collection
                            resultingDrawerTransNumbers.Add(Converter.CastToInt(row[0]));
                        }
                    }
                    else
                    {
                        // unless we set the temporary collection to a valid value
                        // the IDOperativeInSelect will not execute properly.  We set it to
                        // a value that will never exist resulting in no rows returned.
                        resultingDrawerTransNumbers.Add(0);
                    }
                }
                else
                {
                    // if the query failed for any reason, forcibly exclude any returns
                    resultingDrawerTransNumbers.Add(0);
                }

                // now apply the temporary list of drawer transactions as an 'IN SELECT' condition
                // in this way we reduce the number of passes the user's query has to go through
                oWhere.Add(new IDOperativeByCommonID("Cashiering", "DrawerTransaction.TransactionNumber", ComparisonOperator.InSelect, resultingDrawerTransNumbers));
            }
            return oResult;
        }


        private Result GetBillingAccountSearch(ref DBOperativeCollection oWhere)
        {
            Result oResult = Result.Success;

            if (CurrentUser.HasLicense("Billing"))
            {
                object accountNumber = this.GetControlValueContaining("ebAccountNumber");

                if (accountNumber != null && accountNumber.ToString() != String.Empty)
                {
                    IDrawerTransactionCollection oTransactionCollection = ServerApplication.NewComponent("Welririx.Cashiering.DrawerTransactionCollection", CurrentUser) as IDrawerTransactionCollection;
                    ArrayList inSelectCollection = new ArrayList();

                    // prepare search for drawer trans collection
                    // only gather the drawer transactions that have a match on accountnumber
                    DBOperativeCollection oAccWhere = new DBOperativeCollection();
                    // The account number is passed as typed. Wildcards apply only if the user
                    // enters them.
                    oAccWhere.Add(new IDOperativeByCommonID("Cashiering", "DrawerTransaction.RegisterTransaction.Charges.InternalCharge.Account.Number", ComparisonOperator.Like, accountNumber));

                    // load the collection
                    oResult += oTransactionCollection.Load(oAccWhere);

                    // for each drawer transaction, add the trans number to the 'IN SELECT' temporary collection
                    foreach (IDrawerTransaction oTransaction in oTransactionCollection)
                    {
                        // Duplicates are skipped, because one drawer transaction can match through
                        // several charges on the same account.
                        if (!inSelectCollection.Contains(oTransaction.TransactionNumber))
                            inSelectCollection.Add(oTransaction.TransactionNumber);
                    }

                    // the IDOperativeInSelect will not execute properly unless it has at least one item
                    if (inSelectCollection.Count == 0)
                        inSelectCollection.Add(0);

                    // now apply the temporary list of drawer transactions as an 'IN SELECT' condition
                    // in this way we reduce the number of passes the user's query has to go through
                    oWhere.Add(new IDOperativeByCommonID("Cashiering", "DrawerTransaction.TransactionNumber", ComparisonOperator.InSelect, inSelectCollection));
                }
            }

            return oResult;
        }

        public Result OnAccountNumberCustomPopupClick()
        {
            Result oResult = Result.Success;

            // The text of the control that raised the event is passed to the popup as its starting
            // account number.
            string accountNumber = this.GetControlValueContaining(VContext.SourceID).ToString();
            oResult += CallChildApplet("Welririx.Billing.AccountNumberPopupApplet", new EventDelegate(OnAccountNumberPopupClosed),
                                    new object[] { accountNumber });

            return oResult;
        }


        public Result OnAccountNumberPopupClosed(params object[] p_SelectedAccountInfo)
        {
            Result oResult = Result.Success;

            if (p_SelectedAccountInfo.Length > 0)
            {
                GridState inputGridState = p_SelectedAccountInfo[0] as GridState;
                if (inputGridState != null)
                {
                    // Only the first selected row is used. Its account number goes back into the
                    // control that opened the popup.
                    GridState.GridRow selectedRow = inputGridState.SelectedRows[0];
                    string accountNumber = Converter.CastToString(selectedRow.Cells["Account.Number"].Value);

                    oResult = SetControlValueContaining(VContext.SourceID, accountNumber);
                }
            }
            return oResult;
        }

        #endregion Methods


        private Result SetGroupBoxTitle(string amount)
        {
            Result oResult = Result.Success;
            string sTitle = null;

            // The local string "TotalAmount" is used as a format with {0} for the amount. If it is
            // empty or not found, no formatting is applied.
            oResult += ServerApplication.Strings.LoadLocalString(ref sTitle, this, "TotalAmount");

            if ((sTitle != null) && (sTitle.Length > 0))
            {
                sTitle = System.String.Format(sTitle, amount);
            }

            // The group box ID is built from the prefix saved in InitialLoad, so it matches the
            // rendered client ID.
            CmdSetGroupTitle cmdSetGroupTitle = new CmdSetGroupTitle(this.DecoratorID + "gbSearchResults", sTitle);
            Page.AddCommand(cmdSetGroupTitle);

            return oResult;
        }

        #region FindStuff
        /// --------------------------------------------------------------------
        /// <summary>
        /// Finds the GridState object based off it's grid id.
        /// </summary>
        /// <param name="sGridID">
        /// The grid ID of the grid we want the state for.
        /// </param>
        /// <returns>
        /// The Grid State if found, null if not.
        /// </returns>
        /// --------------------------------------------------------------------
        private GridState FindGridState(string sGridID)
        {
            // look for the state
            string key = "_" + sGridID;
            // This matches either the exact grid ID or any key containing "_" plus the ID, so
            // prefixed control names are found. The first match in enumeration order wins.
            System.Collections.IDictionaryEnumerator iter = this.VContext.ControlValues.GetEnumerator();

            // loop until there are no more entries
            while (iter.MoveNext())
            {
                // if this is our state
                if (iter.Key.ToString() == sGridID || iter.Key.ToString().IndexOf(key) != -1)
                {
                    // The type is compared by full name, so only an exact GridState counts and a
                    // subclass would not match.
                    if (iter.Value.GetType().FullName == "Welririx.UI.Web.Controls.GridState")
                        return (GridState)iter.Value;
                }
            }

            return null;
        }
        #endregion FindStuff
    }
}
