/*
 * Holds two fixed strings: a PDA user name and a password attribute name.
 */
namespace ZalraVan.Core.MT
{
	public class ZalraVanConstants
	{
		public ZalraVanConstants ()
		{
		}

		public static readonly string PDA_USER_NAME = "PDA";

		public static readonly string DRIVER_PASSWORD_ATTRIBUTE_NAME = "Password";
        
	}
}
