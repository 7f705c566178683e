/*
 * Hands out the view controllers for the run sheet screens, either building a fresh one on each
 * call or reusing one kept in a static field per screen. The public DontKeepViewsInMemory switch
 * decides which. When it is true, which is the default, each getter that checks it constructs a
 * new controller and leaves the fields alone. When it is false, the first call constructs and
 * stores the controller, and later calls reassign its data properties from the new arguments.
 * Several getters wrap the content controller in a new SlideMenuController paired with a
 * screen-specific menu in both modes, and CLearAllViews disposes and nulls most stored controllers
 * so the next cached call builds afresh.
 */
using System;
using System.Collections.Generic;
using UIKit;
using au.com.pelreza.mobile.messagemanagement;
using ZalraVan.Core.MT;
using au.com.pelreza.mobile.runsheetmanagement;
using ZalraVan.Views;
using static ZalraVan.BusinessLayer.Managers.LocationStateManagement;
using Menus = ZalraVan.Views.Menus;

namespace ZalraVan
{
    /// <summary>
    /// Every member is static, so stored controllers are shared by all callers for the life of the
    /// process. With caching on, a controller given to one caller can be given again, loaded with
    /// new data, to the next caller of the same getter.
    /// </summary>
    public class ViewsFactory
    {

        /// <summary>
        /// Each getter reads this on every call, so changing it at runtime takes effect from the
        /// next call. Setting it back to true does not release controllers that are already stored;
        /// only CLearAllViews does that.
        /// </summary>
        public static bool DontKeepViewsInMemory = true;

        /// <summary>
        /// Each field is a cache slot for one screen. Null means nothing has been stored yet or the
        /// slot was cleared, and the cached getters treat null as the signal to construct.
        /// </summary>
        private static MessageDetailsController messageDetailsController = null;
        private static LoginViewController loginViewController = null;
        private static DocketDetailsViewController docketDetailsController = null;
        private static LocationDetailsViewController locationDetailsController = null;
        private static LocationWithDocketsDetailsViewController locationWithDocketsController = null;
        private static ItemDetailsController itemDetailsController = null;
        private static LoadLocationsItemsViewController loadLocationsItemsController = null;
        private static UnloadLocationItemsViewController unloadLocationItemsViewController = null;
        private static UnableToLoadItemViewController unableToLoadItemController = null;
        private static UnableToUnloadItemsViewController unableToUnloadItemsViewController = null;
        private static UnableToLoadLocationViewController unableToLoadLocationViewController = null;
        private static UnableToUnLoadLocationViewController unableToUnLoadLocationViewController = null;
        private static ManualRecordLoadItemViewController manualRecordLoadItemController = null;
        private static ManualRecordUnloadItemViewController manualRecordUnloadItemController = null;
        private static ArriveLocationWithDocketsViewController arriveLocationWithDocketsViewController = null;
        private static ArriveLocationController arriveLocationController = null;
        private static DepartLocationController departLocationController = null;
        private static DeliveryWindowViewController deliveryWindowController = null;
        private static DeliveryWindowEditorViewController deliveryWindowEditorController = null;
        private static PickupItemsViewController pickupItemsViewController = null;
        private static DepartWarehouseViewController departWarehouseController = null;
        private static SignatureViewController signatureViewController = null;
        private static EndOfDayViewController endOfDayViewController = null;
        private static TransferDocketsViewController transferDocketsViewController = null;
        private static UnableToLoadDocketViewController unableToLoadDocketViewController = null;
        private static ConfirmPaymentViewController confirmPaymentViewController = null;
        private static CollectPaymentViewController collectPaymentViewController = null;
        private static NewLocationViewController newLocationViewController = null;

