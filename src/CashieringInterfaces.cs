/*
 * Declares the cashiering enums and the interfaces the components implement. The interfaces are
 * mostly read-only. Setters exist only for keys and for a register transaction's drawer and
 * register, so a caller can fill in a key before LoadByKey.
 */
using System.Collections;

using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;

namespace Welririx.Cashiering.Interfaces
{
}

namespace Welririx.Cashiering
{
	/// <summary>How drawers are kept: by cashier, or by register (StaticWithCashRegister is the same style).</summary>
	public enum CashDrawerStyle
	{
		Cashier,
		Register,
		/// <summary>
		/// This alias shares the underlying value 1 with Register, so a stored Register compares
		/// equal to StaticWithCashRegister, and switch cases for both would collide.
		/// </summary>
		StaticWithCashRegister = Register
	}

	/// <summary>A drawer transaction's type, kept in TRANTYPE as its one-letter code.</summary>
	public enum CashDrawerTranType
	{
		/// <summary>
		/// Each value is a char, so (char)Void gives 'V' for TRANTYPE. A new member needs its own
		/// letter, because an equal char would make it an alias.
		/// </summary>
		Payment = 'P',
		Change = 'C',
		Void = 'V'
	}

	public interface ICashieringSetup
	{
		int CashieringSetupKey { get; set; }
		CashDrawerStyle CashDrawerStyle { get; }
		bool IsLoaded { get; }
		Result LoadByKey();
	}

	public interface IRegisterGroupSetup
	{
		string RegisterGroup { get; }
		AccessItem AccessItem { get; }
	}

	public interface IRegisterGroupSetupCollection : IEnumerable
	{
		Result Load(bool bWithAccessItems);
	}

	public interface ICashRegister
	{
		int CashRegisterKey { get; set; }
		string RegisterID { get; }
		IRegisterGroupSetup RegisterGroupSetupKey { get; }
		Result LoadByKey();
	}

	public interface ICashDrawer
	{
		int CashDrawerKey { get; set; }
		ICashRegister CashRegister { get; }
		Employee Cashier { get; }
		bool IsLoaded { get; }
		Result LoadByKey();
	}

	public interface IRegisterTransaction
	{
		int RegisterTransactionNumber { get; }
		ICashDrawer CashDrawer { get; set; }
		ICashRegister CashRegister { get; set; }
		VoidReason VoidReason { get; }
	}

	public interface IDrawerTransaction
	{
		int TransactionNumber { get; set; }
		CashDrawerTranType TransactionType { get; }
		decimal TransactionAmount { get; }
		bool IsVoided { get; }
		bool IsLoaded { get; }
		ICashRegister CashRegister { get; }
		IRegisterTransaction RegisterTransaction { get; }
		Result LoadByKey();
		Result ReverseDrawerTransaction(IRegisterTransaction oRegisterTransaction, ref decimal dAmount, IAccessUser oUser, VoidReason oVoidReason);
	}

	public interface IDrawerTransactionCollection : IEnumerable
	{
		Result Load(DBOperativeCollection oWhere);
	}
}
