/*
 * Holds the app's configuration as static properties backed by two stores. Most properties read
 * and write the CrossSettings.Current store on every access and fall back to a built-in default
 * when the key is absent, so their changes persist at once. Credentials, device identity, vehicle,
 * driver login, service and the clear flag instead live in memory and reach NSUserDefaults only
 * through Read and Write. UpdateSettings applies server-sent code-table entries by matching each
 * code's name to a property by reflection, nested classes included, and then calls Write so the
 * in-memory values are saved too.
 */
namespace ZalraVan.Settings.IOS
{
	using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using Refractored.Xam.Settings;
    using Refractored.Xam.Settings.Abstractions;
    using au.com.pelreza.mobile.codetablemanagement;
    using System.Linq;
    using System.Reflection;
    using Mivoza.Runtime.Logging;
    using ZalraVan;

	public class Settings
	{
        /// <summary>
        /// The key strings below are the identities stored on the device; renaming one leaves the
        /// old value behind, and the property then reads its default.
        /// </summary>
        private const string AuthenticationQueueKey = "AuthenticationQueue";
        private const string LastRunSheetXcsQueueKey = "LastRunSheetXcsQueue";

        private const string ServerKey              = "server";
        private static readonly string ServerDefault          = "http://mobile.example:8080";

        private const string GPSUpdatePeriodKey     = "update";
        private static readonly int    GPSUpdatePeriodDefault = 30;

        private const string GPSBatchSizeKey = "batch";
        private static readonly int GPSBatchSizeDefault = 5;

        private const string DepartUpdateDelayKey = "DepartUpdateDelay";
        private static readonly int DepartUpdateDelayDefault = 5;

        private const string UseNewServicesKey              = "UseNewServices";
        private static readonly bool   UseNewServicesDefault          = true;
        private const string UseXCSKey                      = "UseXCS";
        private static readonly bool   UseXCSDefault                  = false;
        private const string LogoffCheckRunQueueKey = "LogoffCheckRunQueue";
        private static readonly bool LogoffCheckRunQueueDefault = false;

        private const string GPSEnabledKey = "GPSEnabled";
        private static readonly bool GPSEnabledDefault = true;

        private const string GPSAccuracyKey = "GPSAccuracy";
        /// <summary>
        /// Taken from a CoreLocation constant, which ties this class to the iOS platform.
        /// </summary>
        private static readonly double GPSAccuracyDefault = CoreLocation.CLLocation.AccuracyNearestTenMeters;

        private const string GPSDistanceFilterKey = "GPSDistanceFilter";
        private static readonly double GPSDistanceFilterDefault = 10.0f;

        private const string GPSDistanceFilterOffChargeKey = "GPSDistanceFilterOffCharge";
        private static readonly double GPSDistanceFilterOffChargeDefault = 100.0f;

        private const string DeliveryWindowDefaultHoursKey = "DeliveryWindowDefaultHours";
        private static readonly int DeliveryWindowDefaultHoursDefault = 3;

        private const string MessageDefaultTimeoutSecondsKey = "MessageDefaultTimeoutSeconds";
        private static readonly int MessageDefaultTimeoutSecondsDefault = 600;

        private const string MessageQueueDelayDefaultSecondsKey = "MessageQueueDelayDefaultSeconds";
        private static readonly int MessageQueueDelayDefaultSecondsDefault = 5000;

        private const string EnableScanToOrderForStoresKey = "EnableScanToOrderForStores";
        private static readonly bool EnableScanToOrderForStoresDefault = true;

        private const string EnableScanToOrderForHomesKey = "EnableScanToOrderForHomes";
        private static readonly bool EnableScanToOrderForHomesDefault = true;

        private const string ShowScanToOrderLocationChangedPromptKey = "ShowScanToOrderLocationChangedPrompt";
        private static readonly bool ShowScanToOrderLocationChangedPromptDefault = false;

        private const string SupportEmailKey = "SupportEmail";
        private static readonly string SupportEmailDefault = "notifications@support.example";

        private const string UseQueuePerDocketKey = "UseQueuePerDocket";
        private static readonly bool UseQueuePerDocketDefault = true;

        private const string DeleteRunAfterXMinutesKey = "DeleteRunAfterXMinutes";
        /// <summary>
        /// 4320 minutes is 72 hours.
        /// </summary>
        private static readonly int DeleteRunAfterXMinutesDefault = 4320;

