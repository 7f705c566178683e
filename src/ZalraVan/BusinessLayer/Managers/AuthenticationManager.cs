using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using au.com.pelreza.mobile.runsheetmanagement;
using au.com.pelreza.mobile.securitymanagement;
using Mivoza.Runtime.Logging;
using ZalraVan.DataAccessLayer;
using ZalraVan.Services;

namespace ZalraVan.BusinessLayer.Managers
{
    // The driver's session: logs on through the security service, keeps each driver's last answer locally
    // (Authentications) so the driver can log on again while the server cannot be reached.
    public static class AuthenticationManager
    {
        public const string ADMIN_USER_NAME = "admin";
        private const int LOGOFF_RETRY_SECONDS = 10;

        public static Authentication Current { get; set; }

        // Throws when the server cannot be reached (the caller then tries LogonLocally).
        public static Authentication Logon(string driverName, string password, string vehicle)
        {
            var token = new Authentication { Username = driverName, Password = password, VehicleName = vehicle };
            var answer = new HessianSecurityWrapper().LoginAndRegister(ZalraVan.Settings.IOS.Settings.DeviceID, ZalraVan.Settings.IOS.Settings.DeviceIP, token);
            if (answer != null && answer.IsAuthenticated)
            {
                // Several stored records can share a username (Find takes the newest). The answer
                // takes that record's id, or 0 when this driver has no stored record on this
                // device.
                var stored = Find(driverName);
                answer.AuthenticationId = stored != null ? stored.AuthenticationId : 0;
                answer.Username = driverName;
                // The stored record keeps the password the driver typed, so LogonLocally and
                // AuthenticateLocally can compare against it later.
                answer.Password = password;
                answer.VehicleName = vehicle;
                answer.LastTimeUsed = DateTime.Now;
                AuthenticationRepository.Save(answer);
                Current = answer;
            }
            return answer;
        }

        public static Authentication LogonLocally(string driverName, string password, string vehicle)
        {
            var stored = Find(driverName);
            // Only a record that has a DriverGUID and the same password is accepted. Otherwise an
            // unauthenticated Authentication with Error is returned, nothing is saved and Current
            // is left as it was.
            if (stored == null || stored.DriverGUID == null || stored.Password != password)
                return new Authentication { Username = driverName, VehicleName = vehicle, Error = "The server cannot be reached and " + driverName + " has not logged on to this device with this password before." };
            stored.VehicleName = vehicle;
            stored.IsAuthenticated = true;
            stored.IsActive = true;
            stored.Error = null;
            stored.LastTimeUsed = DateTime.Now;
            AuthenticationRepository.Save(stored);
            Current = stored;
            return stored;
        }

        /// <summary>
        /// Checks only the password on the newest record. Unlike LogonLocally, it needs no
        /// DriverGUID and changes nothing.
        /// </summary>
        public static bool AuthenticateLocally(string username, string password)
        {
            var stored = Find(username);
            return stored != null && stored.Password == password;
        }

        // The last session of the user that was not logged off (for resuming), or null.
        public static Authentication FindLast(string lastUser)
        {
            var stored = Find(lastUser);
            // LogoffAsync clears IsAuthenticated, so a session that was logged off is never
            // resumed.
            return stored != null && stored.IsAuthenticated ? stored : null;
        }

        // Ends the session now and logs off on the server in the background, retrying for up to delaySeconds
        // (through XCS it queues behind the run's updates).
        public static void LogoffAsync(int delaySeconds, string runSheetGuid)
        {
            // Captured once, so the background loop logs off this session even if Current is
            // replaced meanwhile.
            var auth = Current;
            if (auth == null)
                return;
            // The local record is marked logged off before any server call, so the device stays
            // logged off even when every server attempt fails.
            auth.IsAuthenticated = false;
            auth.IsActive = false;
            AuthenticationRepository.Save(auth);
            // The deadline is fixed before the first attempt and retries come every
            // LOGOFF_RETRY_SECONDS. With delaySeconds 30 and quick calls, that gives about four
            // attempts (near 0, 10, 20 and 30 s). With 0 or less there is one attempt.
            var giveUpAt = DateTime.Now.AddSeconds(delaySeconds);
            Task.Run(() =>
            {
                while (true)
                {
                    try
                    {
                        var service = new HessianSecurityWrapper { CurrentAction = ServiceCommand.EnqueueWith(runSheetGuid) };
                        service.LogoffAndDeRegister(ZalraVan.Settings.IOS.Settings.DeviceID, ZalraVan.Settings.IOS.Settings.DeviceIP, auth);
                        Log.LogInfo("Logged off " + auth.Username + " from the server.");
                        return;
                    }
                    catch (Exception e)
                    {
                        if (DateTime.Now > giveUpAt)
                        {
                            Log.LogErrorStr("Failed to log off " + auth.Username + " from the server", e);
                            return;
                        }
                        Log.LogWarn("Log off failed - retrying", e);
                        Thread.Sleep(LOGOFF_RETRY_SECONDS * 1000);
                    }
                }
            });
        }

        // The local administrator (admin screens, email logs), with the device account's password.
        public static void CreateAdminUser()
        {
            // Created only once, so an existing admin record keeps its password if the device
            // account's password changes later.
            if (Find(ADMIN_USER_NAME) != null)
                return;
            AuthenticationRepository.Save(new Authentication { Username = ADMIN_USER_NAME, Password = ZalraVan.Settings.IOS.Settings.Password, LastTimeUsed = DateTime.Now });
        }

        // Keeps the session, with the XCS queue of the run, before the run's last updates go.
        public static void SaveAuthenticationQueueData(RunSheet runSheet)
        {
            if (Current == null || runSheet == null)
                return;
            // The queue name goes on the session record and into settings, and the run's GUID is
            // kept as the last run sheet queue.
            Current.Queue = HessianXcsWrapper.GetFullQueueName(runSheet.Guid);
            Current.LastTimeUsed = DateTime.Now;
            AuthenticationRepository.Save(Current);
            ZalraVan.Settings.IOS.Settings.AuthenticationQueue = Current.Queue;
            ZalraVan.Settings.IOS.Settings.LastRunSheetXcsQueue = runSheet.Guid;
        }

        private static Authentication Find(string username)
        {
            // The most recently used record wins. Null when the username has no records.
            return AuthenticationRepository.FindByUsername(username).OrderByDescending(a => a.LastTimeUsed).FirstOrDefault();
        }
    }
}
