using System;
using System.Collections;
using System.Data;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.LiveLink;
using Welririx.Core.Serialization;
using Welririx.Resources;
using Welririx.Search;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Controls.Menus;
using Welririx.UI.Web.Events;

namespace Welririx.Cashiering
{
	/// <summary>
	/// VoidDrawerTransactionApplet is a search over drawer transactions
	/// that allows a selected payment transaction to be voided.
	/// </summary>
	public class VoidDrawerTransactionApplet : SearchApplet
	{
		private const string m_SVIsLookup = "IsLookup";
		private const string m_Decorator = "DecoratorID";
		private const string m_sAccessPath = "Cashiering/Register Groups/";
		private const string m_sRegisterTransaction = "RegisterTransaction";
		private const string m_sDrawerTransaction = "DrawerTransaction";
		private const string m_sDrawerTransactionCollection = "DrawerTransactionCollection";
		private const string m_sCashieringSetup = "CashieringSetup";
		private const string IDC_VOID_REASON = "ebVoidReason";

		/// <summary>
		/// the URL to a subfolder and the applet's applet control.
		/// </summary>
		protected override string PageUrl
		{
			get
			{
				return base.PagePath + "/SearchDrawerTransaction.ascx";
			}
		}

		protected string DecoratorID
		{
			get
			{
				// An empty string means no decorator, so concatenated control names stay
				// undecorated.
				if ( GetStateValue( m_Decorator ) != null )
					return ( string )GetStateValue( m_Decorator );
				else
					return "";
			}

			set
			{
				SaveStateValue( m_Decorator, value );
			}
		}

		protected string CurrentPage
		{
			get
			{
				return ( string )GetStateValue( "CurrentPage" );
			}

			set
			{
				SaveStateValue( "CurrentPage", value );
			}
		}

		public override Result InitView()
		{
			SaveStateValue( "CurrentPage", "SearchDrawerTransactions.ascx" );
			return base.InitView( false, PageUrl );
		}

		public Result InitView( object key, string p_sLookup )
		{
			Result res = Result.Success;
			// The lookup flag is stored before InitView() below, which resets CurrentPage to the
			// search page.
			SaveStateValue( m_SVIsLookup, p_sLookup );
			// Load the RegisterTransaction instance...
			IRegisterTransaction oReg = ( IRegisterTransaction )CompList.GetByID( m_sRegisterTransaction );

			// If RegisterTransaction was found, set the key for the CashDrawer
			if ( oReg != null )
			{
				if ( key != null )
				{
					// The key must be a boxed int. The register is copied from the drawer only
					// when the drawer loads successfully.
					oReg.CashDrawer.CashDrawerKey = ( int )key;
					res += oReg.CashDrawer.LoadByKey();
					if ( res.IsSuccess )
						oReg.CashRegister = oReg.CashDrawer.CashRegister;
				}
				else
				{
					// A null key clears the drawer on the register transaction.
					oReg.CashDrawer = null;
				}
			}

			res += InitView();

			return res;
		}


		public override Result InitView( object key )
		{
			Result res = Result.Success;

			// Load the RegisterTransaction instance...
			IRegisterTransaction oReg = ( IRegisterTransaction )CompList.GetByID( m_sRegisterTransaction );

			// If RegisterTransaction was found, set the key for the CashDrawer
			if ( oReg != null )
			{
				if ( key != null )
				{
					oReg.CashDrawer.CashDrawerKey = ( int )key;
					res += oReg.CashDrawer.LoadByKey();
					if ( res.IsSuccess )
						oReg.CashRegister = oReg.CashDrawer.CashRegister;
				}
				else
				{
					oReg.CashDrawer = null;
				}
			}

			res += InitView();

			return res;
		}

		/// <returns>an instance of a Welririx.Core.Result class with success or failure codes.</returns>
		public override Result DefaultClearRule()
		{
			// Clearing leaves all state unchanged.
			Result res = Result.Success;
			return res;
		}

