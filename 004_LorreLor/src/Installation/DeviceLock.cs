using System;
using System.Threading;

namespace LorreLor.Installation
{
    /// <summary>
    /// Held while a program works on the adapters in a way another program must not cross (a
    /// dialog that pairs, resets or changes the preferred device); one named lock for the whole
    /// machine. The same thread may take it again; it is released on the thread that took it.
    /// </summary>
    public sealed class DeviceLock : IDisposable
    {
        private const string Name = @"Global\VOCOM II Device Lock";

        private readonly Mutex mutex;
        private bool isHeld;

        public DeviceLock()
        {
            mutex = new Mutex(false, Name);
            try
            {
                mutex.WaitOne();
            }
            catch (AbandonedMutexException)
            {
                // The last holder ended without releasing; the lock is ours all the same.
            }

            isHeld = true;
        }

        /// <summary>
        /// Whether another thread or program holds the lock now; asks without waiting.
        /// </summary>
        public static bool IsLocked
        {
            get
            {
                if (!Mutex.TryOpenExisting(Name, out Mutex mutex))
                {
                    return false;
                }

                using (mutex)
                {
                    try
                    {
                        if (!mutex.WaitOne(0))
                        {
                            return true;
                        }
                    }
                    catch (AbandonedMutexException)
                    {
                        // Taken over from a holder that ended; free all the same.
                    }

                    mutex.ReleaseMutex();
                    return false;
                }
            }
        }

        public void Dispose()
        {
            if (isHeld)
            {
                isHeld = false;
                mutex.ReleaseMutex();
            }

            mutex.Dispose();
        }
    }
}
