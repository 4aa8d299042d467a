// Replaces the MvvmCross 4 File plugin (MvvmCross.Plugins.File): the app injects the store and calls none of its members,
// so it only knows its folder.
namespace MvvmCross.Plugins.File
{
    public interface IMvxFileStore
    {
    }

    public class MvxFileStore : IMvxFileStore
    {
        /// <summary>
        /// Offers none of the plugin's file operations.
        /// </summary>
        private readonly string _folder;

        public MvxFileStore(string folder)
        {
            _folder = folder;
        }
    }
}