        private const string LogoffDelaySecondsKey = "LogoffDelaySeconds";
        /// <summary>
        /// 3600 seconds is one hour.
        /// </summary>
        private static readonly int LogoffDelaySecondsDefault = 3600;
	    /// <summary>
	    /// Unlike the other defaults this field is neither const nor readonly; MobileNumberRegex
	    /// returns it whenever no pattern is stored.
	    /// </summary>
	    private static string MobileNumberRegexDefault = "^(?:\\+?61|0)4 ?(?:(?:[01] ?[0-9]|2 ?[0-57-9]|3 ?[1-9]|4 ?[7-9]|5 ?[018]) ?[0-9]|3 ?0 ?[0-5])(?: ?[0-9]){5}$";

        /// <summary>
        /// Static event, raised only by the Server setter and with a null sender because there is
        /// no instance.
        /// </summary>
        public static event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Resolves the shared ISettings store on each access; every persisted property in the
        /// outer class goes through it.
        /// </summary>
        private static ISettings AppSettings
        {
            get 
            {
                return CrossSettings.Current;
            }
        }

        /// <summary>
        /// These four are memory-only: they start null and are filled by Read or UpdateSettings,
        /// and saved only by Write.
        /// </summary>
        public static string UserName { get; set; }
        public static string Password { get; set; }
        public static string Vehicle { get; set; }
        public static string DriverLogin { get; set; }

        public static string AuthenticationQueue
        {
            get
            {
                // No default, so this returns null until a value has been stored.
                return AppSettings.GetValueOrDefault<string>(AuthenticationQueueKey, null);
            }
            set
            {
                AppSettings.AddOrUpdateValue<string>(AuthenticationQueueKey, value);
            }
        }

        public static string LastRunSheetXcsQueue
        {
            get
            {
                return AppSettings.GetValueOrDefault<string>(LastRunSheetXcsQueueKey, null);
            }
            set
            {
                AppSettings.AddOrUpdateValue<string>(LastRunSheetXcsQueueKey, value);
            }
        }

        /// <summary>
        /// Also memory-only and covered by Read and Write.
        /// </summary>
        public static string DeviceID { get; set; }
        public static string DeviceIP { get; set; }

        public static string Server
        {
            get
            {
                return AppSettings.GetValueOrDefault<string>(ServerKey, ServerDefault);
            }
            set
            {
                // Reads the stored value first, so assigning the same value again neither rewrites
                // the store nor raises PropertyChanged; setting one URL twice notifies once.
                var currentValue = AppSettings.GetValueOrDefault<string>(ServerKey, ServerDefault);
                if (currentValue != value)
                {
                    AppSettings.AddOrUpdateValue<string>(ServerKey, value);

                    // Checked because invoking an event with no subscribers would throw.
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(null, new PropertyChangedEventArgs("Server"));
                    }
                }
            }
        }

		/// <summary>
		/// Memory-only like the credentials above.
		/// </summary>
		public static string DefaultService { get; set; }
		public static bool ClearDB { get; set; }
        
