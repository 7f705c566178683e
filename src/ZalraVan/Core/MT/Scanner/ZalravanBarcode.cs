/*
 * Parses a scanned delivery barcode into fixed-position fields. The constructor trims the input,
 * drops a leading "]C1" prefix and the two characters after it, and then cuts out the serial,
 * delivery type, docket, product and destination by position. It uses SafeSubstring, so a short
 * code yields empty or shortened fields instead of an exception. IsValid reports whether every
 * field is non-empty. GetNewPickupBarcode removes the prefix the same way and returns only the
 * serial.
 */
using System;
using Mivoza.Runtime.Logging;

// E90512 20120PR201080P0000049903408TF000113IP0000000001CA
// 0A004422 20120PR2010800626743000006SD004481ID0000000001CA



namespace ZalraVan.Core.MT.Scanner
{
    /// <summary>
    /// This class takes a scanned delivery barcode and splits it into its constituent barcodes
    /// </summary>
    public class ZalravanBarcode 
    {
        public ZalravanBarcode(string Barcode)
        {
            // Trim throws on a null barcode, so callers must pass a string.
            Barcode = Barcode.Trim();
            if(Barcode.StartsWith(BARCODE_PREFIX))
                Barcode = ExtensionMethods.SafeSubstring(Barcode, BARCODE_PREFIX.Length +BARCODE_PARAM_LENGTH);

            Log.LogDebug("Scanned barcode "+Barcode);
            // Field layout after the prefix: 0–7 serial, 8–9 delivery type, 10–15 docket, 16–22
            // product, 23–24 destination.
            Serial = ExtensionMethods.SafeSubstring(Barcode, SERIAL_START, SERIAL_LENGTH);
            Product = ExtensionMethods.SafeSubstring(Barcode, 16, 7);
            Docket = ExtensionMethods.SafeSubstring(Barcode, 10, 6);
            Destination = ExtensionMethods.SafeSubstring(Barcode, 23, 2);
            // Only an exact match with the store code sets the flag; any other value, including an
            // empty or one-character destination, counts as not a store.
            if (DESTINATION_STORE == Destination)
            {
                IsDestinationStore = true;
            }
            else
            {
                IsDestinationStore = false;
            }
            DeliveryType = ExtensionMethods.SafeSubstring(Barcode, 8, 2);
        }

        #region barcode properties
        public string Serial {
            get;
            private set;
        }

        public string DeliveryType {
            get;
            private set;
        }

        public string Docket {
            get;
            private set;
        }

        public string Product {
            get;
            private set;
        }

        public string Destination {
            get;
            private set;
        }

        public bool IsDestinationStore {
            get;
            private set;
        }

        #endregion


        /// <summary>
        /// Checks only that each field is non-empty, not that it is full length. A 24-character
        /// code passes with a one-character destination, while a shorter one leaves Destination
        /// empty and fails.
        /// </summary>
        public bool IsValid 
        {
            get 
            {
                return (
                        !String.IsNullOrEmpty(this.Serial) 
                        && !String.IsNullOrEmpty(this.DeliveryType)                  
                        && !String.IsNullOrEmpty(this.Docket) 
                        && !String.IsNullOrEmpty(this.Product) 
                        && !String.IsNullOrEmpty(this.Destination)
                        );
                        
            }
        }

#region consts
        /// <summary>
        /// These codes are compared against the two characters at positions 23–24.
        /// </summary>
        public static readonly string DESTINATION_STORE = "TF"; // Take to Store
        public static readonly string DESTINATION_WAREHOUSE = "SD"; // Send to Depot
        
        // Start position of the Serial barcode
        public static readonly int SERIAL_START = 0;

        // Length of the Serial barcode
        public static readonly int SERIAL_LENGTH = 8;

        public static readonly string BARCODE_PREFIX = "]C1";

        public static readonly int BARCODE_PARAM_LENGTH = 2;
#endregion

        /// <summary>
        /// Unlike the constructor, this method does not trim, so a leading space stops the prefix
        /// match and becomes part of the returned serial.
        /// </summary>
        public static string GetNewPickupBarcode(string Barcode)
        {
            if(Barcode.StartsWith(BARCODE_PREFIX))
            {
                Barcode = ExtensionMethods.SafeSubstring(Barcode,BARCODE_PREFIX.Length+BARCODE_PARAM_LENGTH);
            }

            return ExtensionMethods.SafeSubstring(Barcode, SERIAL_START, SERIAL_LENGTH);
        }

        #region Old test code
        /// <summary>
        /// Checks the scanned barcode against the compiled barcode expressions
        /// </summary>
        /// <param name="Barcode">Barcode to check</param>
        private void TestCheckScannedBarcode(string Barcode)
        {
            Barcode = Barcode.Trim();
            ZalravanBarcode b = new ZalravanBarcode(Barcode);
            bool IsValid = b.IsValid;
            string Serial = b.Serial;
            string Product = b.Product;
            string Docket = b.Docket;
            string Destination = b.Destination;
            bool IsReturningToWarehouse = (b.DeliveryType == DESTINATION_WAREHOUSE);
        }
        #endregion
    }
}
