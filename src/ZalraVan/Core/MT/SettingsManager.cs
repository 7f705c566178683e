/*
 * Exposes typed app settings that are kept in two stores. DisableReturnToWarehouseTip is stored as
 * text in the key/value settings table through the private Get and Save helpers. TestBarcode is
 * instead stored as a code in the device-config code table, read and written through
 * CodeTableManager. Most failures there are logged rather than thrown.
 */
using ZalraVan.DataAccessLayer;


namespace ZalraVan.Core.MT
{
    public static class SettingsManager
    {

        /// <summary>
        /// A missing key and a stored empty value both come back as "", so callers cannot tell them
        /// apart.
        /// </summary>
        private static string Get(string key)
        {
            SettingsEntry setting = SettingsRepository.FindByKey(key);
            if (setting == null)
            {
                return string.Empty;
            }
            return setting.Value;
        }


        /// <summary>
        /// Looks the key up first, so an existing entry is updated in place; a new entry is created
        /// only when the key is missing.
        /// </summary>
        private static void Save(string key, string value)
        {
            SettingsEntry setting = SettingsRepository.FindByKey(key);
            if (setting == null)
            {
                setting = new SettingsEntry();
            }
            setting.Key = key;
            setting.Value = value;
            SettingsRepository.Save(setting);
        }

        public static bool DisableReturnToWarehouseTip
        {
            get
            {
                // On first read, or after an empty value, the default is written back as "False",
                // so later reads find it stored.
                string strValue = Get(Keys.DISABLE_RETURN_TO_WAREHOUSE_TIP);
                if(string.IsNullOrEmpty(strValue))
                {
                    Save(Keys.DISABLE_RETURN_TO_WAREHOUSE_TIP, DefaultValues.DISABLE_RETURN_TO_WAREHOUSE_TIP.ToString());
                    return DefaultValues.DISABLE_RETURN_TO_WAREHOUSE_TIP;
                }
                else
                {
                    bool boolVal = DefaultValues.DISABLE_RETURN_TO_WAREHOUSE_TIP;
                    // TryParse accepts "True"/"False" in any case, as bool.ToString writes them.
                    // Any other text sets boolVal to false, so for example "yes" reads as false.
                    bool.TryParse(strValue, out boolVal);
                    return boolVal;
                }
            }
            set
            {
                Save(Keys.DISABLE_RETURN_TO_WAREHOUSE_TIP, value.ToString());
            }
        }

        public static string TestBarcode
        {
            get
            {
                try
                {
                    // An empty Value counts as a missing code, and any exception is logged and
                    // gives "".
                    au.com.pelreza.mobile.codetablemanagement.Code codeTableObj = ZalraVan.BusinessLayer.Managers.CodeTableManager.GetCodeByName(ZalraVan.BusinessLayer.Managers.CodeTableManager.TEST_BARCODE_CODE_NAME);
                    if (codeTableObj != null && !string.IsNullOrEmpty(codeTableObj.Value))
                    {
                        return codeTableObj.Value;
                    }
                }
                catch (System.Exception e)
                {
                    Mivoza.Runtime.Logging.Log.LogErrorStr("Failed to get test bar code", e);
                }
                return string.Empty;
            }
            set
            {
                // This lookup sits outside the try, so an exception from it reaches the caller.
                au.com.pelreza.mobile.codetablemanagement.Code codeTableObj = ZalraVan.BusinessLayer.Managers.CodeTableManager.GetCodeByName(ZalraVan.BusinessLayer.Managers.CodeTableManager.TEST_BARCODE_CODE_NAME);
                if(codeTableObj != null)
                {
                    try
                    {
                        codeTableObj.Value = value;
                        ZalraVan.BusinessLayer.Managers.CodeTableManager.Update(codeTableObj);
                    }
                    catch(System.Exception e)
                    {
                        Mivoza.Runtime.Logging.Log.LogErrorStr("Failed to update test bar code scan to database", e);
                    }
                }
                else
                {
                    //create code
                    if(!string.IsNullOrEmpty(value))
                    {
                        try
                        {
                            // Reached only for a non-empty value when no code exists. The new code
                            // gets the test-barcode name, the value and an upper-case GUID, it is
                            // appended to the device-config table's codes, and the whole table is
                            // saved; an empty value with no existing code changes nothing.
                            au.com.pelreza.mobile.codetablemanagement.CodeTables devConfigCodeTable = ZalraVan.BusinessLayer.Managers.CodeTableManager.GetCodeTable(ZalraVan.BusinessLayer.Managers.CodeTableManager.DEVICE_CONFIG_TABLE_NAME);
                            codeTableObj = new au.com.pelreza.mobile.codetablemanagement.Code();
                            codeTableObj.Name = ZalraVan.BusinessLayer.Managers.CodeTableManager.TEST_BARCODE_CODE_NAME;
                            codeTableObj.Value = value;
                            codeTableObj.Guid = System.Guid.NewGuid().ToString().ToUpper();
                            System.Collections.Generic.List<au.com.pelreza.mobile.codetablemanagement.Code> lisOfCodes = devConfigCodeTable.Codes;
                            lisOfCodes.Add(codeTableObj);
                            devConfigCodeTable.Codes = lisOfCodes;
                            ZalraVan.BusinessLayer.Managers.CodeTableManager.Update(devConfigCodeTable);
                        }
                        catch (System.Exception e)
                        {
                            Mivoza.Runtime.Logging.Log.LogErrorStr("Failed to add test bar code scan to database", e);
                        }
                    }
                }
            }
        }

        private static class Keys 
		{

			public readonly static string DISABLE_RETURN_TO_WAREHOUSE_TIP = "DISABLE_RETURN_TO_WAREHOUSE_TIP";

		}

		private static class DefaultValues
		{

			/// <summary>
			/// Returned, and written back, when the stored value is missing or empty.
			/// </summary>
			public readonly static bool DISABLE_RETURN_TO_WAREHOUSE_TIP = false;

		}

	}
}