        public static int GPSUpdatePeriod
        {
            get
            {
                return AppSettings.GetValueOrDefault<int>(GPSUpdatePeriodKey, GPSUpdatePeriodDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<int>(GPSUpdatePeriodKey, value);
            }
        }

        public static int GPSBatchSize
        {
            get
            {
                return AppSettings.GetValueOrDefault<int>(GPSBatchSizeKey, GPSBatchSizeDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<int>(GPSBatchSizeKey, value);
            }
        }

        public static int DepartUpdateDelay
        {
            get
            {
                return AppSettings.GetValueOrDefault<int>(DepartUpdateDelayKey, DepartUpdateDelayDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<int>(DepartUpdateDelayKey, value);
            }
        }

        public static int InactivePeriodMinutes
        {
            get
            {
                // The stored key equals the property name, but UpdateSettings matches on the
                // property name, so changing this key only moves where the value is kept.
                return AppSettings.GetValueOrDefault<int>("InactivePeriodMinutes", 60);
            }
            set
            {
                AppSettings.AddOrUpdateValue<int>("InactivePeriodMinutes", value);
            }
        }

        public static int LoginExpiryMinutes
        {
            get
            {
                // 720 minutes is 12 hours.
                return AppSettings.GetValueOrDefault<int>("LoginExpiryMinutes", 720);
            }
            set
            {
                AppSettings.AddOrUpdateValue<int>("LoginExpiryMinutes", value);
            }
        }


		/// <summary>
		/// Loads the memory-only properties from NSUserDefaults; until this runs they hold null or
		/// false. A missing string key comes back null and a missing clear flag as false.
		/// </summary>
		public static void Read()
		{
            DeviceID 	  = Foundation.NSUserDefaults.StandardUserDefaults.StringForKey("device");
			DeviceIP 	  = Foundation.NSUserDefaults.StandardUserDefaults.StringForKey("ip");
			UserName 	  = Foundation.NSUserDefaults.StandardUserDefaults.StringForKey("username");
			Password 	  = Foundation.NSUserDefaults.StandardUserDefaults.StringForKey("password");
			DefaultService= Foundation.NSUserDefaults.StandardUserDefaults.StringForKey("service");
			ClearDB		  = Foundation.NSUserDefaults.StandardUserDefaults.BoolForKey("clear");

			DriverLogin = Foundation.NSUserDefaults.StandardUserDefaults.StringForKey("driverLogin");
			Vehicle = Foundation.NSUserDefaults.StandardUserDefaults.StringForKey("vehicle");
		}

		/// <summary>
		/// Saves only the memory-only properties; the ISettings-backed properties are not touched
		/// here because their setters already stored them.
		/// </summary>
		public static void Write()
		{
            Foundation.NSUserDefaults.StandardUserDefaults.SetString(DeviceID, "device");
			Foundation.NSUserDefaults.StandardUserDefaults.SetString(DeviceIP, "ip");
			Foundation.NSUserDefaults.StandardUserDefaults.SetString(UserName, "username");
			Foundation.NSUserDefaults.StandardUserDefaults.SetString(Password, "password");
			Foundation.NSUserDefaults.StandardUserDefaults.SetString(DefaultService, "service");
			Foundation.NSUserDefaults.StandardUserDefaults.SetBool(ClearDB, "clear");

			// Null is stored as an empty string for these two, so after a Write with no driver
			// login, Read returns an empty string rather than null; the four strings above are
			// passed as they are.
			Foundation.NSUserDefaults.StandardUserDefaults.SetString(DriverLogin ?? string.Empty, "driverLogin");
			Foundation.NSUserDefaults.StandardUserDefaults.SetString(Vehicle ?? string.Empty, "vehicle");

			// Asks NSUserDefaults to write pending changes out now instead of waiting for its own
			// periodic save.
			Foundation.NSUserDefaults.StandardUserDefaults.Synchronize();
		}
        
        public static bool UseNewServices
        {
            get
            {
                return AppSettings.GetValueOrDefault<bool>(UseNewServicesKey, UseNewServicesDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<bool>(UseNewServicesKey, value);
            }
        }
        
        public static bool UseXCS
        {
            get
            {
                return AppSettings.GetValueOrDefault<bool>(UseXCSKey, UseXCSDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<bool>(UseXCSKey, value);
            }
        }


        public static bool LogoffCheckRunQueue
        {
            get
            {
                return AppSettings.GetValueOrDefault<bool>(LogoffCheckRunQueueKey, LogoffCheckRunQueueDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<bool>(LogoffCheckRunQueueKey, value);
            }
        }

        public static bool GPSEnabled
        {
            get
            {
                return AppSettings.GetValueOrDefault<bool>(GPSEnabledKey, GPSEnabledDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<bool>(GPSEnabledKey, value);
            }
        }

        public static double GPSAccuracy
        {
            get
            {
                // When nothing is stored, the CoreLocation constant above is returned.
                return AppSettings.GetValueOrDefault<double>(GPSAccuracyKey, GPSAccuracyDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<double>(GPSAccuracyKey, value);
            }
        }

        public static double GPSDistanceFilter
        {
            get
            {
                return AppSettings.GetValueOrDefault<double>(GPSDistanceFilterKey, GPSDistanceFilterDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<double>(GPSDistanceFilterKey, value);
            }
        }

        /// <summary>
        /// The property name differs from its key constant; a code-table entry must be named
        /// GPSDistanceOffChargeFilter for UpdateSettings to reach it.
        /// </summary>
        public static double GPSDistanceOffChargeFilter
        {
            get
            {
                return AppSettings.GetValueOrDefault<double>(GPSDistanceFilterOffChargeKey, GPSDistanceFilterOffChargeDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<double>(GPSDistanceFilterOffChargeKey, value);
            }
        }

        public static int DeliveryWindowDefaultHours
        {
            get
            {
                return AppSettings.GetValueOrDefault<int>(DeliveryWindowDefaultHoursKey, DeliveryWindowDefaultHoursDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<int>(DeliveryWindowDefaultHoursKey, value);
            }
        }

        public static int MessageDefaultTimeoutSeconds
        {
            get
            {
                return AppSettings.GetValueOrDefault<int>(MessageDefaultTimeoutSecondsKey, MessageDefaultTimeoutSecondsDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<int>(MessageDefaultTimeoutSecondsKey, value);
            }
        }

        public static int MessageQueueDelayDefaultSeconds
        {
            get
            {
                return AppSettings.GetValueOrDefault<int>(MessageQueueDelayDefaultSecondsKey, MessageQueueDelayDefaultSecondsDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<int>(MessageQueueDelayDefaultSecondsKey, value);
            }
        }

        public static bool EnableScanToOrderForStores
        {
            get
            {
                return AppSettings.GetValueOrDefault<bool>(EnableScanToOrderForStoresKey, EnableScanToOrderForStoresDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<bool>(EnableScanToOrderForStoresKey, value);
            }
        }
        public static bool EnableScanToOrderForHomes
        {
            get
            {
                return AppSettings.GetValueOrDefault<bool>(EnableScanToOrderForHomesKey, EnableScanToOrderForHomesDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<bool>(EnableScanToOrderForHomesKey, value);
            }
        }

        public static bool ShowScanToOrderLocationChangedPrompt
        {
            get
            {
                return AppSettings.GetValueOrDefault<bool>(ShowScanToOrderLocationChangedPromptKey, ShowScanToOrderLocationChangedPromptDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<bool>(ShowScanToOrderLocationChangedPromptKey, value);
            }
        }

        public static string SupportEmail
        {
            get
            {
                return AppSettings.GetValueOrDefault<string>(SupportEmailKey, SupportEmailDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<string>(SupportEmailKey, value);
            }
        }
        public static bool UseQueuePerDocket
        {
            get
            {
                return AppSettings.GetValueOrDefault<bool>(UseQueuePerDocketKey, UseQueuePerDocketDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<bool>(UseQueuePerDocketKey, value);
            }
        }

        public static int DeleteRunAfterXMinutes
        {
            get
            {
                return AppSettings.GetValueOrDefault<int>(DeleteRunAfterXMinutesKey, DeleteRunAfterXMinutesDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<int>(DeleteRunAfterXMinutesKey, value);
            }
        }

        public static int LogoffDelaySeconds
        {
            get
            {
                return AppSettings.GetValueOrDefault<int>(LogoffDelaySecondsKey, LogoffDelaySecondsDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<int>(LogoffDelaySecondsKey, value);
            }
        }

	    public static string MobileNumberRegex
	    {
	        get
	        {
	            // Returns the stored pattern, or MobileNumberRegexDefault when none exists; the
	            // setter stores any string it is given.
	            return AppSettings.GetValueOrDefault<string>("MobileNumberRegex", MobileNumberRegexDefault);
	        }
	        set
	        {
                AppSettings.AddOrUpdateValue<string>("MobileNumberRegex", value);
            }
	    }

	    /// <summary>
	    /// With the defaults, a store takes 0 to 3 photos and a customer 1 to 3; each bound is a
	    /// separate key.
	    /// </summary>
	    public static int MaximumStorePODPhotos
	    {
	        get
	        {
	            return AppSettings.GetValueOrDefault<int>("MaximumStorePODPhotos", 3);
	        }
	        set
	        {
                AppSettings.AddOrUpdateValue<int>("MaximumStorePODPhotos", value);
            }
	    }
	    public static int MaximumCustomerPODPhotos
	    {
	        get
	        {
	            return AppSettings.GetValueOrDefault<int>("MaximumCustomerPODPhotos", 3);
	        }
	        set
	        {
	            AppSettings.AddOrUpdateValue<int>("MaximumCustomerPODPhotos", value);
	        }
	    }

	    public static int MinimumStorePODPhotos
	    {
	        get
	        {
	            return AppSettings.GetValueOrDefault<int>("MinimumStorePODPhotos", 0);
	        }
	        set
	        {
	            AppSettings.AddOrUpdateValue<int>("MinimumStorePODPhotos", value);
	        }
	    }

	    public static int MinimumCustomerPODPhotos
	    {
	        get
	        {
	            return AppSettings.GetValueOrDefault<int>("MinimumCustomerPODPhotos", 1);
	        }
	        set
	        {
	            AppSettings.AddOrUpdateValue<int>("MinimumCustomerPODPhotos", value);
	        }
	    }

	    public static int MaximumAllowedPODImageAgeSeconds
	    {
	        get
	        {
	            // 300 seconds is five minutes.
	            return AppSettings.GetValueOrDefault<int>("MaximumAllowedPODImageAgeSeconds", 300);
	        }
	        set
	        {
	            AppSettings.AddOrUpdateValue<int>("MaximumAllowedPODImageAgeSeconds", value);
	        }
	    }

	    public static bool EnableStorePODPickingImages
	    {
	        get
	        {
	            return AppSettings.GetValueOrDefault<bool>("EnableStorePODPickingImages", false);
	        }
	        set
	        {
	            AppSettings.AddOrUpdateValue<bool>("EnableStorePODPickingImages", value);
	        }
	    }

	    public static bool EnableCustomerPODPickingImages
	    {
	        get
	        {
	            return AppSettings.GetValueOrDefault<bool>("EnableCustomerPODPickingImages", true);
	        }
	        set
	        {
	            AppSettings.AddOrUpdateValue<bool>("EnableCustomerPODPickingImages", value);
	        }
	    }

	    /// <summary>
	    /// UpdateSettings reaches these properties through its recursive nested-type search, so a
	    /// code named DeliveryWindowSmsTemplate updates the template here.
	    /// </summary>
	    public static class Sms
	    {
	        private const string DeliveryWindowSmsTemplateKey = "DeliveryWindowSmsTemplate";
	        /// <summary>
	        /// The braces are template placeholders; this class only stores and returns the text
	        /// and substitutes nothing.
	        /// </summary>
	        private static readonly string DeliveryWindowSmsTemplateDefault = "Hi, thanks for ordering from ZalraVan, your delivery window is {WindowStart:h:mm tt} - {WindowEnd:h:mm tt}. Please expect your driver to arrive during this time.";

	        private const string NextCustomerSmsTemplateKey = "NextCustomerSmsTemplate";
	        private static readonly string NextCustomerSmsTemplateDefault = "{UpdateETA:Hi I now expect to arrive at your address in the next {ETA} minutes.|Hi, I have just completed the job before yours. I {ETA:will be arriving at your address soon.|expect to be at your address in the next minute.|expect to be at your address in the next {ETA} minutes.}}";

	        public static string DeliveryWindowSmsTemplate
	        {
	            get
	            {
	                return AppSettings.GetValueOrDefault<string>(DeliveryWindowSmsTemplateKey, DeliveryWindowSmsTemplateDefault);
	            }
	            set
	            {
                    AppSettings.AddOrUpdateValue<string>(DeliveryWindowSmsTemplateKey, value);
	            }
	        }

	        public static string NextCustomerSmsTemplate
	        {
	            get
	            {
	                return AppSettings.GetValueOrDefault<string>(NextCustomerSmsTemplateKey, NextCustomerSmsTemplateDefault);
	            }
	            set
	            {
                    AppSettings.AddOrUpdateValue<string>(NextCustomerSmsTemplateKey, value);
	            }
	        }

	        public static int? NextCustomerETAMinutes
	        {
	            get
	            {
	                var value = AppSettings.GetValueOrDefault<int>("NextCustomerETAMinutes", 0);
	                // Zero stands for no value: an unset key and a stored 0 both read as null, and
	                // assigning null stores 0. So assigning 0 reads back as null, while 15 reads
	                // back as 15.
	                return value == 0 ? (int?)null : value;
	            }
	            set
	            {
                    AppSettings.AddOrUpdateValue<int>("NextCustomerETAMinutes", value ?? 0);
	            }
	        }

            public static string NextCustomerName
            {
                get
	            {
                    // Returns null until a name has been stored.
                    return AppSettings.GetValueOrDefault<string>("NextCustomerName", null);
	            }
	            set
	            {
                    AppSettings.AddOrUpdateValue<string>("NextCustomerName", value);
	            }
            }

            public static int? NextCustomerID
		    {
                get
	            {
		            // The getter reads an int, which converts implicitly to int?, so it returns 0
		            // rather than null when nothing is stored; the setter writes int? under the
		            // same key.
		            return AppSettings.GetValueOrDefault<int>("NextCustomerID", 0);
	            }
	            set
	            {
                    AppSettings.AddOrUpdateValue<int?>("NextCustomerID", value);
	            }
		    }
	    }

	    /// <summary>
	    /// Its single flag is also reachable by UpdateSettings through the nested-type search.
	    /// </summary>
	    public static class DriverPreferences
	    {
            private const string DriverDisabledScanToOrderKey = "DriverDisabledScanToOrder";
            private static readonly bool DriverDisabledScanToOrderDefault = false;

            public static bool DriverDisabledScanToOrder
            {
                get
                {
                    return AppSettings.GetValueOrDefault<bool>(DriverDisabledScanToOrderKey, DriverDisabledScanToOrderDefault);
                }
                set
                {
                    AppSettings.AddOrUpdateValue<bool>(DriverDisabledScanToOrderKey, value);
                }
            }
	    }

        /// <summary>
        /// Applies name/value pairs from the code table, and a null sequence does nothing. Each
        /// code's Value string is converted to the type of the property whose name matches exactly,
        /// case included. A failed conversion or setter is logged and skipped, so later codes still
        /// apply. For example, Name GPSBatchSize with Value "10" takes the int branch and stores
        /// 10, while Value "ten" throws FormatException, is logged, and the loop goes on.
        /// </summary>
        public static void UpdateSettings(IEnumerable<au.com.pelreza.mobile.codetablemanagement.Code> codes)
		{
			if (codes != null)
			{
				bool saveToDisk = false;

                foreach (var code in codes)
                {
                    // A code whose name matches no property is ignored without logging.
                    var property = findSettingsProperty(code.Name, typeof(Settings));

                    if (property != null)
                    {
                        try
                        {
                            // Only string, int, bool, UInt16 and double are converted; a property
                            // of any other type, such as the int? ones, is left unchanged yet
                            // still sets saveToDisk below.
                            if (property.PropertyType == typeof(string))
                            {
                                property.SetValue(null, code.Value);
                            }
                            else if (property.PropertyType == typeof(int))
                            {
                                // Convert.ToInt32 returns 0 for a null string and parses using the
                                // current culture.
                                property.SetValue(null, Convert.ToInt32(code.Value));
                            }
                            else if (property.PropertyType == typeof(bool))
                            {
                                // bool.Parse accepts only true or false in any letter case, after
                                // trimming whitespace; "1" or "yes" throws and is logged.
                                property.SetValue(null, bool.Parse(code.Value));
                            }
                            else if (property.PropertyType == typeof(UInt16))
                            {
                                property.SetValue(null, Convert.ToUInt16(code.Value));
                            }
                            else if (property.PropertyType == typeof(double))
                            {
                                // Parses with the current culture, so the decimal separator it
                                // expects depends on the device locale.
                                property.SetValue(null, Convert.ToDouble(code.Value));
                            }
                            
                            // Reached only when this code's conversion and setter did not throw.
                            saveToDisk = true;
                        }
                        catch (Exception ex)
                        {
                            Log.LogErrorStr("Settings::UpdateSettings : Update for " + property.Name + " failed", ex);
                        }
                    }
                }

                if (saveToDisk)
                {
                    // Persists memory-only properties such as UserName that a code may have
                    // changed; ISettings-backed properties were already stored by their setters.
                    Write();
                }
            }
        }

        /// <summary>
        /// Depth-first search: the given type's public properties are checked first, then each
        /// public nested type recursively, and the first match is returned. A top-level Settings
        /// property therefore wins over a nested one with the same name, and LineaPro, Sms and
        /// DriverPreferences are all searched.
        /// </summary>
        private static PropertyInfo findSettingsProperty(string propertyName, Type settingsClass)
        {
            // GetProperties with no flags returns public instance and static properties;
            // SingleOrDefault gives null when no name matches.
            var result = settingsClass.GetProperties()
                .DefaultIfEmpty(null)
                .SingleOrDefault(p => p.Name == propertyName);

            if (result == null)
            {
                foreach (var nestedClass in settingsClass.GetNestedTypes(BindingFlags.Static | BindingFlags.Public))
                {
                    result = findSettingsProperty(propertyName, nestedClass);
                    if (result != null)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// These settings use their own upper-case key strings and a private AppSettings that hides
        /// the outer one but resolves to the same CrossSettings store.
        /// </summary>
        public static class LineaPro
        {
            private static ISettings AppSettings
            {
                get
                {
                    return CrossSettings.Current;
                }
            }

            private static readonly bool EnableChargingDefault = true;
            private const string EnableChargingKey = "ENABLE_CHARGING_KEY";

            private static readonly bool AlwaysChargingDefault = true;
            private const string AlwaysChargingKey = "ALWAYS_CHARGING_KEY";

            private static readonly int StartLPChargingAtDefault = 75;
            /// <summary>
            /// Used by StartLineaProChargingAt and StopLineaProChargingAt; code-table entries must
            /// use those property names, not the LP abbreviations in the keys.
            /// </summary>
            private const string StartLPChargingAtKey = "START_LP_CHARGING_AT_KEY";

            private static readonly int StopLPChargingAtDefault = 100;
            private const string StopLPChargingAtKey = "STOP_LP_CHARGING_AT_KEY";

            private static readonly bool EnablePassThroughSyncDefault = false;
            private const string EnablePassThroughSyncKey = "ENABLE_PASS_THROUGH_SYNC_KEY";

            private static readonly int AutoOffWhenIdleMinutesDefault = 60;
            /// <summary>
            /// The key differs from the property name AutoOffWhenIdleMinutes, which is the name
            /// UpdateSettings matches.
            /// </summary>
            private const string AutoOffWhenIdleMinutesKey = "LP_AUTO_OFF_MINUTES";

            private static readonly bool EnableShakeToScanDefault = false; 
            private const string EnableShakeToScanKey = "ENABLE_SHAKE_TO_SCAN";

            private static readonly int ChargingCurrentMilliampsDEFAULT = 1000;
            private const string ChargingCurrentMilliampsKey = "CHARGING_CURRENT_MILLIAMPS_KEY";

            public static bool EnableCharging
            {
                get
                {
                    return AppSettings.GetValueOrDefault<bool>(EnableChargingKey, EnableChargingDefault);
                }
                set
                {
                    AppSettings.AddOrUpdateValue<bool>(EnableChargingKey, value);
                }
            }

            public static bool AlwaysCharging
            {
                get
                {
                    return AppSettings.GetValueOrDefault<bool>(AlwaysChargingKey, AlwaysChargingDefault);
                }
                set
                {
                    AppSettings.AddOrUpdateValue<bool>(AlwaysChargingKey, value);
                }
            }

            public static int StartLineaProChargingAt
            {
                get
                {
                    return AppSettings.GetValueOrDefault<int>(StartLPChargingAtKey, StartLPChargingAtDefault);
                }
                set
                {
                    AppSettings.AddOrUpdateValue<int>(StartLPChargingAtKey, value);
                }
            }

            public static int StopLineaProChargingAt
            {
                get
                {
                    return AppSettings.GetValueOrDefault<int>(StopLPChargingAtKey, StopLPChargingAtDefault);
                }
                set
                {
                    AppSettings.AddOrUpdateValue<int>(StopLPChargingAtKey, value);
                }                
            }

            public static bool EnablePassThroughSync
            {
                get
                {
                    return AppSettings.GetValueOrDefault<bool>(EnablePassThroughSyncKey, EnablePassThroughSyncDefault);
                }
                set
                {
                    AppSettings.AddOrUpdateValue<bool>(EnablePassThroughSyncKey, value);
                }
            }

            public static int AutoOffWhenIdleMinutes
            {
                get
                {
                    return AppSettings.GetValueOrDefault<int>(AutoOffWhenIdleMinutesKey, AutoOffWhenIdleMinutesDefault);
                }
                set
                {
                    AppSettings.AddOrUpdateValue<int>(AutoOffWhenIdleMinutesKey, value);
                }  
            }

            public static bool EnableShakeToScan
            {
                get
                {
                    return AppSettings.GetValueOrDefault<bool>(EnableShakeToScanKey, EnableShakeToScanDefault);
                }
                set
                {
                    AppSettings.AddOrUpdateValue<bool>(EnableShakeToScanKey, value);
                }  
            }

            public static int ChargingCurrentMilliamps
            {
                get
                {
                    return AppSettings.GetValueOrDefault<int>(ChargingCurrentMilliampsKey, ChargingCurrentMilliampsDEFAULT);
                }
                set
                {
                    AppSettings.AddOrUpdateValue<int>(ChargingCurrentMilliampsKey, value);
                }  
            }
        }
    }
}
