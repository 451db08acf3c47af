/*
 * Checks that SettingService lists its languages sorted by name and that setting CurrentItem to a
 * culture code selects the matching language.
 */
using System.Linq;
using FileRecovery.Controls;
using Xunit;

namespace FileRecovery.Tests
{
    public class LanguageTests
    {
        [Fact]
        public void LanguageListIsSortedByNameAndCurrentItemMatchesTheExactCode()
        {
            // A shared instance, so whatever CurrentItem this test sets stays set afterwards.
            var settings = SettingService.Instance;

            Assert.Equal(
                new[] { "Chinese", "English", "French", "German", "Japanese", "Korean", "Portuguese", "Russian", "Spanish", "Thai", "Vietnamese" },
                settings.LanguageList.Select(l => l.FieldName));

            settings.CurrentItem = "ja-JP";
            Assert.Equal("日本語", ((SettingService.LanguageModel)settings.CurrentItem).DisplayName);

            // An unknown code is expected to leave CurrentItem null rather than keep the earlier
            // ja-JP item.
            settings.CurrentItem = "xx-XX";
            Assert.Null(settings.CurrentItem);
        }
    }
}