		/// <summary>
		/// Sets the view title, loads the active drawer and renders the application search.
		/// </summary>
		/// <returns>Result</returns>
		protected override Result InitialLoad()
		{
			Result res = Result.Success;
			res = base.InitialLoad();

			if ( res.IsSuccess )
			{
				// This is true while the void modal is open (see OnVoidTransaction).
				if ( !CurrentPage.Equals( "VoidTransactionAdd.aspx" ) )
				{
					GroupBox gBox = ( GroupBox )FindControl( "gbSearchResults" );
					if ( gBox != null )
					{
						// The decorator is the ClientID prefix before "gbSearchResults". For
						// example, "app1_gbSearchResults" gives "app1_". With no prefix or no
						// match, DecoratorID keeps its stored value.
						int iDecoratorEnd = gBox.ClientID.IndexOf( "gbSearchResults" );
						if ( iDecoratorEnd > 0 )
						{
							string sDecorator = gBox.ClientID.Substring( 0, iDecoratorEnd );
							this.DecoratorID = sDecorator;
						}
					}

					// Only the exact, case-sensitive value "ISLOOKUP" gives the lookup title.
					// SetDefaultValues stores "NOT_LOOKUP" by default.
					if ( GetStateValue( m_SVIsLookup ).ToString().Equals( "ISLOOKUP" ) )
					{
						res += base.SetViewTabTitle( "Lookup Drawer Transactions" );
					}
					else
					{
						res += base.SetViewTabTitle( "Void Drawer Transaction" );
					}

					res += LoadActiveDrawer();
				}

				res += RenderCDRApplicationSearch();
			}
			return res;
		}

		/// <summary>
		/// Creates the register transaction, drawer transaction and cashiering setup
		/// components used by the applet.
		/// </summary>
		/// <returns></returns>
		protected override Welririx.Core.Result SetDefaultValues()
		{
			Result res = Result.Success;
			res = base.SetDefaultValues();

			if ( res.IsSuccess )
			{
				IRegisterTransaction regTran = ( IRegisterTransaction )NewComponent( "Welririx.Cashiering.RegisterTransaction", CurrentUser );
				if ( regTran != null )
					CompList.Add( regTran, m_sRegisterTransaction );

				IDrawerTransaction drawTran = ( IDrawerTransaction )NewComponent( "Welririx.Cashiering.DrawerTransaction", CurrentUser );
				if ( drawTran != null )
					CompList.Add( drawTran, m_sDrawerTransaction );

				ICashieringSetup cashSetup = ( ICashieringSetup )NewComponent( "Welririx.Cashiering.CashieringSetup", CurrentUser );
				if ( cashSetup != null )
				{
					res += cashSetup.LoadByKey();
					// The setup is kept only when a record exists. Without it LoadActiveDrawer
					// does not prefill or lock the fields.
					if ( !res.IsNoDataFound )
						CompList.Add( cashSetup, m_sCashieringSetup );
				}

				// A new applet starts in void mode until InitView(key, lookup) stores another
				// flag.
				SaveStateValue( m_SVIsLookup, "NOT_LOOKUP" );
			}
			return res;
		}

		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
			ClearStateValue( "CurrentPage" );
			ClearStateValue( m_Decorator );
			ClearStateValue( m_SVIsLookup );
		}

		public Result GetCDRApplicationSearch( string APNO, int CDRFamily, ref Welririx.Core.Data.DBOperativeCollection oWhere )
		{
			Result res = Result.Success;
			string searchColumn = "APNO";

			string SQL = "SELECT REGISTERTRAN.REGTRANNO FROM ";
			SQL += "(SELECT B.REGTRANNO REGTRAN FROM ";

			if ( APNO != string.Empty )
			{
				//We have a string - check which CDR application family we need to search, or search all;
				switch ( CDRFamily )
				{
				case 7:
					SQL += "CDR_BUILDING.BLDGAPPL ";
					searchColumn = "APNO";
					break;
				case 6:
					SQL += "CDR_BUSINESSLICENSE.LICAPPL ";
					searchColumn = "LICENSENO";
					break;
				case 4:
					SQL += "CDR_CODEENFORCEMENT.CASEINFO ";
					searchColumn = "APNO";
					break;
				case 3:
					SQL += "CDR_PLANNING.PLANAPPL ";
					searchColumn = "APNO";
					break;
				case 8:
					SQL += "CDR_PROJECT.PROJAPPL ";
					searchColumn = "APNO";
					break;
				case 5:
					SQL += "CDR_TRADELICENSE.TRADELICENSE ";
					searchColumn = "LICENSENO";
					break;
				case 2:
					SQL += "CDR_USE.USEAPPL ";
					searchColumn = "APNO";
					break;
				//Since our SQL is preset to search CDR applications, don't search any
				case 0:
				// Family 0 ("None") or an unknown value returns before any filter is added, so an
				// APNO with no family does not narrow the search.
				default:
					return res;
				}

				// Single quotes in APNO are doubled so the value stays inside the LIKE literal.
				// Any % or _ the user types still acts as a wildcard.
				SQL += "A INNER JOIN CASHIERING.PAYMENTDISTRIBUTION B on (A.APKEY = B.APKEY)" + "WHERE A." + searchColumn + " LIKE '" + APNO.Replace( "'", "''" ) + "')DERIVEDTABLE, CASHIERING.REGISTERTRANSACTION REGISTERTRAN ";
				// The OR also returns void entries (TRANTYPE 'V') whose REFTRANNO points at a
				// matched register transaction, so voids of matching payments are listed with
				// them.
				SQL += "WHERE (REGISTERTRAN.REGTRANNO=DERIVEDTABLE.REGTRAN) OR (REGISTERTRAN.REFTRANNO=DERIVEDTABLE.REGTRAN AND REGISTERTRAN.TRANTYPE='V')";

				DataSet res_set = null;
				ArrayList reg_tran_key_list = new ArrayList();

				res += Welririx.Core.DataServices.ExecSQL( CurrentUser.GetProvider(), SQL, null, ref res_set );

				if ( res_set != null && res.IsSuccess )
				{
					if ( res_set.Tables[ 0 ].Rows.Count > 0 )
					{
						foreach ( DataRow row in res_set.Tables[ 0 ].Rows )
						{
							reg_tran_key_list.Add( Converter.CastToInt( row[ 0 ] ) );
						}
					}
					else
					{
						// The IN list is never left empty. When nothing matches, or the query
						// fails, the list holds only 0 and the search is still narrowed by it.
						reg_tran_key_list.Add( 0 );
					}
				}
				else
				{
					reg_tran_key_list.Add( 0 );
				}
				oWhere.Add( new IDOperativeByCommonID( "Cashiering", "DrawerTransaction.RegisterTransaction.RegisterTransactionNumber", ComparisonOperator.In, reg_tran_key_list ) );
			}
			return res;
		}

