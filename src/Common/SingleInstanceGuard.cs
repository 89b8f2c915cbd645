using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using _Logger;

namespace RalmeTec.Common
{
    /// <summary>
    /// Guarantees that only one instance of the tool can run per workstation.
    /// A named mutex is created in the Global session namespace with an ACL that
    /// lets administrators and LocalSystem acquire it, so the check is shared
    /// across all user sessions (RDS).
    /// </summary>
    public sealed class SingleInstanceGuard : IDisposable
    {
        /// <summary>
        /// The Global prefix puts the name in the machine-wide namespace, so a second copy in any
        /// session sees the same object; renaming it lets two copies run side by side.
        /// </summary>
        private const string MutexName = @"Global\RalmeTec_SingleInstance";

        private Mutex _mutex;

        private SingleInstanceGuard(Mutex mutex)
        {
            _mutex = mutex;
        }

        /// <summary>
        /// Attempts to acquire the single instance mutex.
        /// Returns the guard instance when this is the first instance, or
        /// <c>null</c> when another instance already owns the mutex.
        /// Any unexpected failure fails open (returns a guard with a null mutex)
        /// so the tool never hangs or crashes because of the guard itself.
        /// </summary>
        public static SingleInstanceGuard TryAcquire()
        {
            Mutex mutex = null;

            try
            {
                bool createdNew;
                // Ownership is not requested at creation; WaitOne below decides ownership the same
                // way whether this call created the mutex or opened an existing one.
                mutex = new Mutex(false, MutexName, out createdNew, CreateMutexSecurity());

                bool acquired;
                try
                {
                    // A zero timeout polls without blocking, so a second instance returns at once
                    // instead of waiting for the first to exit.
                    acquired = mutex.WaitOne(TimeSpan.Zero, false);
                }
                catch (AbandonedMutexException)
                {
                    // A previous instance terminated without releasing the mutex
                    // (e.g. killed). We now own the mutex, so continue normally.
                    Logger.Write(LogLevel.Information, "Took over the single instance mutex abandoned by a previous instance.");
                    acquired = true;
                }

                if (acquired)
                {
                    return new SingleInstanceGuard(mutex);
                }

                // Another instance holds the mutex.
                Logger.Write(LogLevel.Information, "Another OSOT instance already owns the single instance mutex.");
                // Only this handle is closed; the mutex stays alive while the owning instance
                // holds its own handle.
                mutex.Dispose();
                return null;
            }
            catch (UnauthorizedAccessException ex)
            {
                // Mutex exists with an ACL that does not grant the current context
                // access. Treat it as a running instance (fail closed for duplicates).
                Logger.Write(LogLevel.Information, "Single instance mutex exists but is not accessible, treating it as another running instance. " + ex.Message);
                if (mutex != null) mutex.Dispose();
                return null;
            }
            catch (Exception ex)
            {
                // Fail open: never block the user from starting the tool because
                // of an unexpected error in the guard mechanism itself.
                Logger.Write(LogLevel.Error, string.Format("Failed to evaluate the single instance mutex, continuing without the guard. {0}", ex));
                if (mutex != null) mutex.Dispose();
                // A guard with a null mutex lets the caller tell "continue" apart from "another
                // instance is running" (null), and its Dispose does nothing.
                return new SingleInstanceGuard(null);
            }
        }

        /// <summary>
        /// Only Administrators and LocalSystem get rights, so a process running without either
        /// membership hits UnauthorizedAccessException and is treated as a duplicate.
        /// </summary>
        private static MutexSecurity CreateMutexSecurity()
        {
            var security = new MutexSecurity();
            security.AddAccessRule(new MutexAccessRule(
                new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null),
                MutexRights.FullControl,
                AccessControlType.Allow));
            security.AddAccessRule(new MutexAccessRule(
                new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
                MutexRights.FullControl,
                AccessControlType.Allow));
            return security;
        }

        public void Dispose()
        {
            // Also covers the fail-open guard and a second Dispose call, since the field is
            // cleared after the first release.
            if (_mutex == null) return;

            try
            {
                // ReleaseMutex must run on the thread that acquired the mutex, otherwise it throws
                // ApplicationException, which is logged and still followed by closing the handle.
                _mutex.ReleaseMutex();
            }
            catch (ApplicationException ex)
            {
                Logger.Write(LogLevel.Error, "Failed to release the single instance mutex. " + ex.Message);
            }
            finally
            {
                _mutex.Dispose();
                _mutex = null;
            }
        }
    }
}
