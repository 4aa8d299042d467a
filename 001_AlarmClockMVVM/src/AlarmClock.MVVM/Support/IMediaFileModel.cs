namespace AlarmClock.MVVM.Support
{
    /// <summary>
    /// What an item of the media picker's audio list (AudioFileModel) and video grid (VideoFileModel) has.
    /// </summary>
    public interface IMediaFileModel
    {
        string Title { get; set; }
        string FileName { get; set; }
        string MobileFileName { get; set; }
        /// <summary>
        /// Category, IsRandom, IsRContent and IsForEveryone are read-only through this interface.
        /// Both implementations also have setters, reachable only through the concrete types.
        /// </summary>
        string Category { get; }
        int MediaId { get; set; }
        int RemoteMediaId { get; set; }
        int DownloadedId { get; set; }
        bool IsLocal { get; set; }
        bool IsSelected { get; set; }
        bool IsRandom { get; }
        bool IsRContent { get; }
        bool IsForEveryone { get; }
    }
}