        /// <summary>
        /// Calls Dispose on each non-null stored controller it visits and then nulls it, so the
        /// next cached getter builds a replacement instead of returning a disposed object. The
        /// login, message details and unable-to-load-item slots are not visited, so those
        /// controllers outlive this call. With DontKeepViewsInMemory true, most slots are already
        /// null and little happens, but the pickup items slot is filled on every pickup request
        /// regardless of the switch.
        /// </summary>
        public static void CLearAllViews()
        {
            // The null checks make repeated calls harmless: a second call finds the visited slots
            // already null and disposes nothing twice.
            if (docketDetailsController != null)
            {
                docketDetailsController.Dispose();
                // The getters test only for null, so the slot must be cleared after Dispose. A
                // disposed controller that was still referenced would otherwise be handed out
                // again.
                docketDetailsController = null;
            }

            if (locationDetailsController != null)
            {
                locationDetailsController.Dispose();
                locationDetailsController = null;
            }

            if (locationWithDocketsController != null)
            {
                locationWithDocketsController.Dispose();
                locationWithDocketsController = null;
            }

            if (itemDetailsController != null)
            {
                itemDetailsController.Dispose();
                itemDetailsController = null;
            }

            if (loadLocationsItemsController != null)
            {
                loadLocationsItemsController.Dispose();
                loadLocationsItemsController = null;
            }

            if (unloadLocationItemsViewController != null)
            {
                unloadLocationItemsViewController.Dispose();
                unloadLocationItemsViewController = null;
            }

            if (unableToUnloadItemsViewController != null)
            {
                unableToUnloadItemsViewController.Dispose();
                unableToUnloadItemsViewController = null;
            }

            if (unableToUnLoadLocationViewController != null)
            {
                unableToUnLoadLocationViewController.Dispose();
                unableToUnLoadLocationViewController = null;
            }

            if (manualRecordLoadItemController != null)
            {
                manualRecordLoadItemController.Dispose();
                manualRecordLoadItemController = null;
            }

            if (manualRecordUnloadItemController != null)
            {
                manualRecordUnloadItemController.Dispose();
                manualRecordUnloadItemController = null;
            }

            if (arriveLocationWithDocketsViewController != null)
            {
                arriveLocationWithDocketsViewController.Dispose();
                arriveLocationWithDocketsViewController = null;
            }

            if (arriveLocationController != null)
            {
                arriveLocationController.Dispose();
                arriveLocationController = null;
            }

            if (departLocationController != null)
            {
                departLocationController.Dispose();
                departLocationController = null;
            }

            if (deliveryWindowController != null)
            {
                deliveryWindowController.Dispose();
                deliveryWindowController = null;
            }

            if (deliveryWindowEditorController != null)
            {
                deliveryWindowEditorController.Dispose();
                deliveryWindowEditorController = null;
            }

            if (pickupItemsViewController != null)
            {
                pickupItemsViewController.Dispose();
                pickupItemsViewController = null;
            }

            if (departWarehouseController != null)
            {
                departWarehouseController.Dispose();
                departWarehouseController = null;
            }

            if (signatureViewController != null)
            {
                signatureViewController.Dispose();
                signatureViewController = null;
            }

            if (endOfDayViewController != null)
            {
                endOfDayViewController.Dispose();
                endOfDayViewController = null;
            }

            if (transferDocketsViewController != null)
            {
                transferDocketsViewController.Dispose();
                transferDocketsViewController = null;
            }

            if (unableToLoadDocketViewController != null)
            {
                unableToLoadDocketViewController.Dispose();
                unableToLoadDocketViewController = null;
            }

            if (confirmPaymentViewController != null)
            {
                confirmPaymentViewController.Dispose();
                confirmPaymentViewController = null;
            }

            if (collectPaymentViewController != null)
            {
                collectPaymentViewController.Dispose();
                collectPaymentViewController = null;
            }

            if (newLocationViewController != null)
            {
                newLocationViewController.Dispose();
                newLocationViewController = null;
            }
        }

        /// <summary>
        /// Returns a new controller on each call when caching is off. When caching is on, the first
        /// call builds it around the given RunSheetViewController, and later calls return that same
        /// instance unchanged. A different controller argument on a later call is therefore
        /// ignored.
        /// </summary>
        public static UIViewController GetNewLocationViewController(RunSheetViewController controller)
        {
            if (DontKeepViewsInMemory)
                return new NewLocationViewController(controller);

            if (newLocationViewController == null)
                newLocationViewController = new NewLocationViewController(controller);

            return newLocationViewController;
        }

        /// <summary>
        /// Uses the common pattern: a fresh instance when caching is off, otherwise one build, with
        /// LocationWithDockets and Locations overwritten on each reuse so the screen gets the
        /// latest location and list.
        /// </summary>
        public static ConfirmPaymentViewController GetConfirmPaymentViewController(LocationWithDockets locationWithDockets, List<LocationWithDockets> locations)
        {
            if (DontKeepViewsInMemory)
                return new ConfirmPaymentViewController(locationWithDockets, locations);

            if (confirmPaymentViewController == null)
                confirmPaymentViewController = new ConfirmPaymentViewController(locationWithDockets, locations);
            else
            {
                confirmPaymentViewController.LocationWithDockets = locationWithDockets;
                confirmPaymentViewController.Locations = locations;
            }

            return confirmPaymentViewController;
        }

