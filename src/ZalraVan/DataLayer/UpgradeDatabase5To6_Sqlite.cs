/*
 * Moves the schema from 5 to 6 by rebuilding Payments with a TransactionGuid column.
 */
using Catnap.ComponentModel;
using Catnap.Orm;
using Catnap.Migration;

namespace ZalraVan.DataLayer
{
	public class UpgradeDatabase5To6_Sqlite : BaseMigration
	{
		/// <summary>
		/// TransactionGuid is placed before Docket_Id, so NULL sits fourth in the positional
		/// SELECT, keeping Docket_Id in its own column.
		/// </summary>
		public UpgradeDatabase5To6_Sqlite() : base(
			"ALTER TABLE Payments RENAME TO Payments_Old;",

			@"CREATE TABLE Payments ( PaymentId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Amount REAL, PaymentType VARCHAR, TransactionGuid VARCHAR,
            Docket_Id INTEGER NOT NULL, FOREIGN KEY(Docket_Id) REFERENCES Dockets(DocketId))",

			@"INSERT INTO Payments
			SELECT PaymentId, Amount, PaymentType, NULL, Docket_Id 
			FROM Payments_Old",

			"DROP TABLE Payments_Old;"
		)
		{
		}
	}

}
