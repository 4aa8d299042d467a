/*
 * Stores media entries in the shared SQLite file and fetches the remote content list over HTTP. On
 * construction the table is created; an empty table is then filled with a fixed catalogue of
 * bundled files, while a table that already has rows is patched so IsForEveryone is set. Local
 * queries and writes share one instance lock, and they turn database errors into a logged message
 * plus a fallback result. GetAllRemote instead holds Session.RemoteContentFetchLock, replaces
 * Session.RemoteContent with the server's list and then sets Session.RemoteContentReady.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using MvvmCross.Plugins.Sqlite;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Messenger;
using AlarmClock.MVVM.Support;
using SQLite;

namespace AlarmClock.MVVM.Services
{
    public class MediaDataService : IMediaDataService
    {
        private readonly SQLiteConnection _connection;
        /// <summary>
        /// Guards every local query and write; nested calls such as Delete(int) into Get, or
        /// ClearDownloads into GetAll and Delete, re-enter it on the thread that already holds it.
        /// </summary>
        private readonly object _lockObject = new object();

        public MediaDataService(IMvxSqliteConnectionFactory factory)
        {
            lock (_lockObject)
            {
                // Failures while opening, creating or seeding are logged and swallowed, so the
                // service object exists even when the database is unusable.
                try
                {
                    _connection = factory.GetConnection("fenvetroAlarm.sql", true);
                    _connection.CreateTable<Media>();

                    // Init runs while the constructor holds the lock, and each Count and Insert
                    // call it makes re-enters that lock.
                    Init();
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Chooses by row count: zero rows seeds the catalogue, and any other count runs the
        /// IsForEveryone patch, so the catalogue is written only once for each database.
        /// </summary>
        private void Init()
        {
            if (Count == 0)
            {
                SeedMediaData();
	  		} else {
				UpdateSeedMediaData();
            }
        }
        
        /// <summary>
        /// Writes 21 bundled rows in a fixed order. First come 15 rows with IsDefaultContent false
        /// (five Alarm, five Reminder, one Snooze and four Motivational), then six copies with
        /// IsDefaultContent true (two Alarm, two Reminder, one Snooze and one Motivational). Every
        /// row is local, FromResource and IsForEveryone. Ids auto-increment in insertion order.
        /// </summary>
        private void SeedMediaData()
        {
            // Filenames repeat across the catalogue, and Get(string) returns the first row the
            // query yields, so on a freshly seeded table Get("Alert.mp3") normally returns this
            // Alarm row rather than the Reminder or default copies.
            Insert(new Media
            {
                Category = "Loud",
                Filename = "Alert.mp3",
                FromResource = true,
                IsAudio = true,
                IsDefaultContent = false,
                IsLocal = true,
                IsRRated = false,
                MediaTypeId = (int)MediaTypes.Alarm,
                Title = "Alert",
                IsForEveryone = true
            });

            Insert(new Media
            {
                Category = "Quite",
                Filename = "WindChime.mp3",
                FromResource = true,
                IsAudio = true,
                IsDefaultContent = false,
                IsLocal = true,
                IsRRated = false,
                MediaTypeId = (int)MediaTypes.Alarm,
                Title = "Wind Chime",
                IsForEveryone = true
            });

            Insert(new Media
            {
                Category = "Funny",
                Filename = "Cuckoo.mp3",
                FromResource = true,
                IsAudio = true,
                IsDefaultContent = false,
                IsLocal = true,
                IsRRated = false,
                MediaTypeId = (int)MediaTypes.Alarm,
                Title = "Cuckoo",
                IsForEveryone = true
            });

            Insert(new Media
            {
                Category = "Funny",
                Filename = "GrandfatherClock.mp3",
                FromResource = true,
                IsAudio = true,
                IsDefaultContent = false,
                IsLocal = true,
                IsRRated = false,
                MediaTypeId = (int)MediaTypes.Alarm,
                Title = "Grandfather Clock",
                IsForEveryone = true
            });

            // IsAudio false marks the .mp4 entries; GetAllRemote applies the same audio/video
            // split to remote items when it picks low-bandwidth URLs.
            Insert(new Media
            {
                Category = "Funny",
                Filename = "Peaceful.mp4",
                FromResource = true,
                IsAudio = false,
                IsDefaultContent = false,
                IsLocal = true,
                IsRRated = false,
                MediaTypeId = (int)MediaTypes.Alarm,
                Title = "Peaceful",
                IsForEveryone = true
            });

            Insert(new Media
            {
                Category = "Loud",
                Filename = "Alert.mp3",
                FromResource = true,
                IsAudio = true,
                IsDefaultContent = false,
                IsLocal = true,
                IsRRated = false,
                MediaTypeId = (int)MediaTypes.Reminder,
                Title = "Alert",
                IsForEveryone = true
            });

            Insert(new Media
            {
                Category = "Quite",
                Filename = "WindChime.mp3",
                FromResource = true,
                IsAudio = true,
                IsDefaultContent = false,
                IsLocal = true,
                IsRRated = false,
                MediaTypeId = (int)MediaTypes.Reminder,
                Title = "Wind Chime",
                IsForEveryone = true
            });

            Insert(new Media
            {
                Category = "Funny",
                Filename = "Cuckoo.mp3",
                FromResource = true,
                IsAudio = true,
                IsDefaultContent = false,
                IsLocal = true,
                IsRRated = false,
                MediaTypeId = (int)MediaTypes.Reminder,
                Title = "Cuckoo",
                IsForEveryone = true
            });

            Insert(new Media
            {
                Category = "Funny",
                Filename = "GrandfatherClock.mp3",
                FromResource = true,
                IsAudio = true,
                IsDefaultContent = false,
                IsLocal = true,
                IsRRated = false,
                MediaTypeId = (int)MediaTypes.Reminder,
                Title = "Grandfather Clock",
                IsForEveryone = true
            });

            Insert(new Media
            {
                Category = "Funny",
                Filename = "Peaceful.mp4",
                FromResource = true,
                IsAudio = false,
                IsDefaultContent = false,
                IsLocal = true,
                IsRRated = false,
                MediaTypeId = (int)MediaTypes.Reminder,
                Title = "Peaceful",
                IsForEveryone = true
            });

            // Snooze gets one non-default row and one default row, and both point at the same
            // video file.
            Insert(new Media
            {
                Category = "Funny",
                Filename = "Snooze1.mp4",
                FromResource = true,
                IsAudio = false,
                IsDefaultContent = false,
                IsLocal = true,
                IsRRated = false,
                MediaTypeId = (int)MediaTypes.Snooze,
                Title = "Laughing",
                IsForEveryone = true
            });

            // The four Motivational rows differ only in Filename and Title.
            Insert(new Media
            {
                Category = "Motivational",
                Filename = "HaveADream.mp3",
                FromResource = true,
                IsAudio = true,
                IsDefaultContent = false,
                IsLocal = true,
                IsRRated = false,
                MediaTypeId = (int)MediaTypes.Motivational,
                Title = "Have a Dream",
                IsForEveryone = true
            });

            Insert(new Media
            {
                Category = "Motivational",
                Filename = "StickWithTheProblem.mp3",
                FromResource = true,
                IsAudio = true,
                IsDefaultContent = false,
                IsLocal = true,
                IsRRated = false,
                MediaTypeId = (int)MediaTypes.Motivational,
                Title = "Stick with the Problem",
                IsForEveryone = true
            });

            Insert(new Media
            {
                Category = "Motivational",
                Filename = "TheDreamIsFree.mp3",
                FromResource = true,
                IsAudio = true,
                IsDefaultContent = false,
                IsLocal = true,
                IsRRated = false,
                MediaTypeId = (int)MediaTypes.Motivational,
                Title = "The Dream Is Free",
                IsForEveryone = true
            });

            Insert(new Media
            {
                Category = "Motivational",
                Filename = "TheStory.mp3",
                FromResource = true,
                IsAudio = true,
                IsDefaultContent = false,
                IsLocal = true,
                IsRRated = false,
                MediaTypeId = (int)MediaTypes.Motivational,
                Title = "The Story",
                IsForEveryone = true
            });

            // The default copies begin here. GetDefaultMedia ignores MediaTypeId, so on a freshly
            // seeded table it normally returns this Alarm row, the first one inserted with
            // IsDefaultContent set.
            Insert(new Media
            {
                Category = "Loud",
                Filename = "Alert.mp3",
                FromResource = true,
                IsAudio = true,
                IsDefaultContent = true,
                IsLocal = true,
                IsRRated = false,
                MediaTypeId = (int)MediaTypes.Alarm,
                Title = "Alert",
                IsForEveryone = true
            });

            // The only seeded row with IsRRated set.
            Insert(new Media
            {
                Category = "Funny",
                Filename = "Peaceful.mp4",
                FromResource = true,
                IsAudio = false,
                IsDefaultContent = true,
                IsLocal = true,
                IsRRated = true,
                MediaTypeId = (int)MediaTypes.Alarm,
                Title = "Peaceful",
                IsForEveryone = true
            });

            Insert(new Media
            {
                Category = "Loud",
                Filename = "Alert.mp3",
                FromResource = true,
                IsAudio = true,
                IsDefaultContent = true,
                IsLocal = true,
                IsRRated = false,
                MediaTypeId = (int)MediaTypes.Reminder,
                Title = "Alert",
                IsForEveryone = true
            });

            Insert(new Media
            {
                Category = "Funny",
                Filename = "Peaceful.mp4",
                FromResource = true,
                IsAudio = false,
                IsDefaultContent = true,
                IsLocal = true,
                IsRRated = false,
                MediaTypeId = (int)MediaTypes.Reminder,
                Title = "Peaceful",
                IsForEveryone = true
            });

            Insert(new Media
            {
                Category = "Funny",
                Filename = "Snooze1.mp4",
                FromResource = true,
                IsAudio = false,
                IsDefaultContent = true,
                IsLocal = true,
                IsRRated = false,
                MediaTypeId = (int)MediaTypes.Snooze,
                Title = "Laughing",
                IsForEveryone = true
            });

            Insert(new Media
            {
                Category = "Motivational",
                Filename = "HaveADream.mp3",
                FromResource = true,
                IsAudio = true,
                IsDefaultContent = true,
                IsLocal = true,
                IsRRated = false,
                MediaTypeId = (int)MediaTypes.Motivational,
                Title = "Have a Dream",
                IsForEveryone = true
            });
        }
       
        /// <summary>
        /// Checks only the first row. If its IsForEveryone is false, every row is rewritten with
        /// the flag set; if the first row already has it, later rows are left as they are.
        /// </summary>
        private void UpdateSeedMediaData() {
            // GetAll returns an empty list on error, and the Any check then turns the patch into a
            // no-op.
            var all = GetAll();
            if (all.Any() && !all[0].IsForEveryone) {
                foreach (var media in all) {
                    media.IsForEveryone = true;
                    Update(media);
                }
            }
        }

        /// <summary>
        /// Finds the local row linked to a remote item through RemoteMediaId. Passing 0 matches any
        /// row never linked, including every seeded row, because the Media constructor and the seed
        /// inserts leave the field at 0. Returns null when nothing matches, and an empty Media only
        /// when the query throws.
        /// </summary>
        public Media GetRemoteMedia(int id)
        {
            lock (_lockObject)
            {
                try
                {
                    return _connection.Table<Media>().FirstOrDefault(a => a.RemoteMediaId == id);
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }

                return new Media();
            }
        }

        /// <summary>
        /// Returns null for an unknown id; VideoFileModel.Media returns null itself for id 0
        /// instead of calling this.
        /// </summary>
        public Media Get(int id)
        {
            lock (_lockObject)
            {
                try
                {
                    return _connection.Table<Media>().FirstOrDefault(a => a.Id == id);
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }

                return new Media();
            }
        }

        public Media Get(string filename)
        {
            lock (_lockObject)
            {
                try
                {
                    return _connection.Table<Media>().FirstOrDefault(a => a.Filename == filename);
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }

                return new Media();
            }
        }

        /// <summary>
        /// Builds a new list from the whole table on each call; an error gives an empty list rather
        /// than null.
        /// </summary>
        public List<Media> GetAll()
        {
            lock (_lockObject)
            {
                try
                {
                    return _connection.Table<Media>().ToList();
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }

                return new List<Media>();
            }
        }

        /// <summary>
        /// Blocks the calling thread on each HTTP step through .Result. It holds
        /// Session.RemoteContentFetchLock rather than the instance lock, so two fetches that share
        /// that lock run one after the other while local database calls are not held up.
        /// </summary>
        public void GetAllRemote()
        {
            lock (Session.RemoteContentFetchLock)
            {
                try
                {
                    // The client is built from SecurityContext.AuthCookie and is disposed when the
                    // using block ends, including on the early return.
                    using (var client = new ServicesClient(SecurityContext.AuthCookie))
                    {
                        client.Client.DefaultRequestHeaders.Add("X-DORVEFENAlarm-Request",
                            new List<string> { "com.ddpalarm.request" });

                        var response = client.Client.GetAsync("api/alarm/getalarms").Result;

                        // Any status other than OK, including other 2xx codes, ends the fetch
                        // without touching Session.RemoteContent, so the previous list and ready
                        // flag stay as they were.
                        if (response.StatusCode != System.Net.HttpStatusCode.OK)
                        {
                            // ExpectationFailed (HTTP 417) is handled as a lost login:
                            // Session.HasExpectationFailed is set and a UserLoggedOutMessage is
                            // published on the messenger.
                            if (response.StatusCode == System.Net.HttpStatusCode.ExpectationFailed)
                            {
                                Session.HasExpectationFailed = true;
                                Mvx.Resolve<IMvxMessenger>()
                                    .Publish(new UserLoggedOutMessage(this));
                            }
                            else
                            {
                                var reason = response.Content.ReadAsStringAsync().Result;
                            }

                            return;
                        }

                        var jsonCameFromServer = response.Content.ReadAsStringAsync().Result;
                        var converter = Mvx.Resolve<IMvxJsonConverter>();

                        // If deserialisation throws, the catch logs the error before the next line
                        // runs, so the old Session.RemoteContent stays in place.
                        var remoteContent = converter.DeserializeObject<List<RemoteContentResult>>(jsonCameFromServer);
                        // The previous list object is emptied before the new one is assigned, so
                        // any reference to the old list held elsewhere ends up empty.
                        Session.RemoteContent.Clear();
                        Session.RemoteContent = remoteContent;

                        // In low-bandwidth mode each video item with a non-blank LowVideoUrl gets
                        // that URL as MobileContentUrl; audio items and items with no LowVideoUrl
                        // keep theirs. The substitution happens only here, so a change to
                        // Session.LowBandwidth takes effect on the next fetch.
                        if (Session.LowBandwidth)
                        {
                            foreach (var content in Session.RemoteContent)
                            {
                                if (!string.IsNullOrWhiteSpace(content.LowVideoUrl) && !content.IsAudio)
                                    content.MobileContentUrl = content.LowVideoUrl;
                            }
                        }

                        // Set only after the list is assigned and its URLs adjusted, and never
                        // reset to false by this method.
                        Session.RemoteContentReady = true;
                        Mvx.Trace("Remote content ready...");
                    }
                }
                catch (System.Exception ex)
                {
                    // Failures here go both to the metrics log through Logger.Report and to the
                    // MvvmCross log, whereas the local database methods use Mvx.Error alone.
                    Logger.Report(ex);
                    Mvx.Error(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Returns null when no row has IsDefaultContent set.
        /// </summary>
        public Media GetDefaultMedia()
        {
            lock (_lockObject)
            {
                try
                {
                    return _connection.Table<Media>().FirstOrDefault(m => m.IsDefaultContent);
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }

                return new Media();
            }
        }

        /// <summary>
        /// Returns the id that sqlite-net writes back into media.Id after the insert; 0 means the
        /// insert failed, since SQLite auto-increment ids start at 1.
        /// </summary>
        public int Insert(Media media)
        {
            lock (_lockObject)
            {
                try
                {
                    _connection.Insert(media);
                    return media.Id;
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }

                return 0;
            }
        }

        /// <summary>
        /// Matches the row by primary key, so media.Id must come from an earlier Insert or query.
        /// </summary>
        public void Update(Media media)
        {
            lock (_lockObject)
            {
                try
                {
                    _connection.Update(media);
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }

        public void Delete(Media media)
        {
            lock (_lockObject)
            {
                try
                {
                    _connection.Delete(media);
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Looks the row up through Get, which re-enters the same lock, then deletes the object it
        /// returned.
        /// </summary>
        public void Delete(int id)
        {
            lock (_lockObject)
            {
                try
                {
                    var media = Get(id);
                    _connection.Delete(media);
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }

        public void Clear()
        {
            lock (_lockObject)
            {
                try
                {
                    // Removes the seeded catalogue too; it is written again only when a later
                    // construction finds the table empty.
                    _connection.DeleteAll<Media>();
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Keeps the bundled entries: only rows that are local and not FromResource are deleted, so
        /// every seeded row survives. Only database rows are removed here; no files are touched.
        /// </summary>
        public void ClearDownloads()
        {
            lock (_lockObject)
            {
                try
                {
                    var medias = GetAll()
                        .Where(m => m.IsLocal && !m.FromResource).ToList();

                    foreach (var media in medias)
                        Delete(media);
                }
                catch (System.Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
            }
        }

        public int Count
        {
            get
            {
                lock (_lockObject)
                {
                    try
                    {
                        // Counts in SQL on each read; a failed query reads as 0.
                        return _connection.Table<Media>().Count();
                    }
                    catch (System.Exception ex)
                    {
                        Mvx.Error(ex.ToString());
                    }

                    return 0;
                }
            }
        }
    }

    /// <summary>
    /// Row type for the media table. Seeded rows mark bundled files with FromResource and IsLocal,
    /// and RemoteMediaId links a row to a server item while staying 0 otherwise.
    /// </summary>
    public class Media
    {
        public Media()
        {
            RemoteMediaId = 0;
        }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string Filename { get; set; }

        public string Title { get; set; }

        public bool IsLocal { get; set; }

        public bool FromResource { get; set; }

        public bool IsRRated { get; set; }

        public bool IsAudio { get; set; }

        /// <summary>
        /// Holds a MediaTypes value as an int, as the (int) casts in the seed list show.
        /// </summary>
        public int MediaTypeId { get; set; }

        public string Category { get; set; }

        public bool IsDefaultContent { get; set; }

        public int RemoteMediaId { get; set; }

        public int DownloadedId { get; set; }

        public long Size { get; set; }

        /// <summary>
        /// UpdateSeedMediaData sets this to true on all rows when the first row lacks it.
        /// </summary>
        public bool IsForEveryone { get; set; }
    }
}
