/*
 * Contract for fetching code tables, either every table as an array or one table by name.
 */
namespace au.com.pelreza.mobile.codetablemanagement.svc
{
    using au.com.pelreza.mobile.codetablemanagement;

    public interface MobileCodeTableManagementService
    {
        CodeTables[] GetCodeTables();
        CodeTables GetCodeTableByName(string codeTableName);
    }
}
