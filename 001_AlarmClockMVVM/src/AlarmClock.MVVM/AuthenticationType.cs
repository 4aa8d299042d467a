/*
 * Sign-in kinds, with Mobile as the only member.
 */
namespace AlarmClock.MVVM
{
    public enum AuthenticationType
    {
        Mobile
    }
}
