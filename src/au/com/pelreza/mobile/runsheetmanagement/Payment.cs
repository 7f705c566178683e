/*
 * Holds one payment on a docket: an id, a float amount and a payment type string.
 */
using System;

namespace au.com.pelreza.mobile.runsheetmanagement
{
    [Serializable]
    public class Payment
	{
        private int paymentId;
        private float amount;
        private String paymentType;

        /// <summary>
        /// Excluded from runtime serialization, so TransactionGuid comes back null after a
        /// serialize and deserialize round trip.
        /// </summary>
        [NonSerialized]
        private String mTransactionGuid;

		public int PaymentId{
            get { return paymentId; }
            set { paymentId = value; }
        }

        public float Amount{
            get { return amount; }
            set { amount = value;}
        }

        public String PaymentType{
            get { return paymentType; }
            set { paymentType = value; }
        }


        public String TransactionGuid
        {
            get { return mTransactionGuid; }
            set { mTransactionGuid = value;}
        } 
	}
}