        /// <summary>
        /// payment defaults to null, and on reuse the Payment property is always assigned. A call
        /// that omits payment therefore clears the value left by the previous call. For example,
        /// calling first with dockets D and payment P, then with dockets E only, leaves Dockets as
        /// E and Payment as null, not P.
        /// </summary>
        public static CollectPaymentViewController GetCollectPaymentViewController(List<Docket> dockets, Payment payment = null)
        {
            if (DontKeepViewsInMemory)
                return new CollectPaymentViewController(dockets, payment);

            if (collectPaymentViewController == null)
                collectPaymentViewController = new CollectPaymentViewController(dockets, payment);
            else
            {
                collectPaymentViewController.Dockets = dockets;
                collectPaymentViewController.Payment = payment;
            }

            return collectPaymentViewController;
        }

        /// <summary>
        /// A new instance receives the status through its constructor; a reused one has it written
        /// to FinalStatus. The run sheet list is replaced on reuse in the same way.
        /// </summary>
        public static UnableToUnLoadLocationViewController GetUnableToUnloadLocationViewController(LocationWithDockets location, LOCATION_STATUS status, List<LocationWithDockets> runSheetLocations)
        {
            if (DontKeepViewsInMemory)
                return new UnableToUnLoadLocationViewController(location, status, runSheetLocations);

            if (unableToUnLoadLocationViewController == null)
                unableToUnLoadLocationViewController = new UnableToUnLoadLocationViewController(location, status, runSheetLocations);
            else
            {
                unableToUnLoadLocationViewController.Location = location;
                unableToUnLoadLocationViewController.FinalStatus = status;
                unableToUnLoadLocationViewController.RunSheetLocations = runSheetLocations;
            }

            return unableToUnLoadLocationViewController;
        }

        /// <summary>
        /// On reuse the completion delegate is replaced, so only the action passed by the most
        /// recent caller stays attached to the shared controller.
        /// </summary>
        public static UnableToLoadDocketViewController GetUnableToLoadDocketViewController(Docket docket, Action completeAction)
        {
            if (DontKeepViewsInMemory)
                return new UnableToLoadDocketViewController(docket, completeAction);

            if (unableToLoadDocketViewController == null)
                unableToLoadDocketViewController = new UnableToLoadDocketViewController(docket, completeAction);
            else
            {
                unableToLoadDocketViewController.Docket = docket;
                unableToLoadDocketViewController.CompleteAction = completeAction;
            }

            return unableToLoadDocketViewController;
        }

        /// <summary>
        /// Takes no arguments, so with caching on a reused instance is returned exactly as its
        /// previous use left it, with nothing reset here.
        /// </summary>
        public static EndOfDayViewController GetEndOfDayViewController()
        {
            if (DontKeepViewsInMemory)
                return new EndOfDayViewController();

            if (endOfDayViewController == null)
                endOfDayViewController = new EndOfDayViewController();

            return endOfDayViewController;
        }

        /// <summary>
        /// Like the end-of-day getter, it has no arguments to reapply, so a cached signature
        /// controller is returned as it stands.
        /// </summary>
        public static SignatureViewController GetSignatureController()
        {
            if (DontKeepViewsInMemory)
                return new SignatureViewController();

            if (signatureViewController == null)
                signatureViewController = new SignatureViewController();

            return signatureViewController;
        }

        /// <summary>
        /// The declared return type is UIViewController even though the object is a
        /// DepartWarehouseViewController, so callers that need its properties must cast. On reuse,
        /// both the location list and the warehouse are replaced.
        /// </summary>
        public static UIViewController GetDepartWarehouseController(LocationWithDockets warehouse, List<LocationWithDockets> locationsWithDockets)
        {
            if (DontKeepViewsInMemory)
                return new DepartWarehouseViewController(warehouse, locationsWithDockets);

            if (departWarehouseController == null)
                departWarehouseController = new DepartWarehouseViewController(warehouse, locationsWithDockets);
            else
            {
                departWarehouseController.Locations = locationsWithDockets;
                departWarehouseController.Warehouse = warehouse;
            }

            return departWarehouseController;
        }

