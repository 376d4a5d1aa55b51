/*
 * Checks that LocalizationHelper applies a language signalled through the named system event only
 * for a known culture. An unknown name still raises LanguageChanged but leaves
 * TortaLinLanguageResources.Culture as it was.
 */
using System;
using System.Globalization;
using System.Threading;
using LorreLor.Settings;
using Microsoft.Win32;
using TortaLin.LangResources;
using TortaLin.Utils;
using Tests.Common;
using Xunit;

namespace TortaLin.Tests
{
    public class LocalizationTests
    {
        const string User = @"HKEY_CURRENT_USER\SOFTWARE\TALRIRIX I+ME GmbH\VOCOM II";

        public LocalizationTests() => TestEnvironment.Init();

        // The language switch itself is TrayJobsTests.LanguageChangeSetsTheTextsAgain.
        [Fact]
        public void UnknownLanguageKeepsTheCurrentOne()
        {
            // The test starts from en-US, confirmed by the English Exit text, and keeps that
            // culture for the comparison at the end.
            Registry.SetValue(User, "TortaLin Language", "en-US");
            Assert.Equal("Exit", LocalizationHelper.LanguageResources.ContextMenu_Exit);
            CultureInfo current = TortaLinLanguageResources.Culture;

            using (var changed = new AutoResetEvent(false))
            using (var configurator = new EventWaitHandle(false, EventResetMode.AutoReset, Vocom2Static.ConfigAppLanguageChangedSystemEventName))
            {
                Action languageChanged = () => changed.Set();
                LocalizationHelper.LanguageChanged += languageChanged;
                try
                {
                    Vocom2Registry.TortaLinLanguage = "no-such-language";
                    configurator.Set();
                    // Waiting for LanguageChanged ensures the unknown name has been processed
                    // before the culture is compared.
                    Assert.True(changed.WaitOne(5000));
                    Assert.Equal(current, TortaLinLanguageResources.Culture);
                }
                finally
                {
                    // The handler is removed in finally so the static event keeps no handler into
                    // later tests.
                    LocalizationHelper.LanguageChanged -= languageChanged;
                }
            }
        }
    }
}
