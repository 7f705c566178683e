/*
 * Stores and fetches named code tables and their codes through Catnap units of work, each opened
 * and disposed within a single method. Adding tables replaces them: orphaned codes are purged with
 * raw SQL, any stored tables with the same names are deleted along with their codes, and then each
 * table is saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Catnap;
using au.com.pelreza.mobile.codetablemanagement;
using Mivoza.Runtime.Logging;


namespace ZalraVan
{
	public class CodeTableRepository
	{
		public CodeTableRepository ()
		{
		}

		/// <summary>
		/// Returns the first table whose Name matches. It returns null both when nothing matches
		/// and when the query throws (the error is logged), so callers cannot tell these apart.
		/// </summary>
		public static CodeTables GetCodeTable(string codeTableName)
		{
			CodeTables codeTable = null;

			try
			{
				using (IUnitOfWork uow = UnitOfWork.Start())
				{
					var criteria = Criteria.For<CodeTables>().Equal(c => c.Name, codeTableName);
					IList<CodeTables> list = uow.Session.List<CodeTables>(criteria);
					
					if ( (list != null) && list.Count > 0 )
					{
						codeTable = list.First();
					}
				}
			}
			catch (Exception ex)
			{
				Log.LogError(ex);
				return null;
			}

			return codeTable;
		}

		/// <summary>
		/// Same lookup as GetCodeTable but for a single Code by Name, with the same null result on
		/// no match or error.
		/// </summary>
		public static Code GetCodeByName(string codeName)
		{
			Code code = null;
			
			try
			{
				using (IUnitOfWork uow = UnitOfWork.Start())
				{
					var criteria = Criteria.For<Code>().Equal(c => c.Name, codeName);
					IList<Code> list = uow.Session.List<Code>(criteria);
					
					if ( (list != null) && list.Count > 0 )
					{
						code = list.First();
					}
				}
			}
			catch (Exception ex)
			{
				Log.LogError(ex);
				return null;
			}

			return code;
		}

		/// <summary>
		/// Wraps the table in a one-element array so it gets the same purge, replace and save steps
		/// as a batch.
		/// </summary>
		public static bool AddCodeTable(CodeTables table)
		{
			return AddCodeTables(new CodeTables[] { table });
		}


		/// <summary>
		/// Purges orphans and removes same-named tables before saving, so a stored name ends up
		/// with only the incoming table. An empty array still runs the purge and returns true.
		/// </summary>
		public static bool AddCodeTables(CodeTables[] tables)
		{
			DeleteOrphanedCodes();

			DeleteExistingCodeTables(tables);

			bool success = true;
			
			// Each save has its own unit of work, so one failure is logged and sets success false
			// without stopping the rest. For example, with three tables and the second failing,
			// the first and third are saved and the method returns false.
			foreach (var table in tables)
			{
				using (IUnitOfWork uow = UnitOfWork.Start())
				{
					try
					{
						uow.Session.SaveOrUpdate<CodeTables>(table);
						Log.LogInfo("CodeTable " + table.Name + " added or updated to the database");
					}
					catch (Exception ex)
					{
						Log.LogErrorStr("Failed to add CodeTable " + table.Name, ex);
						success = false;
					}
				}
			}


			return success;
		}

		/// <summary>
		/// Every stored row sharing an incoming Name is deleted together with its codes, all in one
		/// unit of work. A failure for one name is logged, and the loop moves on to the next name.
		/// </summary>
		private static void DeleteExistingCodeTables(CodeTables[] tables)
		{
			using (IUnitOfWork uow = UnitOfWork.Start())
			{
				foreach (var table in tables)
				{
					try
					{
						// Find the Code Table by name
						var criteria = Criteria.For<CodeTables>().Equal(c => c.Name, table.Name);
						IList<CodeTables> list = uow.Session.List<CodeTables>(criteria);

						if ((list != null) && list.Count > 0)
						{
							foreach (var t in list)
							{
								uow.Session.Delete<CodeTables>(t.CodeTablesId);

								foreach (var c in t.Codes)
								{
									uow.Session.Delete<Code>(c.CodeId);
								}
							}

							Log.LogInfo("Deleted Code Table " + table.Name);
						}
						else
						{
							Log.LogInfo("Code Table " + table.Name + " doesn't exist in the database");
						}
					}
					catch (Exception ex)
					{
						Log.LogErrorStr("Failed to delete existing Code tables", ex);
					}
				}
			}
		}

		/// <summary>
		/// Deletes Codes rows whose CodeTables_id no longer matches any CodeTablesId. There is no
		/// try/catch here, so exceptions reach the caller, including AddCodeTables.
		/// </summary>
		public static void DeleteOrphanedCodes()
		{
			using (IUnitOfWork uow = UnitOfWork.Start())
			{
					DbCommandSpec deleteSpec = new DbCommandSpec()
						.SetCommandText("delete from Codes where CodeTables_id not in (select CodeTablesId from CodeTables)");
					uow.Session.ExecuteNonQuery(deleteSpec);
			}
		}

		/// <summary>
		/// First() throws when no table matches. That exception is caught and logged, and the
		/// method returns null instead of an empty array.
		/// </summary>
		public static Code[] getCodes(string codeTableName)
		{
			CodeTables codeTable = null;
			try
			{
				using (IUnitOfWork uow = UnitOfWork.Start())
				{
					// Find the Code Table by name
					var criteria = Criteria.For<CodeTables>().Equal(c => c.Name, codeTableName);
					codeTable = uow.Session.List<CodeTables>(criteria).First();
				}
			}
			catch (Exception ex)
			{
				Log.LogError(ex);
				return null;
			}

			return codeTable.Codes.ToArray();
		}

		/// <summary>
		/// Makes the same SaveOrUpdate call as Save, in its own unit of work.
		/// </summary>
		public static void Update(Code code)
		{
			using (IUnitOfWork uow = UnitOfWork.Start())
			{
				uow.Session.SaveOrUpdate<Code>(code);
			}
		}

		public static void Save(Code code)
		{
			using (IUnitOfWork uow = UnitOfWork.Start())
			{
				uow.Session.SaveOrUpdate<Code>(code);
			}
		}

		public static void Update(CodeTables codeTable)
		{
			using (IUnitOfWork uow = UnitOfWork.Start())
			{
				uow.Session.SaveOrUpdate<CodeTables>(codeTable);
			}
		}
	}
}