		public override Welririx.Core.Result PerformSearch()
		{
			Result res = Result.Success;

			DBOperativeCollection oWhere = new DBOperativeCollection();

			#region RegisterGroup Access

			IRegisterGroupSetupCollection registerGroups = ( IRegisterGroupSetupCollection )NewComponent( "Welririx.Cashiering.RegisterGroupSetupCollection", CurrentUser );
			res = registerGroups.Load( true );
			foreach ( IRegisterGroupSetup group in registerGroups )
			{
				// One NotEqual filter is added per register group the user cannot access, which
				// hides that group's drawer transactions.
				if ( !CurrentUser.HasAccess( group.AccessItem.AccessId ) )
					oWhere.Add( new IDOperativeByCommonID( "Cashiering", "DrawerTransaction.CashRegister.RegisterGroupSetupKey.RegisterGroup", ComparisonOperator.NotEqual, group.RegisterGroup ) );
			}
			#endregion
			int searchNumber = 0;

			#region search by ranges
			// Start Transaction Number

			object objTransNumFrom = GetControlValue( GetDecoratedName( "ebTransNumFrom" ) );

			// A blank, non-numeric or non-positive bound is ignored. Both bounds are inclusive, so
			// From 100 and To 200 match 100 through 200.
			if ( objTransNumFrom != null )
			{
				if ( !objTransNumFrom.ToString().Trim().Equals( "" ) )
				{
					searchNumber = Converter.CastToInt( objTransNumFrom );

					// if a valid number is entered
					// search by Drawer Transaction Number
					if ( searchNumber > 0 )
					{
						oWhere.Add( new IDOperativeByCommonID( "Cashiering", "DrawerTransaction.TransactionNumber", ComparisonOperator.GreaterThanOrEqual, searchNumber ) );
					}
				}
			}

			// End Drawer Transaction Number

			object objTransNumTo = GetControlValue( GetDecoratedName( "ebTransNumTo" ) );

			if ( objTransNumTo != null )
			{
				if ( !objTransNumTo.ToString().Trim().Equals( "" ) )
				{
					searchNumber = Converter.CastToInt( objTransNumTo );

					// if a valid number
					// search by Drawer Transaction Number
					if ( searchNumber > 0 )
					{
						oWhere.Add( new IDOperativeByCommonID( "Cashiering", "DrawerTransaction.TransactionNumber", ComparisonOperator.LessThanOrEqual, searchNumber ) );
					}
				}
			}

			object objAPNO = GetControlValue( GetDecoratedName( "edbAPNO" ) );
			if ( objAPNO != null )
			{
				if ( !objAPNO.ToString().Trim().Equals( "" ) )
				{
					// This overwrites res, so a failure from loading register groups is no longer
					// reported.
					res = GetCDRApplicationSearch( objAPNO.ToString(), Converter.CastToInt( GetControlValue( GetDecoratedName( "SearchCombo_ddbCDRFamily" ) ) ), ref oWhere );
				}
			}
			#endregion

			// Transactions of type 'N' are always excluded from this search.
			oWhere.Add( new IDOperativeByCommonID( "Cashiering", "DrawerTransaction.TransactionType", ComparisonOperator.NotEqual, 'N' ) );

			// call base perform search with where ops specified
			if ( oWhere.Count > 0 )
			{
				res = PerformSearchAddingWhereOps( oWhere );
			}
			else
			{
				res += base.PerformSearch();
			}

			if ( res.IsSuccess )
			{
				// Get total Amount from search results
				if ( res.IsSuccess )
				{
					decimal iTotal = 0;

					GridState state = FindGridState( "gcDrawerTran" );

					if ( state != null )
					{
						DataRowCollection rows = state.Data.Table.Rows;
						foreach ( DataRow row in rows )
						{
							// Deleted rows and empty or null amounts are skipped. "N" formats with
							// group separators and two decimals, e.g. 1234.5 becomes "1,234.50"
							// under en-US.
							if ( row.RowState != DataRowState.Deleted && row[ "TRANAMT" ] != System.DBNull.Value && row[ "TRANAMT" ].ToString().Length > 0 )
							{
								iTotal += Convert.ToDecimal( row[ "TRANAMT" ] );
							}
						}

						string amount = iTotal.ToString( "N" );

						res = SetGroupBoxTitle( amount );
					}
				}
			}

			return res;
		}

