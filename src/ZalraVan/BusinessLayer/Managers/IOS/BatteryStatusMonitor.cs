/*
 * A lazily created single instance that turns on battery monitoring and re-raises UIKit's battery
 * level and state notifications as .NET events. Its properties read the current values straight
 * from UIDevice.
 */
using System;
using Foundation;
using UIKit;

namespace ZalraVan.BusinessLayer.Managers.IOS
{
    // Watches the device battery (UIDevice battery notifications) for the scanner charging rules.
    public class BatteryStatusMonitor
    {
        private static BatteryStatusMonitor instance;
        private static readonly object instanceLock = new object();

        public event EventHandler BatteryLevelChanged;
        public event EventHandler BatteryStateChanged;

        private BatteryStatusMonitor()
        {
            // Without this, UIKit reports the level as -1 and the state as unknown, and posts no
            // battery notifications.
            UIDevice.CurrentDevice.BatteryMonitoringEnabled = true;
            NSNotificationCenter.DefaultCenter.AddObserver(UIDevice.BatteryLevelDidChangeNotification, n => BatteryLevelChanged?.Invoke(this, EventArgs.Empty));
            NSNotificationCenter.DefaultCenter.AddObserver(UIDevice.BatteryStateDidChangeNotification, n => BatteryStateChanged?.Invoke(this, EventArgs.Empty));
        }

        public static BatteryStatusMonitor Instance()
        {
            // The lock stops two threads from each building a monitor and registering the
            // observers twice.
            lock (instanceLock)
            {
                if (instance == null)
                    instance = new BatteryStatusMonitor();
                return instance;
            }
        }

        // 0 (empty) to 1 (full).
        public float BatteryLevel
        {
            get { return UIDevice.CurrentDevice.BatteryLevel; }
        }

        public UIDeviceBatteryState BatteryState
        {
            get { return UIDevice.CurrentDevice.BatteryState; }
        }
    }
}
