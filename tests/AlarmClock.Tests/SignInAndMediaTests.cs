/*
 * Runs two xUnit tests against the shared view models inside a CoreSetup scope, without any
 * Android views. The first test checks the order and wording of the login form's validation
 * messages. The second stores two R-rated local media items, then switches the stored PG rating
 * setting on and off and rebuilds the media picker each time to see whether R content appears in
 * its lists.
 */
using System.Linq;
using AlarmClock.MVVM;
using AlarmClock.MVVM.Services;
using AlarmClock.MVVM.ViewModels;
using MvvmCross.Platform;
using Xunit;

namespace AlarmClock.Tests
{
    public class SignInAndMediaTests
    {
        [Fact]
        public void LoginFormAsksForAValidEmailThenAPasswordOfSixCharacters()
        {
            using (new CoreSetup())
            {
                var login = CoreSetup.Construct<LoginViewModel>();

                // The password here is seven characters and so valid, which leaves the email
                // without a dotted domain as the only cause of the failure.
                login.EmailAddress = "someone@example";
                login.Password = "secret1";
                Assert.False(login.Validate());
                Assert.Equal("Please enter a valid email address", login.ErrorText);

                // The email is padded with spaces, yet the expected message is the password one,
                // so the email passes and the password is checked after it.
                login.EmailAddress = " someone@example.com ";
                // "short" has five characters, one below the minimum.
                login.Password = "short";
                Assert.False(login.Validate());
                Assert.Equal("Password should be at least 6 characters long", login.ErrorText);

                // "secret" has exactly six characters and passes, so the minimum of six is
                // inclusive.
                login.Password = "secret";
                Assert.True(login.Validate());
            }
        }

        [Fact]
        public void MediaListsShowRRatedMediaOnlyWhenAllowed()
        {
            using (new CoreSetup())
            {
                var media = Mvx.Resolve<IMediaDataService>();
                media.Insert(new Media { Filename = "r.mp4", Title = "Rated video", IsRRated = true, IsLocal = true, MediaTypeId = 1 });
                media.Insert(new Media { Filename = "r.mp3", Title = "Rated audio", IsRRated = true, IsLocal = true, IsAudio = true, MediaTypeId = 1 });
                var ratings = Mvx.Resolve<IPGRatingDataService>();

                // Both passes share one data store; the stored rating is changed before each pass.
                foreach (var allowed in new[] { true, false })
                {
                    var rating = ratings.Get();
                    rating.AllowRContent = allowed;
                    ratings.Update(rating);

                    // A new view model is built on each pass so that its lists come from the
                    // current rating and not from the previous pass.
                    var picker = CoreSetup.Construct<SettingsAudioVideoViewModel>();
                    picker.GetVideoFiles();
                    picker.GetAudioFiles();
                    picker.SetupActualLists();

                    Assert.Equal(allowed, picker.VideoFiles.Any(v => v.IsRContent));
                    Assert.Equal(allowed, picker.AudioFiles.Any(a => a.IsRContent));
                    // In both passes the video list keeps at least one entry that is neither
                    // random nor R content.
                    Assert.Contains(picker.VideoFiles, v => !v.IsRandom && !v.IsRContent);
                }
            }
        }
    }
}