		/// <summary>
		/// Searches the drawer transactions of the active drawer
		/// </summary>
		/// <returns>
		/// A Result class with success or failure information.
		/// </returns>
		public Result PerformSearch_WithDrawer()
		{
			Result res = Result.Success;

			// initialize search parameters
			string sRegisterID = NullDefault.StringDefault;
			string sCashier = NullDefault.StringDefault;
			string sCashDrawer = NullDefault.StringDefault;

			// get search parameters
			sRegisterID = Converter.CastToString( GetControlValueContaining( "SearchEdit_ebRegisterID" ) );
			sCashier = Converter.CastToString( GetControlValueContaining( "SearchEdit_ebCashier" ) );
			sCashDrawer = Converter.CastToString( GetControlValueContaining( "SearchEdit_ebCashDrawerNum" ) );

			// search by Cash Register, Cash Drawer, Cashier
			DBOperativeCollection oWhere = new DBOperativeCollection();

			#region RegisterGroup Access
			IRegisterGroupSetupCollection registerGroups = ( IRegisterGroupSetupCollection )NewComponent( "Welririx.Cashiering.RegisterGroupSetupCollection", CurrentUser );
			res = registerGroups.Load( true );
			foreach ( IRegisterGroupSetup group in registerGroups )
			{
				if ( !CurrentUser.HasAccess( group.AccessItem.AccessId ) )
					oWhere.Add( new IDOperativeByCommonID( "Cashiering", "DrawerTransaction.CashRegister.RegisterGroupSetupKey.RegisterGroup", ComparisonOperator.NotEqual, group.RegisterGroup ) );
			}
			#endregion

			if ( sRegisterID != "" )
				oWhere.Add( new IDOperativeByCommonID( "Cashiering", "DrawerTransaction.CashRegister.RegisterID", ComparisonOperator.Equal, sRegisterID ) );
			if ( sCashier != "" )
				oWhere.Add( new IDOperativeByCommonID( "Cashiering", "DrawerTransaction.Cashier.EmployeeID", ComparisonOperator.Equal, sCashier ) );
			// Unlike register and cashier, the drawer filter is always added, even when the field
			// is empty.
			oWhere.Add( new IDOperativeByCommonID( "Cashiering", "DrawerTransaction.CashDrawer.CashDrawerKey", ComparisonOperator.Equal, sCashDrawer ) );
			oWhere.Add( new IDOperativeByCommonID( "Cashiering", "DrawerTransaction.TransactionType", ComparisonOperator.NotEqual, 'N' ) );
			res += PerformSearchAddingWhereOps( oWhere );

			if ( res.IsSuccess )
			{
				// Get total Amount from search results
				if ( res.IsSuccess )
				{
					decimal iTotal = 0;

					Grid gridContainer = ( Grid )FindControl( "gcDrawerTran" );

					if ( gridContainer != null )
					{
						// With no rows the group box title is not updated.
						if ( gridContainer.State.Data.Table.Rows.Count > 0 )
						{
							// get the data from the datatable
							DataRow[] rows = gridContainer.State.Data.Table.Select();

							// Select() with no filter returns only current rows, so deleted rows
							// are already excluded here.
							foreach ( DataRow row in rows )
							{
								if ( row[ "TRANAMT" ] != System.DBNull.Value && row[ "TRANAMT" ].ToString().Length > 0 )
								{
									iTotal += Convert.ToDecimal( row[ "TRANAMT" ] );
								}
							}

							string amount = iTotal.ToString( "N" );

							res = SetGroupBoxTitle( amount );
						}
					}
				}
			}
			return res;
		}

