/*
 * SQLite row recording whether the intro movie has been played.
 */
using SQLite;

namespace AlarmClock.MVVM.Services
{
    public class IntroMovie
    {
        [AutoIncrementAttribute]
        [PrimaryKeyAttribute]
        public int Id { get; set; }
        public bool IsPlayed { get; set; }
    }
}
