/*
 * Defines the data-mapped business components for cashiering: setup, register groups, registers,
 * drawers, and register and drawer transactions, each tied to a CASHIERING table and its key
 * column by DataMap. Each reference to another record is held as a component object created in an
 * initializer or guarded setter, so it is never null. ReverseDrawerTransaction is the only method
 * here that writes. It sends one SQL batch and changes this object's state only when that batch
 * succeeds.
 */
using System.Data;

using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.DataMapping;

namespace Welririx.Cashiering
{
	/// <summary>The one cashiering setup record, key 1000.</summary>
	[DataMap("CASHIERING.CASHIERINGSETUP", "CASHIERINGSETUPKEY")]
	public class CashieringSetup : BusinessComponent, ICashieringSetup
	{
		/// <summary>
		/// With this initializer, a new setup object already refers to the one setup row, so the
		/// caller does not need to set a key.
		/// </summary>
		[DataMap("CASHIERINGSETUPKEY")] public int CashieringSetupKey { get; set; } = 1000;
		[DataMap("CASHDRAWERSTYLE")] public CashDrawerStyle CashDrawerStyle { get; set; }
	}

	[DataMap("CASHIERING.REGISTERGROUPSETUP", "REGISTERGROUPSETUPKEY")]
	public class RegisterGroupSetup : BusinessComponent, IRegisterGroupSetup
	{
		[DataMap("REGISTERGROUPSETUPKEY")] public int RegisterGroupSetupKey { get; set; }
		[DataMap("REGISTERGROUP")] public string RegisterGroup { get; set; }
		[DataMap("ACCESSID")] public AccessItem AccessItem { get; } = new AccessItem();
	}

	public class RegisterGroupSetupCollection : BusinessCollection<RegisterGroupSetup>, IRegisterGroupSetupCollection
	{
		/// <summary>Loads every register group, each with its access item.</summary>
		public Result Load(bool bWithAccessItems)
		{
			return Load(new DBOperativeCollection());
		}
	}

	[DataMap("CASHIERING.CASHREGISTER", "CASHREGISTERKEY")]
	public class CashRegister : BusinessComponent, ICashRegister
	{
		[DataMap("CASHREGISTERKEY")] public int CashRegisterKey { get; set; }
		[DataMap("REGISTERID")] public string RegisterID { get; set; } = "";
		[DataMap("REGISTERGROUPSETUPKEY")] public IRegisterGroupSetup RegisterGroupSetupKey { get; } = new RegisterGroupSetup();
	}

	[DataMap("CASHIERING.CASHDRAWER", "CASHDRAWERKEY")]
	public class CashDrawer : BusinessComponent, ICashDrawer
	{
		[DataMap("CASHDRAWERKEY")] public int CashDrawerKey { get; set; }
		[DataMap("CASHREGISTERKEY")] public ICashRegister CashRegister { get; } = new CashRegister();
		[DataMap("CASHIERKEY")] public Employee Cashier { get; } = new Employee();
	}

	/// <summary>
	/// VoidReason is not data-mapped; its Code reaches the database only as the VOIDREASON value in
	/// ReverseDrawerTransaction.
	/// </summary>
	public class VoidReason
	{
		public string Code { get; set; }
	}

	[DataMap("CASHIERING.REGISTERTRANSACTION", "REGTRANNO")]
	public class RegisterTransaction : BusinessComponent, IRegisterTransaction
	{
		private ICashDrawer m_CashDrawer = new CashDrawer();
		private ICashRegister m_CashRegister = new CashRegister();

		[DataMap("REGTRANNO")] public int RegisterTransactionNumber { get; set; }

		/// <summary>Never null: setting null leaves an empty drawer.</summary>
		[DataMap("CASHDRAWERKEY")] public ICashDrawer CashDrawer
		{
			get { return m_CashDrawer; }
			set { m_CashDrawer = value ?? new CashDrawer(); }
		}