		/// <summary>
		/// Void Registered Transaction
		/// </summary>
		/// <returns>Result</returns>
		public Result OnVoidTransaction()
		{
			Result res = Result.Success;

			GridState state = ( GridState )GetControlValueContaining( "gcDrawerTran" );

			if ( state != null )
			{
				if ( state.SelectedKey != null )
				{
					IDrawerTransaction oDT = ( IDrawerTransaction )CompList.GetByID( m_sDrawerTransaction );

					if ( oDT != null )
					{
						// SelectedKey must hold a boxed int drawer transaction number.
						oDT.TransactionNumber = ( int )state.SelectedKey;

						res = oDT.LoadByKey();
						// Only a loaded, not yet voided Payment can be voided. Supervisors confirm
						// directly. Everyone else must log in as someone with access in the modal.
						if ( res.IsSuccess && !res.IsNoDataFound )
						{
							if ( oDT.TransactionType == CashDrawerTranType.Payment )
							{
								if ( !oDT.IsVoided )
								{
									if ( CurrentUser.Employee.IsSupervisor )
									{
										string sConfirmMsg = "Are you sure you want to void this transaction?";

										res += OpenMessageBox( sConfirmMsg, CmdShowMessageBox.MessageBoxType.YesNoCancel, OnVoidDrawTranConfirm, CmdShowMessageBox.MessageBoxButton.No );
									}
									else
									{
										// open the sub view to get the supervisor login
										string sViewName = "Void Drawer Transaction #";
										// While this value is set, InitialLoad skips the
										// decorator, title and active-drawer search and renders
										// only the application search.
										CurrentPage = "VoidTransactionAdd.aspx";
										res += base.OpenModalWindow( base.PagePath + "/VoidTransactionAdd.aspx", 375, 236, sViewName + oDT.TransactionNumber );
									}
								}
								else
								{
									// show already voided message
									DisplayMessage( "AlreadyVoided" );
								}
							}
							else
							{
								// show cannot be voided message
								DisplayMessage( "CannotVoid" );
							}
						}

					}
				}
			}
			return res;
		}

		/// <summary>
		/// Called when user presses the Close button on
		/// the void subview.  Close the subview.
		/// </summary>
		/// <returns></returns>
		public Result OnVoidClose()
		{
			Result res = Result.Success;
			// Any value other than "VoidTransactionAdd.aspx" lets the next InitialLoad run the
			// full search setup again.
			CurrentPage = "VoidTransactionAdd.ascx";

			res = CloseModalView( false );

			return res;
		}

		/// <summary>
		/// Called when user presses the Ok button on
		/// the void subview.  Code will check for
		/// validation and the last statement is to Void
		/// payment.
		/// </summary>
		/// <returns></returns>
		public Result OnVoidComplete()
		{
			Result res = Result.Success;
			if ( ValidatePageControls() )
			{
				string sUsername = GetControlValue( "ebUserName" ).ToString();
				string sPassword = GetControlValue( "ebPassword" ).ToString();
				bool bValid = false;
				bool bUserFound = false;
				IAccessUser oAU;

				res = ServerApplication.NewUserComponent( CurrentUser.GetProvider(), out oAU );

				if ( sUsername != null && sPassword != null )
				{
					if ( res.IsSuccess )
					{
						oAU.UserName = sUsername;
						res += oAU.Load();
					}

					if ( res.IsSuccess )
					{
						// Load can succeed with a NoDataFound code when no such user exists. That
						// case counts as not found rather than as an error.
						if ( res.Code == Result.NoDataFound.Code )
						{
							res += Page.AddCommand( new CmdSetValidationMsg( "ebUserName", sUsername + " is not a valid user name." ) );
							bUserFound = false;
						}
						else
						{
							bUserFound = true;
						}
					}
				}

				if ( res.IsSuccess )
				{
					if ( bUserFound )
					{
						res += oAU.ComparePassword( sPassword, out bValid );
						if ( res.IsSuccess && !bValid )
						{
							res += Page.AddCommand( new CmdSetValidationMsg( "ebPassword", "Password entered is not valid." ) );
						}
					}
				}

				// bValid is set only when a found user's password matches, so an unknown user or a
				// failed load never reaches the void.
				if ( bValid )
				{
					IDrawerTransaction oDT = CompList.GetByID( m_sDrawerTransaction ) as IDrawerTransaction;

					// Rights are checked for the user who just logged in, not the current user.
					// Example: group "Main" gives "Cashiering/Register Groups/Main/Payment
					// Distribution/Reverse Payment".
					if ( oAU.HaveAccRight( m_sAccessPath + oDT.CashRegister.RegisterGroupSetupKey.RegisterGroup + "/Payment Distribution/Reverse Payment" ) )
					{
						// The void is recorded under the key of that logged-in user. The modal
						// closes only when the void succeeds, so on failure it stays open.
						res = VoidDrawerTransaction( oAU.UserKey );
						if ( res.IsSuccess )
						{
							res = OnVoidClose();
						}
					}
					else
					{
						res += Page.AddCommand( new CmdSetValidationMsg( "ebUserName", "Employee for login does not have sufficient access to void this transaction." ) );
					}
				}
			}
			return res;
		}

