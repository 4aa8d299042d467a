/*
 * Empty interface, registered in App with LocationService behind it.
 */
namespace AlarmClock.MVVM.Services
{
    public interface ILocationService
    {
    }
}
