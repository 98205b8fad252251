/*
 * Checks that keys are looked up in the shipped English file, with one numeric entry read back as
 * an int, and that a lookup that finds nothing returns its input unchanged.
 */
using CalvoDor2.Controls.Helpers;
using Xunit;

namespace CalvoDor2.Tests.Controls
{
    public class TranslationHelperTests
    {
        [Fact]
        public void KeysAreReadFromTheShippedEnglishFile()
        {
            Assert.Equal("OK", TranslationHelper.Translate("lang_common.btn_ok"));
            Assert.Equal("Multiple choice", TranslationHelper.Translate("lang_activity_common.lbl_mc"));
            Assert.Equal(3, TranslationHelper.TranslateToInt("lang_common.choice_3"));
        }

        [Fact]
        public void UnknownKeyComesBackAsItIs()
        {
            // Free text, a missing key in a known section and a bare section name all miss the
            // lookup.
            Assert.Equal("Failed to download template", TranslationHelper.Translate("Failed to download template"));
            Assert.Equal("lang_common.no_such_key", TranslationHelper.Translate("lang_common.no_such_key"));
            Assert.Equal("lang_common", TranslationHelper.Translate("lang_common"));
        }
    }
}