		public Result OnVoidDrawTranConfirm( params object[] obj )
		{
			Result res = Result.Success;

			// if user answered 'yes' Void Drawer Transaction

			// Check for null or foreign cast errors;
			if ( obj.Length > 0 && Converter.CastToString( obj[ 0 ] ).Equals( "Yes" ) )
			{
				IDrawerTransaction oDT = ( IDrawerTransaction )CompList.GetByID( m_sDrawerTransaction );

				if ( oDT != null )
				{
					// Now check to see if the user has proper access right.
					bool hasPermissions = CurrentUser.HaveAccRight( m_sAccessPath + oDT.CashRegister.RegisterGroupSetupKey.RegisterGroup + "/Payment Distribution/Reverse Payment" );
					// Do it only if Current user has access right to void transactions.
					if ( hasPermissions )
					{
						res = VoidDrawerTransaction( CurrentUser.UserKey );
					}
					else
					{
						res += OpenMessageBox( "You do not have sufficient access to void this transaction." );
					}
				}
			}
			return res;
		}

		private Result VoidDrawerTransaction( int userKey )
		{
			Result res = Result.Success;

			IDrawerTransaction oDT = ( IDrawerTransaction )CompList.GetByID( m_sDrawerTransaction );

			if ( oDT != null )
			{
				if ( !oDT.IsLoaded )
				{
					res = oDT.LoadByKey();
				}
				// Set void reason on RT re: Mantis 17127
				oDT.RegisterTransaction.VoidReason.Code = GetControlValue( IDC_VOID_REASON ) as string;
				// This guards again against reversing a voided transaction. When the component was
				// already loaded, IsVoided comes from that earlier load.
				if ( res.IsSuccess && !res.IsNoDataFound && !oDT.IsVoided )
				{
					IAccessUser user = (IAccessUser)NewComponent( "Welririx.Core.AccessControl.AccessUser", CurrentUser );
					if( user != null )
					{
						user.UserKey = userKey;
						res = user.LoadByKey();
						// ReverseDrawerTransaction fills this by ref. The value is not used
						// afterwards.
						decimal iTranAmt = 0.00M;
						if ( res.IsSuccess && !res.IsNoDataFound )
						{
							res = oDT.ReverseDrawerTransaction( oDT.RegisterTransaction, ref iTranAmt, user, oDT.RegisterTransaction.VoidReason );
						}
					}
				}
			}

			return res;
		}

		/// <summary>
		///  Close Lookup
		/// </summary>
		public void Close()
		{
			CloseView();
		}

		/// <summary>
		/// Calls the Register Search applet when the mouse clicks on the
		/// Register ID field
		/// </summary>
		/// <returns>an instance of a Welririx.Core.Result class with success or failure codes.</returns>
		public Result OnRegisterIdClicked()
		{
			Result res = Result.Success;

			res = CallChildApplet( "Welririx.Cashiering.RegisterSearchApplet", new EventDelegate( RegisterSearchClosed ), null );
			return res;
		}

