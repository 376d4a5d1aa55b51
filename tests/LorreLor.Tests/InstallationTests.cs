/*
 * Checks the single-instance guard and the device lock. Only the first TryLock for a name
 * succeeds, and Show only succeeds once that name is held. DeviceLock can be taken again by the
 * thread that holds it, while another thread blocks until the holder disposes it.
 */
using System;
using System.Threading.Tasks;
using LorreLor.Installation;
using Xunit;

namespace LorreLor.Tests
{
    public class InstallationTests
    {
        [Fact]
        public void OnlyTheFirstInstanceLocksAndTheOthersCanOnlyAskItToShow()
        {
            // A fresh GUID in the name keeps this lock apart from any other instance or test run.
            string name = "VOCOM II Configurator test " + Guid.NewGuid().ToString("N");
            Assert.False(VocomConfigurator.Show(name));
            Assert.True(VocomConfigurator.TryLock(name));
            Assert.False(VocomConfigurator.TryLock(name));
            Assert.True(VocomConfigurator.Show(name));
        }

        [Fact]
        public void DeviceLockIsReentrantForItsHolderAndMakesOthersWait()
        {
            var held = new DeviceLock();
            using (new DeviceLock())
            {
            }

            Task other = Task.Run(() =>
            {
                using (new DeviceLock())
                {
                }
            });
            // The 200 ms wait timing out shows the task is blocked by held; it finishes only after
            // the Dispose below.
            Assert.False(other.Wait(200));
            held.Dispose();
            Assert.True(other.Wait(5000));
        }
    }
}
