using System;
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

        [Fact]
        public void LanguageFollowsTheConfiguratorsSignal()
        {
            Registry.SetValue(User, "TortaLin Language", "en-US");
            Assert.Equal("Vocom GPRS SysTray App", LocalizationHelper.LanguageResources.AppName);

            using (var changed = new AutoResetEvent(false))
            using (var configurator = new EventWaitHandle(false, EventResetMode.AutoReset, Vocom2Static.ConfigAppLanguageChangedSystemEventName))
            {
                Action languageChanged = () => changed.Set();
                LocalizationHelper.LanguageChanged += languageChanged;
                try
                {
                    Vocom2Registry.TortaLinLanguage = "de-DE";
                    configurator.Set();
                    Assert.True(changed.WaitOne(5000));
                    Assert.Equal("de-DE", TortaLinLanguageResources.Culture.Name);
                    // Without German texts the neutral (English) ones are shown.
                    Assert.Equal("Exit", LocalizationHelper.LanguageResources.ContextMenu_Exit);

                    // An unknown language keeps the current one.
                    Vocom2Registry.TortaLinLanguage = "no-such-language";
                    configurator.Set();
                    Assert.True(changed.WaitOne(5000));
                    Assert.Equal("de-DE", TortaLinLanguageResources.Culture.Name);
                }
                finally
                {
                    LocalizationHelper.LanguageChanged -= languageChanged;
                }
            }
        }
    }
}