		/// <summary>
		/// Delegate called when Register Search child applet is closed.
		/// Loads the selected Register and displays its ID
		/// in the main applet's controls.
		/// </summary>
		/// <param name="key"></param>
		/// <returns>an instance of a Welririx.Core.Result class with success or failure codes.</returns>
		public Result RegisterSearchClosed( params object[] key )
		{
			Result res = Result.Success;

			// Check if the user selected a Register
			if ( key.Length > 0 )
			{
				ICashRegister cReg = ( ICashRegister )NewComponent( "Welririx.Cashiering.CashRegister", CurrentUser );

				if ( cReg != null )
				{
					// Load the Register instance.

					cReg.CashRegisterKey = Converter.CastToInt( key[ 0 ] );
					res = cReg.LoadByKey();

					if ( res.IsSuccess )
					{
						// Display the Register ID to the user.
						SetControlValue( DecoratorID + "SearchEdit_ebRegisterID", cReg.RegisterID );
					}
				}
			}
			return res;
		}

		private Result RenderCDRApplicationSearch()
		{
			Result res = Result.Success;

			//Build our default selection key;
			res += Page.AddCommand( new CmdAddDropDownSelection( GetDecoratedName( "SearchCombo_ddbCDRFamily" ), "None", "0" ) );

			//Create our dropdownlist selection strings;
			if ( CurrentUser.HasLicense( "CDR Building Permits" ) )
				res += Page.AddCommand( new CmdAddDropDownSelection( GetDecoratedName( "SearchCombo_ddbCDRFamily" ), "Building Permit", "7" ) );
			if ( CurrentUser.HasLicense( "CDR Licensing" ) )
				res += Page.AddCommand( new CmdAddDropDownSelection( GetDecoratedName( "SearchCombo_ddbCDRFamily" ), "Business License", "6" ) );
			if ( CurrentUser.HasLicense( "CDR Code Enforcement" ) )
				res += Page.AddCommand( new CmdAddDropDownSelection( GetDecoratedName( "SearchCombo_ddbCDRFamily" ), "Case", "4" ) );
			if ( CurrentUser.HasLicense( "CDR Planning" ) )
				res += Page.AddCommand( new CmdAddDropDownSelection( GetDecoratedName( "SearchCombo_ddbCDRFamily" ), "Planning Application", "3" ) );
			if ( CurrentUser.HasLicense( "CDR Project" ) )
				res += Page.AddCommand( new CmdAddDropDownSelection( GetDecoratedName( "SearchCombo_ddbCDRFamily" ), "Project Application", "8" ) );
			if ( CurrentUser.HasLicense( "CDR Trade Licensing" ) )
				res += Page.AddCommand( new CmdAddDropDownSelection( GetDecoratedName( "SearchCombo_ddbCDRFamily" ), "Trade License", "5" ) );
			if ( CurrentUser.HasLicense( "CDR Use" ) )
				res += Page.AddCommand( new CmdAddDropDownSelection( GetDecoratedName( "SearchCombo_ddbCDRFamily" ), "Use Permit", "2" ) );

			//Set our selection;
			res += Page.AddCommand( new CmdSetControlValue( GetDecoratedName( "SearchCombo_ddbCDRFamily" ), "0" ) );

			//Unhide our search box;
			res += Page.AddCommand( new CmdSetControlAttribute( GetDecoratedName( "SearchCombo_ddbCDRFamily" ), "Visible", true ) );
			res += Page.AddCommand( new CmdSetControlAttribute( GetDecoratedName( "SearchEdit_edbAPNO" ), "Visible", true ) );

			return res;
		}

		private Result LoadActiveDrawer()
		{
			Result res = Result.Success;

			ICashieringSetup cashSetup = ( ICashieringSetup )CompList.GetByID( m_sCashieringSetup );
			IRegisterTransaction regTran = ( IRegisterTransaction )CompList.GetByID( m_sRegisterTransaction );
			if ( regTran != null && cashSetup != null )
			{
				// Register-style drawers prefill the register ID, and other styles prefill the
				// cashier. The fields are disabled so the search stays on the active drawer.
				if ( cashSetup.CashDrawerStyle == CashDrawerStyle.Register )
				{
					res += SetControlValue( this.DecoratorID + "SearchEdit_ebRegisterID", regTran.CashRegister.RegisterID.ToString() );
					res += EnableControl( GetDecoratedName( "SearchEdit_ebRegisterID" ), false );
				}
				else
				{
					res += SetControlValue( this.DecoratorID + "SearchEdit_ebCashier", regTran.CashDrawer.Cashier.EmployeeID.ToString() );
					res += EnableControl( GetDecoratedName( "SearchEdit_ebCashier" ), false );
				}
				res += SetControlValue( this.DecoratorID + "SearchEdit_ebCashDrawerNum", regTran.CashDrawer.CashDrawerKey.ToString() );
				res += EnableControl( GetDecoratedName( "SearchEdit_ebCashDrawerNum" ), false );
			}

			// The drawer search runs even when the setup or register transaction component is
			// missing.
			if ( res.IsSuccess )
			{
				res += PerformSearch_WithDrawer();
			}

			return res;
		}

