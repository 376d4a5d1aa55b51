using LorreLor.Installation;

namespace VCIConfig
{
    internal static class AppLocker
    {
        /// <summary>
        /// Tries to take the named lock that keeps VocomConfigurator to one instance.
        /// </summary>
        /// <returns>True if the new semaphore was created, otherwise false.</returns>
        public static bool TryLock()
        {
            // Passing null leaves the lock settings to VocomConfigurator.
            return VocomConfigurator.TryLock(null);
        }

        /// <summary>
        /// Sends a message notifying VocomConfigurator to show itself to the user. Should a user attempt to start a second instance of VocomConfigurator this message is used to notify the first of this attempt.
        /// </summary>
        /// <returns>True if the message was successfully sent.</returns>
        public static bool Show()
        {
            // Meant for a second instance after TryLock returns false.
            return VocomConfigurator.Show(null);
        }
    }
}
