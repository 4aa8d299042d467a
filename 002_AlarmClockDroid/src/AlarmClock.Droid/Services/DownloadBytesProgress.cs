/*
 * Holds an immutable snapshot of one download's byte counts. PercentComplete is a fraction from 0
 * to 1, not a percentage, and a TotalBytes of 0 makes it NaN or infinity rather than throwing.
 */
namespace AlarmClock.Droid.Services
{
	/// <summary>
	/// Wrapper around percent complete and a status message.
	/// </summary>
	public class DownloadBytesProgress
	{
		public DownloadBytesProgress(string fileName, int bytesReceived, int totalBytes)
		{
			this.Filename = fileName;
			this.BytesReceived = bytesReceived;
			this.TotalBytes = totalBytes;
		}

		public int TotalBytes { get; private set; }

		public int BytesReceived { get; private set; }

		public float PercentComplete
		{
			get { return (float)BytesReceived / TotalBytes; }
		}

		public string Filename { get; private set; }

		public bool IsFinished
		{
			get { return BytesReceived == TotalBytes; }
		}
	}
}
