/*
 * Static helpers for downloaded media: formatting byte counts, reading a remote size from the
 * Content-Length header, downloading a URL to a GUID-named file with progress reports, and
 * deleting downloaded files along with their IMediaDataService records. DownloadAsync returns the
 * full path on success. On any exception, cancellation included, it deletes the partial file and
 * returns null.
 */
using System;
using System.Net;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using Android.Util;
using System.Linq;
using MvvmCross.Platform;
using AlarmClock.MVVM.Services;


namespace AlarmClock.Droid.Services
{
	public static class DownloadService
	{
		public const int BufferSize = 4096;

		static readonly string[] SizeSuffixes = { "bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

		public static string SizeSuffix(this long value)
		{
			// Negative values are formatted as their magnitude with a leading minus sign.
			if (value < 0) { return "-" + SizeSuffix(-value); }

			int i = 0;
			decimal dValue = (decimal)value;
			// Divides by 1024 while the rounded quotient is still at least 1. For example, 1536
			// becomes "1.5 KB", and 1000 also moves up because 1000/1024 rounds to 1, giving "1.0
			// KB".
			while (Math.Round(dValue / 1024) >= 1)
			{
				dValue /= 1024;
				i++;
			}
			// Zero never enters the loop and is shown in MB, as "0.0 MB".
			if (dValue == 0)
				i = 2;
			return string.Format("{0:n1} {1}", dValue, SizeSuffixes[i]);
		}


		public static void DeleteDownloadedFiles(string directoryName)
		{
			var media = Mvx.Resolve<IMediaDataService>();

			// Only records that are local and not from resources are considered. A record is
			// deleted only when its file exists in directoryName, so records whose file is already
			// gone are kept.
			var downloadedMediaFiles = media.GetAll().Where(m => m.IsLocal && !m.FromResource).ToList();
			foreach (var mediaFile in downloadedMediaFiles)
			{
				var mediaFilename = Path.Combine(directoryName, mediaFile.Filename);
				if (File.Exists(mediaFilename))
				{
					File.Delete(mediaFilename);
					media.Delete(mediaFile.Id);
				}
			}
		}

		/// <param name="url">The URL of the file to be downloaded.</param>
		public static async Task<long> RemoteFileSizeAsync(string url)
		{
			long totalBytes = 0;

			var webClient = new WebClient();

			try
			{
				// Opens the response only to read its headers. Any failure, including a missing or
				// non-numeric Content-Length, is swallowed and yields 0.
				using (var stream = await webClient.OpenReadTaskAsync(url))
				{
					totalBytes = Int64.Parse(webClient.ResponseHeaders[HttpResponseHeader.ContentLength]);
				}
			}
			catch (Exception)
			{
			}

			return totalBytes;
		}


		/// <summary>
		/// Downloads the asynchronous.
		/// </summary>
		/// <returns>The asynchronous.</returns>
		/// <param name="directoryName">Directory name.</param>
		/// <param name="progress">Progress.</param>
		/// <param name="url">URL.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		public static async Task<string> DownloadAsync(string directoryName, IProgress<DownloadBytesProgress> progress, string url, CancellationToken cancellationToken)
		{
			// A new GUID plus the extension of the URL path names the file, so repeated downloads
			// of one URL do not collide; for example, a path ending in song.mp3 gives
			// "<guid>.mp3".
			Guid id = System.Guid.NewGuid();
			string extension = string.Empty;
			
      Uri uri = new Uri(url);
			FileInfo fileInfo = new FileInfo(uri.AbsolutePath);
			string ext = fileInfo.Extension;

			if (!string.IsNullOrWhiteSpace(ext))
				extension = ext;

			var filename = Path.Combine(directoryName, id.ToString() + extension);

			int receivedBytes = 0;
			int totalBytes = 0;

			using var client = new WebClient();

			try
			{
				if (File.Exists(filename))
				{
					File.Delete(filename);
				}

				using var fileStream = File.OpenWrite(filename);
				using (var stream = await client.OpenReadTaskAsync(url))
				{
					var buffer = new byte[BufferSize];
					// TryParse leaves totalBytes at 0 when the header is missing, so progress
					// reports then carry a total of 0.
					int.TryParse(client.ResponseHeaders[HttpResponseHeader.ContentLength], out totalBytes);
					while (true)
					{
						// The token is checked only by ReadAsync. A cancellation lands in one of
						// the catch blocks below, which delete the partial file and return null.
						int bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
						if (bytesRead == 0)
						{
							await Task.Yield();
							break;
						}

						receivedBytes += bytesRead;
						fileStream.Write(buffer, 0, bytesRead);

						if (progress != null)
						{
							// Reports the URL rather than the local path as Filename, once per
							// read of up to BufferSize bytes.
							var args = new DownloadBytesProgress(url, receivedBytes, totalBytes);

							progress.Report(args);
						}
					}
				}

				fileStream.Flush();
				fileStream.Dispose();
			}
			catch (TaskCanceledException)
			{
				if (File.Exists(filename))
				{
					File.Delete(filename);
				}
				// A null result tells the caller the download did not complete.
				filename = null;
			}
			catch (Exception)
			{
				if (File.Exists(filename))
				{
					File.Delete(filename);
				}
				filename = null;
			}
			return filename;
		}
	}
}