        /// <summary>
        /// On reuse, only the Item property is swapped to the new argument.
        /// </summary>
        public static UIViewController GetUnableToUnloadItemsViewController(Item item)
        {
            if (DontKeepViewsInMemory)
                return new UnableToUnloadItemsViewController(item);

            if (unableToUnloadItemsViewController == null)
                unableToUnloadItemsViewController = new UnableToUnloadItemsViewController(item);
            else
                unableToUnloadItemsViewController.Item = item;

            return unableToUnloadItemsViewController;
        }

        /// <summary>
        /// Does not check DontKeepViewsInMemory. Each call constructs a new
        /// PickupItemsViewController and overwrites the static slot with it, so CLearAllViews later
        /// disposes only the most recent one.
        /// </summary>
        public static SlideMenuController GetPickupItemsViewController(LocationWithDockets location)
        {
            pickupItemsViewController = new PickupItemsViewController(location);

            // The same content controller is passed to the menu and as the SlideMenuController's
            // second argument, which pairs the menu with its screen.
            return new SlideMenuController(new Menus.PickupItemsMenuViewController(UITableViewStyle.Grouped, pickupItemsViewController, location), pickupItemsViewController);
        }

        /// <summary>
        /// In the cached mode, the stored login controller is not one of the slots CLearAllViews
        /// releases.
        /// </summary>
        public static LoginViewController GetLoginViewController()
        {
            if (DontKeepViewsInMemory)
                return new LoginViewController();

            if (loginViewController == null)
                loginViewController = new LoginViewController();

            return loginViewController;
        }

        /// <summary>
        /// Returns the details screen wrapped in a slide menu. With caching on, only the content
        /// controller is stored; the menu and the SlideMenuController are rebuilt on every call and
        /// given the current arguments directly.
        /// </summary>
        public static UIViewController GetLocationDetailsController(LocationWithDockets locationWithDockets, List<LocationWithDockets> runsheetLocations)
        {
            if (DontKeepViewsInMemory)
            {
                // This local variable shadows the static field with the same name, so the
                // non-cached path leaves the cache slot empty.
                LocationDetailsViewController locationDetailsController = new LocationDetailsViewController(locationWithDockets, runsheetLocations);

                return new SlideMenuController(new Menus.LocationDetailsMenuViewController(UITableViewStyle.Grouped, locationDetailsController, locationWithDockets, runsheetLocations), locationDetailsController);
            }

            if (locationDetailsController == null)
                locationDetailsController = new LocationDetailsViewController(locationWithDockets, runsheetLocations);
            else
            {
                locationDetailsController.LocationWithDockets = locationWithDockets;
                locationDetailsController.RunsheetLocations = runsheetLocations;
            }

            // Example: calling first with location A and then with location B reuses one
            // LocationDetailsViewController, whose LocationWithDockets becomes B. Each call still
            // gets its own menu and wrapper, both built with B.
            return new SlideMenuController(new Menus.LocationDetailsMenuViewController(UITableViewStyle.Grouped, locationDetailsController, locationWithDockets, runsheetLocations), locationDetailsController);
        }

        /// <summary>
        /// docketsRemoved is a callback. On reuse it replaces the previous one, so the earlier
        /// caller's callback is no longer attached to the shared controller.
        /// </summary>
        public static UIViewController GetLocationWithDocketsDetailsController(LocationWithDockets location, Action<List<Docket>> docketsRemoved)
        {
            if (DontKeepViewsInMemory)
                return new LocationWithDocketsDetailsViewController(location, docketsRemoved);

            if (locationWithDocketsController == null)
                locationWithDocketsController = new LocationWithDocketsDetailsViewController(location, docketsRemoved);
            else
            {
                locationWithDocketsController.LocationWithDockets = location;
                locationWithDocketsController.DocketsRemoved = docketsRemoved;
            }

            return locationWithDocketsController;
        }

        /// <summary>
        /// On reuse, only LocationWithDockets is reassigned.
        /// </summary>
        public static UIViewController GetDeliveryWindowEditorController(LocationWithDockets location)
        {
            if (DontKeepViewsInMemory)
                return new DeliveryWindowEditorViewController(location);

            if (deliveryWindowEditorController == null)
                deliveryWindowEditorController = new DeliveryWindowEditorViewController(location);
            else
                deliveryWindowEditorController.LocationWithDockets = location;

            return deliveryWindowEditorController;
        }

        /// <summary>
        /// On reuse, only the RunSheet property is replaced with the new argument.
        /// </summary>
        public static UIViewController GetDeliveryWindowController(RunSheet runsheet)
        {
            if (DontKeepViewsInMemory)
                return new DeliveryWindowViewController(runsheet);

            if (deliveryWindowController == null)
                deliveryWindowController = new DeliveryWindowViewController(runsheet);
            else
                deliveryWindowController.RunSheet = runsheet;

            return deliveryWindowController;
        }