		/// <summary>
		/// Check if there was change, and show a message
		/// </summary>
		/// <param name="iRegTran">the transaction id</param>
		/// <returns>an instance of a Welririx.Core.Result class with success or failure codes.</returns>
		private Result CheckForChange( int iRegTran )
		{
			Result res = Result.Success;
			decimal tranAmt = 0.00m;
			IDrawerTransactionCollection oTranList = ( IDrawerTransactionCollection )ServerApplication.NewComponent( "Welririx.Cashiering.DrawerTransactionCollection", CurrentUser );

			if ( oTranList != null )
			{
				DBOperativeCollection where = new DBOperativeCollection();
				string sTransType = CashDrawerTranType.Change.ToString();
				// This takes the first letter of the enum name, so Change gives "C".
				string sTranType = sTransType.Substring( 0, 1 );
				if ( iRegTran > 1 )
				{
					where.Add( new IDOperativeByCommonID( "Cashiering", "DrawerTransaction.RegisterTransaction.RegisterTransactionNumber", ComparisonOperator.Equal, iRegTran ) );
					where.Add( new IDOperativeByCommonID( "Cashiering", "DrawerTransaction.TransactionType", ComparisonOperator.Equal, sTranType ) );
				}

				res = oTranList.Load( where );

				if ( res.IsSuccess && !res.IsNoDataFound )
				{
					foreach ( IDrawerTransaction oTran in oTranList )
					{
						tranAmt += oTran.TransactionAmount;
					}

					string sMsg = "A cash amount of $" + tranAmt + " was returned to the customer as change from this payment. A charge is needed if the change has not been recovered from the customer.";
					res += OpenMessageBox( sMsg, CmdShowMessageBox.MessageBoxType.OkClose, null, CmdShowMessageBox.MessageBoxButton.Ok );
				}
			}

			return res;
		}

		private Result SetGroupBoxTitle( string amount )
		{
			Result res = Result.Success;
			string sTitle = null;
			res += ServerApplication.Strings.LoadLocalString( ref sTitle, this, "TotalAmount" );

			if ( sTitle != null && sTitle.Length > 0 )
			{
				// The localized "TotalAmount" text is used as a format string with {0} as the
				// amount. If it is missing, a null title is sent.
				sTitle = string.Format( sTitle, amount );
			}

			CmdSetGroupTitle cmd = new CmdSetGroupTitle( this.DecoratorID + "gbSearchResults", sTitle );
			this.Page.AddCommand( cmd );

			return res;
		}

		private GridState FindGridState( string sGridID )
		{
			// Grid control is a GridState since the control is dynamically rendered.  So using the control id
			// does not really help.  The newly rendered control will have the specified decorator the applet control was
			// initially instantiated with.  Since the ID  can change we will search for any control containing the
			// specified ID.

			string sSearchID = "_" + sGridID;

			IDictionaryEnumerator enumerator = base.VContext.ControlValues.GetEnumerator();
			while ( enumerator.MoveNext() )
			{
				// A key matches when it equals the grid ID or contains "_" + ID. For example,
				// "app1_gcDrawerTran" matches "gcDrawerTran". The first matching GridState is
				// returned.
				if ( enumerator.Key.ToString() == sGridID || enumerator.Key.ToString().IndexOf( sSearchID ) != -1 )
				{
					// The comparison is on the exact type name, so a subclass of GridState is not
					// returned.
					if ( enumerator.Value.GetType().FullName == "Welririx.UI.Web.Controls.GridState" )
					{
						return ( GridState )( enumerator.Value );
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Open a message box with a localized message
		/// </summary>
		/// <param name="sMessage">the message to show</param>
		/// <returns>a Welririx.Core.Result object</returns>
		private Result DisplayMessage( string sMessage )
		{
			Result res = Result.Success;

			string sCancel = sMessage;
			// The message key is also the lookup ID. It is replaced by the localized text, and the
			// box opens only if that load succeeds.
			res += base.LoadLocalString( ref sCancel, sCancel );
			if ( res.IsSuccess )
			{
				res += base.OpenMessageBox( sCancel );
			}

			return res;
		}
	}
}
