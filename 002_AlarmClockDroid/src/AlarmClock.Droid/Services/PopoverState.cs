/*
 * Numbered popover states; listing order differs from their integer values.
 */
namespace AlarmClock.Droid.Services
{
	public enum PopoverState {

		InUseFromAlarm = 1,

		InUseFromInformation = 3,

		InUseFromInspireMe = 4,

		InUseFromIntro = 5,

		InUseFromNatureSound = 6,

		/// <summary>
		/// Zero is the default for any unassigned PopoverState, so that default equals
		/// InUseFromPowerNap, not NotWorking.
		/// </summary>
		InUseFromPowerNap = 0,

		InUseFromProgram = 7,

		InUseFromSnooze = 2,

		NotWorking = -1,
	}
}