		[DataMap("CASHREGISTERKEY")] public ICashRegister CashRegister
		{
			get { return m_CashRegister; }
			// As with CashDrawer, null is replaced with a fresh CashRegister, so a reader of
			// CashRegister.CashRegisterKey needs no null check.
			set { m_CashRegister = value ?? new CashRegister(); }
		}

		public VoidReason VoidReason { get; } = new VoidReason();
	}

	[DataMap("CASHIERING.DRAWERTRANSACTION", "DRWRTRANNO")]
	public class DrawerTransaction : BusinessComponent, IDrawerTransaction
	{
		[DataMap("DRWRTRANNO")] public int TransactionNumber { get; set; }
		[DataMap("TRANTYPE")] public CashDrawerTranType TransactionType { get; set; }
		[DataMap("TRANSACTIONAMOUNT")] public decimal TransactionAmount { get; set; }
		[DataMap("VOIDED")] public bool IsVoided { get; set; }
		[DataMap("REGTRANNO")] public IRegisterTransaction RegisterTransaction { get; } = new RegisterTransaction();
		[DataMap("CASHDRAWERKEY")] public ICashDrawer CashDrawer { get; } = new CashDrawer();
		[DataMap("CASHREGISTERKEY")] public ICashRegister CashRegister { get; } = new CashRegister();
		[DataMap("CASHIERKEY")] public Employee Cashier { get; } = new Employee();

		/// <summary>
		/// In one database transaction: records a void register transaction referring to the original,
		/// with the reason and the approving user, a drawer transaction of the negated amount for it, and
		/// marks this one voided. dAmount gets the reversed amount.
		/// </summary>
		public Result ReverseDrawerTransaction(IRegisterTransaction oRegisterTransaction, ref decimal dAmount, IAccessUser oUser, VoidReason oVoidReason)
		{
			// The second INSERT links its row to the register row just inserted through SQLite's
			// last_insert_rowid(), so the two inserts must stay in this order. @p1, @p2 and @p3
			// are reused by both inserts.
			string sql = "INSERT INTO CASHIERING.REGISTERTRANSACTION (REFTRANNO, TRANTYPE, CASHDRAWERKEY, CASHREGISTERKEY, VOIDREASON, USERKEY) VALUES (@p0, @p1, @p2, @p3, @p4, @p5);"
				+ " INSERT INTO CASHIERING.DRAWERTRANSACTION (REGTRANNO, TRANTYPE, TRANSACTIONAMOUNT, CASHDRAWERKEY, CASHREGISTERKEY, CASHIERKEY, VOIDED) VALUES (last_insert_rowid(), @p1, @p6, @p2, @p3, @p7, 0);"
				+ " UPDATE CASHIERING.DRAWERTRANSACTION SET VOIDED = 1 WHERE DRWRTRANNO = @p8";
			// The parameters are positional, @p0 to @p8. The passed register transaction supplies
			// only the reference number. Drawer, register, cashier, amount and the row to flag
			// come from this drawer transaction. For example, an amount of 25.00 is written as
			// -25.00.
			object[] values = { oRegisterTransaction.RegisterTransactionNumber, (char)CashDrawerTranType.Void, CashDrawer.CashDrawerKey, CashRegister.CashRegisterKey,
				oVoidReason.Code, oUser.UserKey, -TransactionAmount, Cashier.EmployeeKey, TransactionNumber };
			DataSet ds = null;
			Result res = DataServices.ExecSQL(oUser.GetProvider(), sql, values, ref ds);
			if (res.IsSuccess)
			{
				// On failure, dAmount keeps the caller's value and IsVoided stays false. On
				// success, an amount of 25.00 gives dAmount = -25.00.
				dAmount = -TransactionAmount;
				IsVoided = true;
			}
			return res;
		}
	}

	/// <summary>
	/// The Load(DBOperativeCollection) required by the interface comes from BusinessCollection,
	/// since this class declares none.
	/// </summary>
	public class DrawerTransactionCollection : BusinessCollection<DrawerTransaction>, IDrawerTransactionCollection
	{
	}
}
