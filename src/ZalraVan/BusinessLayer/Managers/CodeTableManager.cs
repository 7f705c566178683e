/*
 * A static front over CodeTableRepository for the server's code tables. Reads and updates pass
 * straight through to the repository. AddCodeTables and AddCodeTable build queue tasks that fetch
 * either every table or one named table from the server. The table names are the constants below,
 * plus a per-device configuration table whose name is built from the device id.
 */
using System;
using au.com.pelreza.mobile.codetablemanagement;

namespace ZalraVan.BusinessLayer.Managers
{
    // The code tables the server sends (reasons, PINs, payment types, device configuration), kept in CodeTables/Codes.
    public static class CodeTableManager
    {
        public const string DEVICE_CONFIG_TABLE_NAME = "PDA Config";
        public const string REASON_PINS_TABLE_NAME = "Reason PINs";
        public const string PAYMENT_TYPE_TABLE_NAME = "Payment Types";
        public const string MANUAL_RECORD_LOAD_ITEM_TABLE_NAME = "Manual Record Reasons";
        public const string UNABLE_TO_DELIVER_TASK_CODE_TABLE_NAME = "Unable To Deliver Reasons";
        public const string UNABLE_TO_LOAD_ITEM_TABLE_NAME = "Unable To Load Item Reasons";
        public const string UNABLE_TO_PICKUP_TASK_CODE_TABLE_NAME = "Unable To Pickup Reasons";
        public const string UNABLE_TO_UNLOAD_ITEM_TABLE_NAME = "Unable To Unload Item Reasons";
        /// <summary>
        /// Code names, not table names; GetCodeByName takes names of this kind.
        /// </summary>
        public const string TEST_BARCODE_CODE_NAME = "TestBarcode";
        public const string DEFAULT_MANUAL_LOAD_REASON_CODE_NAME = "DefaultManualLoadReason";
        public const string DEFAULT_MANUAL_UNLOAD_REASON_CODE_NAME = "DefaultManualUnloadReason";
        public const string DEFAULT_UNABLE_TO_LOAD_ITEM_CODE_NAME = "DefaultUnableToLoadItem";
        public const string DEFAULT_UNABLE_TO_PICKUP_CODE_NAME = "DefaultUnableToPickup";

        /// <summary>
        /// Passed as the timeout in seconds to each fetch task built below.
        /// </summary>
        private const int TIMEOUT_SECONDS = 60;

        public static string DEVICE_SPECIFIC_CONFIG_TABLE_NAME
        {
            // Appends the device id after a space, so a device id of D7 gives "PDA Config D7". The
            // id is read from settings on every call.
            get { return DEVICE_CONFIG_TABLE_NAME + " " + ZalraVan.Settings.IOS.Settings.DeviceID; }
        }

        public static CodeTables GetCodeTable(string codeTableName)
        {
            return CodeTableRepository.GetCodeTable(codeTableName);
        }

        public static Code GetCodeByName(string codeName)
        {
            return CodeTableRepository.GetCodeByName(codeName);
        }

        public static Code[] GetCodes(string codeTableName)
        {
            // A null from the repository becomes an empty array, so callers can loop over the
            // result without a null check.
            return CodeTableRepository.getCodes(codeTableName) ?? new Code[0];
        }

        public static void Update(Code code)
        {
            CodeTableRepository.Update(code);
        }

        public static void Update(CodeTables codeTable)
        {
            CodeTableRepository.Update(codeTable);
        }

        /// <summary>
        /// With invoke true the fetch runs at once through Invoke; with false it is put on the
        /// queue with Enqueue, and done or fail is called when it finishes.
        /// </summary>
        public static void AddCodeTables(bool invoke, Action done, Action fail)
        {
            var task = new TaskQueueGetCodeTables(TIMEOUT_SECONDS, done, fail);
            if (invoke)
                task.Invoke();
            else
                task.Enqueue();
        }

        public static void AddCodeTable(string codeTableName, bool invoke, Action done, Action fail)
        {
            var task = new TaskQueueGetCodeTable(codeTableName, TIMEOUT_SECONDS, done, fail);
            if (invoke)
                task.Invoke();
            else
                task.Enqueue();
        }
    }
}
