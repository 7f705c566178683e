/*
 * Keeps relative paths of Hessian remote services as static strings, in two sets: those on the
 * outer class and a second set on the nested OLD class. Callers read the fields through the type
 * name, and no instance state exists.
 */
namespace ZalraVan.Core.MT
{
	public class HessianServicesConfig
	{
		/// <summary>
		/// The empty constructor adds nothing, since every member is static.
		/// </summary>
		public HessianServicesConfig ()
		{
		}

		/// <summary>
		/// Each path begins with a slash, and the fields are not readonly, so any code may reassign
		/// them at run time.
		/// </summary>
		public static string CODE_TABLE_HESSIAN_SERVICE = "/mobile-codetable";
		public static string GEOLOCATIONS_HESSIAN_SERVICE = "/mobile-geolocations";
		public static string MESSAGING_HESSIAN_SERVICE = "/mobile-messaging";
		public static string SECURITY_HESSIAN_SERVICE = "/mobile-security";
		public static string RUNSHEET_HESSIAN_SERVICE = "/mobile-runsheets";
		public static string DRIVER_HESSIAN_SERVICE = "/mobile-driver";
		public static string XCS_HESSIAN_SERVICE = "/hessian-xcs";
		public static string XCS_QUEUES_HESSIAN_SERVICE = "/xcs-queues";

		/// <summary>
		/// OLD covers six of the outer class's eight services with longer servlet-style paths; its
		/// DRIVER path is identical to the outer one.
		/// </summary>
		public class OLD
		{
			public OLD()
			{

			}
			public static string CODE_TABLE_HESSIAN_SERVICE =
				"/MivozaHessian/DynamicHessianServlet/java:global/Paperless-ear/Paperless-ejb/MobileCodeTableManagementServiceBean!au.com.pelreza.mobile.codetablemanagement.svc.MobileCodeTableManagementService";
			public static string GEOLOCATIONS_HESSIAN_SERVICE =
				"/MivozaHessian/DynamicHessianServlet/java:global/Paperless-ear/Paperless-ejb/GeolocationManagementServiceBean!au.com.pelreza.mobile.geolocationmanagement.svc.GeolocationManagementService";
			public static string MESSAGING_HESSIAN_SERVICE =
				"/MivozaHessian/DynamicHessianServlet/java:global/Paperless-ear/Paperless-ejb/MessageManagementServiceBean!au.com.pelreza.mobile.messagemanagement.svc.MessageManagementService";
			public static string SECURITY_HESSIAN_SERVICE =
				"/MivozaHessian/DynamicHessianServlet/java:global/Paperless-ear/Paperless-ejb/SecurityManagementServiceBean!au.com.pelreza.mobile.securitymanagement.svc.SecurityManagementService";
			public static string RUNSHEET_HESSIAN_SERVICE =
				"/MivozaHessian/DynamicHessianServlet/java:global/Paperless-ear/Paperless-ejb/RunSheetManagementServiceBean!au.com.pelreza.mobile.runsheetmanagement.svc.RunSheetManagementService";
			public static string DRIVER_HESSIAN_SERVICE = "/mobile-driver";

		}
	}
}
