/*
 * Checks the image that ActivityManager.Instance picks for an activity. GetImage returns a WPF
 * pack URI under the Controls assembly's Resources folder, chosen from the activity type, whether
 * the activity has an id, the locked and quiz flags, and the manager's in-progress flag.
 * GetImageFullPath returns a path on disk that must exist. Both tests share the one instance, so a
 * test undoes any state it sets.
 */
using System.IO;
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Core.Model;
using Xunit;

namespace CalvoDor2.Tests.Controls
{
    public class ActivityManagerTests
    {
        private const string Pack = "pack://application:,,,/CalvoDor2.Controls;component/Resources/";

        [Theory]
        [InlineData(ActivityType.MultipleChoice, null, false, false, false, "mc_blue.png")]
        [InlineData(ActivityType.MultipleChoice, null, false, true, false, "mc_blue_comp.png")]
        [InlineData(ActivityType.MultipleChoice, "run-1", false, true, true, "mc_green_comp_disabled.png")]
        [InlineData(ActivityType.WordCloud, "run-1", true, false, true, "wc_locked.png")]
        [InlineData(ActivityType.FillinBlanks, "run-1", false, false, false, "fb_green.png")]
        public void ShowImageFollowsTypeAndState(ActivityType type, string activityId, bool isLocked, bool isQuizMode, bool inProgress, string image)
        {
            var manager = ActivityManager.Instance;
            manager.IsActivityInProgress = inProgress;
            try
            {
                Assert.Equal(Pack + image, manager.GetImage(type, activityId, isLocked, isQuizMode));
            }
            finally
            {
                // Reset is called even when the assertion throws, so the in-progress flag set
                // above is not left on the shared instance for later tests.
                manager.Reset();
            }
        }

        [Fact]
        public void EditImageIsAShippedFile()
        {
            var path = ActivityManager.Instance.GetImageFullPath(ActivityType.ShortAnswers, "run-1", false, false);

            Assert.Equal("sa_green_edit.png", Path.GetFileName(path));
            Assert.True(File.Exists(path));
            // A Quiz with no id is expected to have no edit image, so null comes back instead of a
            // path.
            Assert.Null(ActivityManager.Instance.GetImageFullPath(ActivityType.Quiz, null, false, false));
        }
    }
}