        /// <summary>
        /// On reuse, only Item is reassigned.
        /// </summary>
        public static UIViewController GetItemDetailsController(Item item)
        {
            if (DontKeepViewsInMemory)
                return new ItemDetailsController(item);

            if (itemDetailsController == null)
                itemDetailsController = new ItemDetailsController(item);
            else
                itemDetailsController.Item = item;

            return itemDetailsController;
        }

        /// <summary>
        /// The returned controller has its concrete type, unlike some getters here. On reuse, only
        /// Item is reassigned.
        /// </summary>
        public static UnableToLoadItemViewController GetUnableToLoadItemController(Item item)
        {
            if (DontKeepViewsInMemory)
                return new UnableToLoadItemViewController(item);

            if (unableToLoadItemController == null)
                unableToLoadItemController = new UnableToLoadItemViewController(item);
            else
                unableToLoadItemController.Item = item;

            return unableToLoadItemController;
        }

        /// <summary>
        /// Does not check the switch. It always constructs a new controller and does not store it.
        /// </summary>
        public static ManualRecordLoadItemViewController GetManualRecordLoadItemController(Item item)
        {
            return new ManualRecordLoadItemViewController(item);
        }

        /// <summary>
        /// Like the load version, this always returns a new controller and leaves the matching
        /// static slot alone.
        /// </summary>
        public static ManualRecordUnloadItemViewController GetManualRecordUnloadItemController(Item item)
        {
            return new ManualRecordUnloadItemViewController(item);
        }

        /// <summary>
        /// On reuse, only the Docket property is reassigned.
        /// </summary>
        public static DocketDetailsViewController GetDocketDetailsController(Docket docket)
        {
            if (DontKeepViewsInMemory)
                return new DocketDetailsViewController(docket);

            if (docketDetailsController == null)
                docketDetailsController = new DocketDetailsViewController(docket);
            else
                docketDetailsController.Docket = docket;

            return docketDetailsController;
        }

        /// <summary>
        /// On reuse, three properties are set. The locations list goes to the property named
        /// LocationWithDockets, and the capitalised LoadingLocation parameter goes to the property
        /// of the same name.
        /// </summary>
        public static UIViewController GetLoadLocationsItemsController(RunSheet runSheet, List<LocationWithDockets> locations, LocationWithDockets LoadingLocation)
        {
            if (DontKeepViewsInMemory)
            {
                // This local shadows the static field, so the non-cached path does not fill the
                // cache.
                LoadLocationsItemsViewController loadLocationsItemsController = new LoadLocationsItemsViewController(runSheet, locations, LoadingLocation);

                return new SlideMenuController(new Menus.LoadLocationItemsMenuViewController(UITableViewStyle.Grouped, loadLocationsItemsController), loadLocationsItemsController);
            }

            if (loadLocationsItemsController == null)
                loadLocationsItemsController = new LoadLocationsItemsViewController(runSheet, locations, LoadingLocation);
            else
            {
                loadLocationsItemsController.RunSheet = runSheet;
                loadLocationsItemsController.LoadingLocation = LoadingLocation;
                loadLocationsItemsController.LocationWithDockets = locations;
            }

            // The menu receives only the content controller, not the run sheet or the locations.
            return new SlideMenuController(new Menus.LoadLocationItemsMenuViewController(UITableViewStyle.Grouped, loadLocationsItemsController), loadLocationsItemsController);
        }

        /// <summary>
        /// Always constructs a new controller. There is no cache slot for this screen in this
        /// class, so CLearAllViews has nothing to release for it.
        /// </summary>
        public static LoadDocketsViewController GetLoadDocketsController(RunSheet runSheet, List<LocationWithDockets> locations, LocationWithDockets LoadingLocation, Action<List<Docket>> DocketsRemovedAction)
        {
            return new LoadDocketsViewController(runSheet, locations, LoadingLocation, DocketsRemovedAction);
        }

