/*
 * Implementers get a visibility flag through IsVisible, which returns nothing.
 */
namespace AlarmClock.MVVM.ViewModels
{
    public interface IViewModelVisible
    {
        void IsVisible(bool isVisible);
    }
}