        /// <summary>
        /// Wraps the unload screen in a slide menu whose menu controller receives both the content
        /// controller and the location.
        /// </summary>
        public static UIViewController GetUnloadLocationItemsViewController(LocationWithDockets locationWithDockets)
        {
            if (DontKeepViewsInMemory)
            {
                // This local shadows the static field, so the cache slot stays untouched when
                // caching is off.
                UnloadLocationItemsViewController unloadLocationItemsViewController = new UnloadLocationItemsViewController(locationWithDockets);

                return new SlideMenuController(new Menus.UnloadLocationItemsMenuViewController(UITableViewStyle.Grouped, unloadLocationItemsViewController, locationWithDockets), unloadLocationItemsViewController);
            }

            if (unloadLocationItemsViewController == null)
                unloadLocationItemsViewController = new UnloadLocationItemsViewController(locationWithDockets);
            else
                unloadLocationItemsViewController.LocationWithDockets = locationWithDockets;

            return new SlideMenuController(new Menus.UnloadLocationItemsMenuViewController(UITableViewStyle.Grouped, unloadLocationItemsViewController, locationWithDockets), unloadLocationItemsViewController);
        }

        /// <summary>
        /// On reuse, the new message is written to the lower-case message member.
        /// </summary>
        public static MessageDetailsController GetMessageDetailsController(Message message)
        {
            if (DontKeepViewsInMemory)
                return new MessageDetailsController(message);

            if (messageDetailsController == null)
                messageDetailsController = new MessageDetailsController(message);
            else
                messageDetailsController.message = message;

            return messageDetailsController;
        }

        /// <summary>
        /// On reuse, both the location and the run sheet list are replaced. The list goes to
        /// RunSheetLocations.
        /// </summary>
        public static ArriveLocationWithDocketsViewController GetArriveLocationWithDocketsController(LocationWithDockets locationWithDockets, List<LocationWithDockets> locations)
        {
            if (DontKeepViewsInMemory)
                return new ArriveLocationWithDocketsViewController(locationWithDockets, locations);

            if (arriveLocationWithDocketsViewController == null)
                arriveLocationWithDocketsViewController = new ArriveLocationWithDocketsViewController(locationWithDockets, locations);
            else
            {
                arriveLocationWithDocketsViewController.LocationWithDockets = locationWithDockets;
                arriveLocationWithDocketsViewController.RunSheetLocations = locations;
            }

            return arriveLocationWithDocketsViewController;
        }

        /// <summary>
        /// Here the menu takes the location before the content controller, whereas the location
        /// details menu takes the controller first.
        /// </summary>
        public static UIViewController GetArriveLocationController(LocationWithDockets locationWithDockets, List<LocationWithDockets> locations)
        {
            if (DontKeepViewsInMemory)
            {
                // This local shadows the static field, so this path never stores the controller.
                ArriveLocationController arriveLocationController = new ArriveLocationController(locationWithDockets, locations);

                return new SlideMenuController(new Menus.ArriveLocationMenuViewController(UITableViewStyle.Grouped, locationWithDockets, arriveLocationController), arriveLocationController);
            }

            if (arriveLocationController == null)
                arriveLocationController = new ArriveLocationController(locationWithDockets, locations);
            else
            {
                arriveLocationController.LocationWithDockets = locationWithDockets;
                arriveLocationController.RunSheetLocations = locations;
            }

            return new SlideMenuController(new Menus.ArriveLocationMenuViewController(UITableViewStyle.Grouped, locationWithDockets, arriveLocationController), arriveLocationController);
        }

        /// <summary>
        /// checkPickups goes to the constructor on the first build and to CheckPickups on reuse, so
        /// a cached controller reflects the latest call's flag. The location is written to the
        /// property Location, not LocationWithDockets as in the arrive getters.
        /// </summary>
        public static UIViewController GetDepartLocationController(LocationWithDockets locationWithDockets, List<LocationWithDockets> locations, bool checkPickups)
        {
            if (DontKeepViewsInMemory)
            {
                // This local shadows the static field of the same name, so the cache slot stays
                // empty in this mode.
                DepartLocationController departLocationController = new DepartLocationController(locationWithDockets, locations, checkPickups);

                return new SlideMenuController(new Menus.DepartLocationMenuViewController(UITableViewStyle.Grouped, departLocationController), departLocationController);
            }

            if (departLocationController == null)
                departLocationController = new DepartLocationController(locationWithDockets, locations, checkPickups);
            else
            {
                departLocationController.Location = locationWithDockets;
                departLocationController.RunSheetLocations = locations;
                departLocationController.CheckPickups = checkPickups;
            }

            // The depart menu receives only the content controller, not the location or the list.
            return new SlideMenuController(new Menus.DepartLocationMenuViewController(UITableViewStyle.Grouped, departLocationController), departLocationController);
        }
    }
}
