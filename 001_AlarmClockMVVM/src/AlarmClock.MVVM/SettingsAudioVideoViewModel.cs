/*
 * Builds the audio and video pick lists for choosing wake-up media for either a power nap or an
 * alarm being edited, and keeps the stored selection in line with those lists. Init records which
 * screen asked and the alarm id. GetAudioFiles and GetVideoFiles fill private staging lists from
 * the local media store, GetRemoteFiles appends server content to the same staging lists, and
 * SetupActualLists then copies them into the bound collections and nulls the staging lists, so the
 * filling steps must run before it. EnsureMediaSelected and CorrectSelectedMediaIfNeeded then read
 * the bound collections and fall back to a random entry, saving that fallback through the alarm or
 * power-nap service depending on the requesting screen.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using AlarmClock.MVVM.Services;
using AlarmClock.MVVM.Support;
using AlarmClock.MVVM.ViewModels;
using MvvmCross.Core.ViewModels;
using Mvx = MvvmCross.Platform.Mvx;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Platform.Platform;

namespace AlarmClock.MVVM
{
    /// <summary>
    /// View model behind the media settings screen; its IsAlarm and IsPowerNap flags, derived from
    /// the requester name given to Init, decide whether the alarm in the session or the stored
    /// power nap drives selection and saving.
    /// </summary>
    public class SettingsAudioVideoViewModel 
		: MvxViewModel
    {
        private readonly IPowerNapDataService _powerNapDataService;
		private readonly IPGRatingDataService _pgRatingDataService;
        // Alarm service for bind alarm in eidt mode
        private readonly IAlarmDataService _alarmDataService;
		private readonly IMediaDataService _mediaDataService;
        /// <summary>
        /// Starts true, but the constructor always replaces it from the security context.
        /// </summary>
        private bool _isLoggedIn = true;
        /// <summary>
        /// Resolved from the IoC container while the object is being built, so a JSON converter
        /// must already be registered when this view model is created.
        /// </summary>
        private readonly IMvxJsonConverter _jsonConverter = Mvx.Resolve<IMvxJsonConverter>();
        private ObservableCollection<AudioFileModel> _audioFiles;
        private ObservableCollection<VideoFileModel> _videoFiles;
        /// <summary>
        /// Staging lists filled by GetAudioFiles/GetVideoFiles and extended by GetRemoteFiles;
        /// SetupActualLists sets both to null once it has copied them.
        /// </summary>
        private List<AudioFileModel> audioFileList = new List<AudioFileModel>();
        private List<VideoFileModel> videoFileList = new List<VideoFileModel>();
        /// <summary>
        /// Class name of the view model that opened this screen; it is compared with
        /// typeof(...).Name, so a null or unknown value makes both IsAlarm and IsPowerNap false.
        /// </summary>
        private string _requestingViewModel;
        /// <summary>
        /// Alarm id passed in through Init; the value -1 makes UpdateAlarm return without saving
        /// anything.
        /// </summary>
        private int _id;
		private MvxCommand _navigateToPreviousViewCommand;
        private MvxCommand _navigateToLoginViewCommand;

        public SettingsAudioVideoViewModel(IPowerNapDataService powerNapDataService, IAlarmDataService alarmDataService,IPGRatingDataService pgRatingDataService ,IMediaDataService mediaDataService)
		: base()
		{
		    _powerNapDataService = powerNapDataService;
            _alarmDataService = alarmDataService;
            _pgRatingDataService = pgRatingDataService;
		    _mediaDataService = mediaDataService;
			// The user counts as logged in only if authenticated and the role type is not
			// "Expired"; setting the property raises a change notification.
			IsLoggedIn = SecurityContext.IsAuhenticated && SecurityContext.UserRoleType != "Expired";
		}

	    public bool IsLoggedIn
	    {
	        get { return _isLoggedIn; }
	        set
	        {
	            _isLoggedIn = value;
                RaisePropertyChanged(() => IsLoggedIn);
	        }
	    }

        public bool IsPowerNap
        {
            get
            {
                // True only when the requester name exactly matches the PowerNapViewModel class
                // name.
                return _requestingViewModel == typeof(PowerNapViewModel).Name;
            }
        }
        
		public bool IsAlarm
        {
            get
            {
                return _requestingViewModel == typeof(AddEditAlarmViewModel).Name;
            }
        }

        public ObservableCollection<AudioFileModel> AudioFiles
        {
            get { return _audioFiles; }
            set
            {
                _audioFiles = value;
                RaisePropertyChanged(() => AudioFiles);
            }
        }

        public ObservableCollection<VideoFileModel> VideoFiles
        {
            get { return _videoFiles; }
            set
            {
                _videoFiles = value;
                RaisePropertyChanged(() => VideoFiles);
            }
        }

		public ICommand NavigateToPreviousViewCommand
		{
			get
			{
				// Created on first access and cached, so every binding gets the same command
				// instance.
				_navigateToPreviousViewCommand = _navigateToPreviousViewCommand ?? new MvxCommand(DoNavigateToPreviousViewCommand);
				return _navigateToPreviousViewCommand;
			}
		}

        private void DoNavigateToPreviousViewCommand()
        {
			// Set before either navigation so the flag is already in place when the next view is
			// shown.
			Session.ShouldReverseTransition = true;

			// The two checks are independent; if the requester is neither screen, nothing is
			// shown, but the Android close below still runs.
			if (IsPowerNap)
            {
                ShowViewModel<SettingsViewModel>();
            }

            if (IsAlarm)
            {
                // Passes the stored id back so the alarm editor opens the same alarm, tagged as
                // requested from the alarm editor.
                ShowViewModel<AddEditAlarmViewModel>(new { id = _id }, null, new MvxRequestedBy(MvxRequestedByType.Other, "AddEditAlarmViewModel"));
            }

            // A device record with Id 0 is treated as no device info, so the close is skipped in
            // that case.
            Device device = Mvx.Resolve<IDeviceDataService>().Get();
            // Android behavior
            if (device.Id != 0 && device.OS == OperatingSystem.Android)
            {
                // On Android this screen is closed after the previous view is shown.
                this.Close(this);
            }
        }

        public ICommand NavigateToLoginViewCommand
        {
            get
            {
                _navigateToLoginViewCommand = _navigateToLoginViewCommand ?? new MvxCommand(DoNavigateToLoginViewCommand);
                return _navigateToLoginViewCommand;
            }
        }

        private void DoNavigateToLoginViewCommand()
        {
            // Forwards the same requester name and id this screen got in Init, so the login screen
            // gets the context it needs to come back here.
            ShowViewModel<LoginViewModel>(new { requestingViewModelType = _requestingViewModel, id = _id }, null, new MvxRequestedBy(MvxRequestedByType.Other, "SettingsAudioVideoViewModel"));
            
            Device device = Mvx.Resolve<IDeviceDataService>().Get();
            // Android behavior
            if (device.Id != 0 && device.OS == OperatingSystem.Android)
            {
                this.Close(this);
            }
        }

        /// <summary>
        /// Moves the staged lists into the bound collections, raising a change notification for
        /// each, and then clears and nulls the staging lists, so any later GetRemoteFiles call has
        /// no lists to read or append to.
        /// </summary>
        public void SetupActualLists()
        {
            VideoFiles = new ObservableCollection<VideoFileModel>(videoFileList);
            AudioFiles = new ObservableCollection<AudioFileModel>(audioFileList);
            videoFileList.Clear();
            videoFileList = null;
            audioFileList.Clear();
            audioFileList = null;
        }

        /// <summary>
        /// Receives the navigation parameters; the requester name decides IsAlarm/IsPowerNap and
        /// the id is used for saving alarms and for navigating back.
        /// </summary>
        public void Init(string requestingViewModelType, int id)
        {
            Mvx.Trace("-- " + requestingViewModelType);

            _requestingViewModel = requestingViewModelType;
            _id = id;
        }
        
        /// <summary>
        /// Produces the local audio list: one random entry first, then the local audio items in
        /// descending title order with upper-cased titles. For example, titles "Birds", "Alarm" and
        /// "Chimes" give RANDOM AUDIO, CHIMES, BIRDS, ALARM.
        /// </summary>
        public void GetAudioFiles()
        {
            List<AudioFileModel> audioFileData = new List<AudioFileModel>();

            // The power nap is always loaded; the session alarm is used only when the alarm editor
            // asked, otherwise a new Alarm object takes its place.
            PowerNap powerNapFromDb = CurrentPowerNap();
		    Alarm alarmFromDb = new Alarm();
            if (IsAlarm)
            {
                alarmFromDb = CurrentAlarm();
            }

            bool isAllowed = false;
            // R-rated content is allowed only when a PG rating record exists (non-zero Id) and its
            // AllowRContent flag is set.
            PGRating pgRatingFromDb = _pgRatingDataService.Get();
			if(pgRatingFromDb.Id != 0)
			{
				isAllowed = pgRatingFromDb.AllowRContent; 
			}
			//1 for alarm, 2 for powernap
			int mediaType = alarmFromDb.Id != 0 ? (alarmFromDb.IsAlarm ? (int)MediaTypes.Alarm : (int)MediaTypes.Reminder) : (int)MediaTypes.Alarm;
			// The media type comes from the alarm: a stored alarm (non-zero Id) picks Alarm or
			// Reminder by its IsAlarm flag, and anything else, including every power nap request,
			// uses the Alarm type. Default content and video items are left out.
			List<Media> aList = _mediaDataService.GetAll().Where(m => m.IsAudio && m.MediaTypeId == mediaType && !m.IsDefaultContent).ToList();
			// Non-R items come first; an item is marked selected when its Id matches the MediaId
			// of the alarm or power nap being edited.
			List<AudioFileModel> audio = aList
				.Where(m => !m.IsRRated)
                .Select(m => new AudioFileModel
                    {
						FileName = m.Filename, IsLocal = m.IsLocal, IsRContent = m.IsRRated, IsRandom = false, Title = m.Title, MediaId = m.Id,
						Category = m.Category,RemoteMediaId = 0, MobileFileName = null, IsSelected = IsAlarm ? alarmFromDb.MediaId == m.Id : powerNapFromDb.MediaId == m.Id, DownloadedId=m.DownloadedId
                    }).ToList();

			// R-rated items are added only when the PG setting allows them.
			if(isAllowed){
				audio = audio.Union(aList
					.Where(m => m.IsRRated)
					.Select(m => new AudioFileModel
					{
						FileName = m.Filename, IsLocal = m.IsLocal, IsRContent = m.IsRRated, IsRandom = false, Title = m.Title, MediaId = m.Id,
						Category = m.Category,RemoteMediaId = 0,MobileFileName = null, IsSelected = IsAlarm ? alarmFromDb.MediaId == m.Id : powerNapFromDb.MediaId == m.Id, DownloadedId=m.DownloadedId
					})).ToList();
			}
            
            // The random entry counts as selected only when the stored record is random and set to
            // audio.
            bool randomSelected = IsAlarm ? (alarmFromDb.IsRandom && alarmFromDb.IsAudio) : (powerNapFromDb.IsRandom && powerNapFromDb.IsAudio);
            // The random entry is always inserted first, so the title sort below never moves it;
            // its title gets brackets when it is selected.
            audioFileData.Add(new AudioFileModel
            {
                IsLocal = false, IsSelected = randomSelected, FileName = string.Empty, IsRandom = true, IsRContent = false,
				Category = string.Empty ,MediaId=0, RemoteMediaId = 0, MobileFileName = null,
                Title = randomSelected ? "[ RANDOM AUDIO ]" : "RANDOM AUDIO", DownloadedId = 0
            });

            // Sorts by the original titles before they are upper-cased and bracketed.
            audio = audio.OrderByDescending(a => a.Title).ToList();

            foreach (var audioFileModel in audio)
            {
                // A selected item is shown in brackets, for example "Morning Birds" becomes "[
                // MORNING BIRDS ]".
                string name = audioFileModel.Title.ToUpperInvariant();
                name = audioFileModel.IsSelected ? "[ " + name + " ]" : name;
                audioFileModel.Title = name;
                audioFileData.Add(audioFileModel);
            }
            
            // Replaces the staging list; GetRemoteFiles appends to this list later.
            audioFileList = audioFileData;
        }

        /// <summary>
        /// Builds the local video list the same way as GetAudioFiles, picking non-audio items,
        /// leaving thumbnails empty, and treating the random entry as selected only when the stored
        /// record is random and not audio.
        /// </summary>
        public void GetVideoFiles()
        {
            List<VideoFileModel> videoFileData = new List<VideoFileModel>();
            
            PowerNap powerNapFromDb = _powerNapDataService.Get();
			Alarm alarmFromDb = new Alarm();
            if (IsAlarm)
            {
                alarmFromDb = CurrentAlarm();
            }

			bool isAllowed = false;
			PGRating pgRatingFromDb = _pgRatingDataService.Get();
			if(pgRatingFromDb.Id != 0)
			{
				isAllowed = pgRatingFromDb.AllowRContent; 
			}
			//1 for alarm, 2 for powernap
			int mediaType = alarmFromDb.Id != 0 ? (alarmFromDb.IsAlarm ? (int)MediaTypes.Alarm : (int)MediaTypes.Reminder) : (int)MediaTypes.Alarm;
			// Same media-type and default-content filter as the audio list, but keeps only
			// non-audio items.
			List<Media> vList = _mediaDataService.GetAll().Where(m => !m.IsAudio && m.MediaTypeId == mediaType && !m.IsDefaultContent).ToList();
			List<VideoFileModel> video = vList
				.Where(m => !m.IsRRated)
                .Select(m => new VideoFileModel
                    {
						FileName = m.Filename, IsLocal = m.IsLocal, IsRContent = m.IsRRated, IsRandom = false, Title = m.Title, MediaId = m.Id,
						 RemoteMediaId = 0,MobileFileName = null,ThumbnailUrl = null, Category = m.Category,
						 IsSelected = IsAlarm ? alarmFromDb.MediaId == m.Id : powerNapFromDb.MediaId == m.Id, DownloadedId=m.DownloadedId
                    }).ToList();

			if(isAllowed){
				video = video.Union(vList
					.Where(m => m.IsRRated)
					.Select(m => new VideoFileModel
					{
						FileName = m.Filename, IsLocal = m.IsLocal, IsRContent = m.IsRRated, IsRandom = false, Title = m.Title, MediaId = m.Id,
						 RemoteMediaId = 0,MobileFileName = null,ThumbnailUrl = null, Category = m.Category,
						 IsSelected = IsAlarm ? alarmFromDb.MediaId == m.Id : powerNapFromDb.MediaId == m.Id, DownloadedId=m.DownloadedId
					})).ToList();
			}
            
            // The random video entry is selected only when the stored record is random and set to
            // video.
            bool randomSelected = IsAlarm ? (alarmFromDb.IsRandom && !alarmFromDb.IsAudio) : (powerNapFromDb.IsRandom && !powerNapFromDb.IsAudio);
            videoFileData.Add(new VideoFileModel
            {
                IsLocal = false, IsSelected = randomSelected, FileName = string.Empty, IsRandom = true, IsRContent = false,
				Category = string.Empty,MediaId=0, RemoteMediaId = 0,MobileFileName = null, ThumbnailUrl = null,
                Title = randomSelected ? "[ RANDOM VIDEO ]" : "RANDOM VIDEO", DownloadedId = 0
            });

            // Sorted on raw titles; the random entry was already added first, so it stays at the
            // top.
            video = video.OrderByDescending(a => a.Title).ToList();

            foreach (var videoFileModel in video)
            {
                string name = videoFileModel.Title.ToUpperInvariant();
                name = videoFileModel.IsSelected ? "[ " + name + " ]" : name;
                videoFileModel.Title = name;
                videoFileData.Add(videoFileModel);
            }
            
            // Replaces the video staging list; remote items are appended to it by GetRemoteFiles.
            videoFileList = videoFileData;
        }

        /// <summary>
        /// Fetches server content synchronously and appends it to both staging lists, so it must
        /// run after GetAudioFiles and GetVideoFiles and before SetupActualLists. A non-OK response
        /// leaves the lists unchanged, and any exception, including one raised inside either task,
        /// is logged as a warning instead of being thrown.
        /// </summary>
        public void GetRemoteFiles()
        {
            try
            {
                // The client carries the session's auth cookie and is disposed when the block
                // ends.
                using (ServicesClient client = new ServicesClient(SecurityContext.AuthCookie))
                {
                    // Caps each request at 30 seconds, and the blocking .Result calls below wait
                    // at most that long for the response.
                    client.Client.Timeout = TimeSpan.FromSeconds(30);
                    client.Client.DefaultRequestHeaders.Add("X-DORVEFENAlarm-Request", new List<string>() { "com.ddpalarm.request" });
                    
                    // Remote files
                    HttpResponseMessage responseMessage = client.Client.GetAsync("api/alarm/getalarms").Result;

                    // Any status other than 200 stops here, with no remote items added.
                    if (responseMessage.StatusCode != HttpStatusCode.OK)
                    {
                        // A 417 response is treated as the session having ended: the session flag
                        // is set, IsLoggedIn turns false, and a logout message is published to
                        // subscribers.
                        if (responseMessage.StatusCode == HttpStatusCode.ExpectationFailed)
                        {
                            Session.HasExpectationFailed = true;
                            IsLoggedIn = false;
                            Mvx.Resolve<IMvxMessenger>().Publish<UserLoggedOutMessage>(new UserLoggedOutMessage(this));
                        }
                    
                        string strResultFail = responseMessage.Content.ReadAsStringAsync().Result;                        
                        return;
                    }
                    
                    string strResult = responseMessage.Content.ReadAsStringAsync().Result;

                    // The response body is expected to be a JSON array of remote content records.
                    List<RemoteContentResult> remoteContents = _jsonConverter.DeserializeObject<List<RemoteContentResult>>(strResult);
                    
                    // Drops server items already downloaded locally: a local entry whose
                    // DownloadedId is 42 removes the remote item with Id 42, so it does not appear
                    // twice.
                    remoteContents = remoteContents.Where(rc => !audioFileList.Select(af => af.DownloadedId).Contains(rc.Id)).ToList();
                    remoteContents = remoteContents.Where(rc => !videoFileList.Select(af => af.DownloadedId).Contains(rc.Id)).ToList();

                    // Created without starting; both tasks are started together below and run in
                    // parallel, each appending to its own staging list.
                    Task taskAudio = new Task(() =>
                    {
                        List<RemoteContentResult> remoteAudioFiles = remoteContents.Where(c => c.IsAudio).ToList();                        
                        PowerNap powerNapFromDb = CurrentPowerNap();
						Alarm alarmFromDb = new Alarm();
                        if (IsAlarm)
                        {
                            alarmFromDb = CurrentAlarm();
                        }
                        bool isAllowed = false;
                        PGRating pgRatingFromDb = _pgRatingDataService.Get();
                        if (pgRatingFromDb.Id != 0)
                        {
                            isAllowed = pgRatingFromDb.AllowRContent;
                        }
						//1 for alarm, 2 for powernap
						int mediaType = alarmFromDb.Id != 0 ? (alarmFromDb.IsAlarm ? (int)MediaTypes.Alarm : (int)MediaTypes.Reminder) : (int)MediaTypes.Alarm;
						// Uses the same media-type rule as the local lists, so remote items match
						// the alarm or reminder type.
						List<RemoteContentResult> mList = remoteAudioFiles.Where(c => c.MediaTypeId == mediaType).ToList();
						// Remote entries carry MediaId 0 and store the server Id in RemoteMediaId,
						// which is what the stored alarm or power nap is matched against;
						// IsForEveryone is set only for the exact user type "Everyone".
						List<AudioFileModel> remoteAudio =  mList
							.Where(m => !m.IsRRated)
                            .Select(m => new AudioFileModel
                                {
                                    FileName = null, IsLocal = false, IsRContent = m.IsRRated, IsRandom = false, Title = m.Title, MediaId = 0,
									Category = m.Category, RemoteMediaId = m.Id, MobileFileName = m.MobileContentUrl,
									IsSelected = IsAlarm ? alarmFromDb.RemoteMediaId == m.Id : powerNapFromDb.RemoteMediaId == m.Id, IsForEveryone = m.UserTypeName.Equals("Everyone") ? true : false
                                }).ToList();

						if(isAllowed){
							remoteAudio = remoteAudio.Union(mList
								.Where(m => m.IsRRated)
								.Select(m => new AudioFileModel
								{
									FileName = null, IsLocal = false, IsRContent = m.IsRRated, IsRandom = false, Title = m.Title, MediaId = 0,
									Category = m.Category, RemoteMediaId = m.Id, MobileFileName = m.MobileContentUrl,
									IsSelected = IsAlarm ? alarmFromDb.RemoteMediaId == m.Id : powerNapFromDb.RemoteMediaId == m.Id, IsForEveryone = m.UserTypeName.Equals("Everyone") ? true : false
								})).ToList();
						}

                        // Remote items are appended after the sorted local items without sorting
                        // them again.
                        foreach (AudioFileModel audioFileModel in remoteAudio)
                        {
                            string name = audioFileModel.Title.ToUpperInvariant();
                            name = audioFileModel.IsSelected ? "[ " + name + " ]" : name;
                            audioFileModel.Title = name;
                            // A selected remote item takes the selection from the random entry,
                            // which loses its brackets; First expects the random entry that
                            // GetAudioFiles always adds.
                            if (audioFileModel.IsSelected)
                            {
                                AudioFileModel defaultAudioFile = audioFileList.First(a => a.IsRandom);
                                defaultAudioFile.IsSelected = false;
                                defaultAudioFile.Title = "RANDOM AUDIO";
                            }
                            audioFileList.Add(audioFileModel);
                        }
                    });

                    Task taskVideo = new Task(() =>
                    {
                        List<RemoteContentResult> remoteVideoFiles = remoteContents.Where(c => !c.IsAudio).ToList();
                        PowerNap powerNapFromDb = CurrentPowerNap();
                        Alarm alarmFromDb = new Alarm();
                        if (IsAlarm)
                        {
                            alarmFromDb = CurrentAlarm();
                        }
                        bool isAllowed = false;
                        PGRating pgRatingFromDb = _pgRatingDataService.Get();
                        if (pgRatingFromDb.Id != 0)
                        {
                            isAllowed = pgRatingFromDb.AllowRContent;
                        }
						//1 for alarm, 2 for powernap
						int mediaType = alarmFromDb.Id != 0 ? (alarmFromDb.IsAlarm ? (int)MediaTypes.Alarm : (int)MediaTypes.Reminder) : (int)MediaTypes.Alarm;
						List<RemoteContentResult> mList = remoteVideoFiles.Where(c => c.MediaTypeId == mediaType).ToList();

						// In low-bandwidth mode, each video whose low-quality URL is not blank
						// plays from that URL instead.
						if (Session.LowBandwidth)
                        {
                            foreach (var remoteContent in mList)
                            {
                                if (!string.IsNullOrWhiteSpace(remoteContent.LowVideoUrl) && !remoteContent.IsAudio)
                                {
                                    remoteContent.MobileContentUrl = remoteContent.LowVideoUrl;
                                }
                            }
                        }
						// Thumbnails go through GetImageUrl, so an item with no image still gets a
						// placeholder URL; DownloadUrl keeps the full-quality video URL.
						List<VideoFileModel> remoteVideo = mList
							.Where(m => !m.IsRRated)
                            .Select(m => new VideoFileModel
                                {
                                    FileName = null, IsLocal = false, IsRContent = m.IsRRated, IsRandom = false, Title = m.Title, MediaId = 0,
									 Category = m.Category,
									 RemoteMediaId = m.Id, MobileFileName = m.MobileContentUrl, 
									ThumbnailUrl = GetImageUrl(m.ThumbnailImageUrl),
                                    IsSelected = IsAlarm ? alarmFromDb.RemoteMediaId == m.Id : powerNapFromDb.RemoteMediaId == m.Id,
									 DownloadUrl = m.ActualVideoUrl, IsForEveryone = m.UserTypeName.Equals("Everyone") ? true : false
                                }).ToList();

						if(isAllowed){
							remoteVideo = remoteVideo.Union(mList
								.Where(m => m.IsRRated)
								.Select(m => new VideoFileModel
								{
									FileName = null, IsLocal = false, IsRContent = m.IsRRated, IsRandom = false, Title = m.Title, MediaId = 0,
									 Category = m.Category,
									 RemoteMediaId = m.Id, MobileFileName = m.MobileContentUrl, 
									ThumbnailUrl = GetImageUrl(m.ThumbnailImageUrl),
									IsSelected = IsAlarm ? alarmFromDb.RemoteMediaId == m.Id : powerNapFromDb.RemoteMediaId == m.Id,
									 DownloadUrl = m.ActualVideoUrl, IsForEveryone = m.UserTypeName.Equals("Everyone") ? true : false
								})).ToList();
						}

                        // Same bracket and random-deselect handling as the audio task, working on
                        // the video staging list.
                        foreach (VideoFileModel videoFileModel in remoteVideo)
                        {
                            string name = videoFileModel.Title.ToUpperInvariant();
                            name = videoFileModel.IsSelected ? "[ " + name + " ]" : name;
                            videoFileModel.Title = name;
                            if (videoFileModel.IsSelected)
                            {
                                VideoFileModel defaultVideoFile = videoFileList.First(a => a.IsRandom);
                                defaultVideoFile.IsSelected = false;
                                defaultVideoFile.Title = "RANDOM VIDEO";
                            }
                            videoFileList.Add(videoFileModel);
                        }
                    });
                    
                    // Both tasks start here and WaitAll blocks the caller until both finish; a
                    // failure in either surfaces as an AggregateException that the catch below
                    // logs.
                    taskAudio.Start();
                    taskVideo.Start();

                    Task.WaitAll(taskAudio, taskVideo);
                    
                }                    
            }
            catch (Exception exception)
            {
                // Failures are reported as warnings and traced, and the method returns normally
                // with whatever the lists held.
                Logger.Report(exception, null, LoggerSeverity.Warning);
                Mvx.Error(exception.ToString());
            }
        }

        /// <summary>
        /// Prefixes the configured image base URL. A blank path uses the no-image placeholder, so
        /// null gives base + "/content/no-image-featured-image.png" and "/img/a.jpg" gives base +
        /// "/img/a.jpg"; no separator is added.
        /// </summary>
        static string GetImageUrl(string imageUrl)
        {
            return ServicesConfiguration.VideoImagesBaseUrl + (string.IsNullOrWhiteSpace(imageUrl) ? "/content/no-image-featured-image.png" : imageUrl);
        }

        /// <summary>
        /// Used with AddNewPowerNapData to replace the stored power nap with a new record.
        /// </summary>
        public void ClearPowerNapData()
        {
            _powerNapDataService.Clear();
        }

        public void AddNewPowerNapData(PowerNap powerNap)
        {
            _powerNapDataService.Insert(powerNap);
        }

        /// <summary>
        /// If no entry is marked in the list that matches the stored media kind, marks the random
        /// entry of that list. Only IsSelected changes: the title brackets stay as they are and
        /// nothing is saved. The video check returns early, so at most one list is touched.
        /// </summary>
        public void EnsureMediaSelected()
        {
            PowerNap powerNapSelected = CurrentPowerNap();
            Alarm alarmSelected = new Alarm();
            if (IsAlarm)
            {
                alarmSelected = CurrentAlarm();
            }
            bool isAudio = IsAlarm ? alarmSelected.IsAudio : powerNapSelected.IsAudio;

            if (VideoFiles != null)
                if (!VideoFiles.Any(v => v.IsSelected) && !isAudio)
                {
                    VideoFiles.FirstOrDefault(v => v.IsRandom == true).IsSelected = true;
                    return;
                }

            if ((AudioFiles != null && !AudioFiles.Any(v => v.IsSelected)) && isAudio)
            {
                AudioFiles.FirstOrDefault(v => v.IsRandom == true).IsSelected = true;
            }
        }

        /// <summary>
        /// Copies only the media-related fields onto the stored alarm for _id and saves it. It then
        /// mirrors the same fields onto Session.Alarm when one exists, so CurrentAlarm reflects the
        /// change. With _id -1, neither the store nor the session is touched.
        /// </summary>
        public void UpdateAlarm(Alarm alarm)
        {
            if(_id == -1)
            {
                return;
            }
            Alarm alarmFromDb = _alarmDataService.Get(_id);
            alarmFromDb.IsAudio = alarm.IsAudio;
            alarmFromDb.FileName = alarm.FileName;
            alarmFromDb.IsRandom = alarm.IsRandom;
            alarmFromDb.MediaId = alarm.MediaId;
            alarmFromDb.RemoteMediaId = alarm.RemoteMediaId;
            alarmFromDb.MobileContentUrl = alarm.MobileContentUrl;
            alarmFromDb.RemoteMediaTitle = alarm.RemoteMediaTitle;
            alarmFromDb.IsRRated = alarm.IsRRated;
            alarmFromDb.IsForEveryone = alarm.IsForEveryone;
            _alarmDataService.Update(alarmFromDb);

            if (Session.Alarm == null) return;

            Session.Alarm.IsAudio = alarm.IsAudio;
            Session.Alarm.FileName = alarm.FileName;
            Session.Alarm.IsRandom = alarm.IsRandom;
            Session.Alarm.MediaId = alarm.MediaId;
            Session.Alarm.RemoteMediaId = alarm.RemoteMediaId;
            Session.Alarm.MobileContentUrl = alarm.MobileContentUrl;
            Session.Alarm.RemoteMediaTitle = alarm.RemoteMediaTitle;
            Session.Alarm.IsRRated = alarm.IsRRated;
            Session.Alarm.IsForEveryone = alarm.IsForEveryone;
        }

        /// <summary>
        /// Reads the power nap from its data service each time it is called.
        /// </summary>
        public PowerNap CurrentPowerNap()
        {
            return _powerNapDataService.Get();
        }

        /// <summary>
        /// Returns the alarm held in the session, not a fresh copy from the alarm store.
        /// </summary>
        public Alarm CurrentAlarm()
        {
            return Session.Alarm;
        }
		
		/// <summary>
		/// Replaces the saved selection with a random one when it can no longer be offered. A
		/// remote selection missing from the shown list is reset and the list's random entry is
		/// marked. When R content is not allowed, a selection that is missing or R-rated is reset
		/// too. When R content is allowed, a missing local selection is left alone.
		/// </summary>
		public void CorrectSelectedMediaIfNeeded()
		{
			PowerNap powerNapSelected = CurrentPowerNap();
			Alarm alarmSelected = new Alarm();
            if (IsAlarm)
            {
                alarmSelected = CurrentAlarm();
            }
			// Non-zero RemoteMediaId marks a remote selection; the id to look for is then the
			// remote id, otherwise the local MediaId.
			bool isRemote = IsAlarm ? alarmSelected.RemoteMediaId != 0 : powerNapSelected.RemoteMediaId != 0;
			bool isAudio = IsAlarm ? alarmSelected.IsAudio : powerNapSelected.IsAudio;
			int selectedMediaId = IsAlarm ? (isRemote ? alarmSelected.RemoteMediaId : alarmSelected.MediaId) : (isRemote ? powerNapSelected.RemoteMediaId : powerNapSelected.MediaId);
			
			if(isRemote){				
				// For example, a saved remote video with id 7 that the server no longer returned
				// is not in VideoFiles, so random video is marked and saved.
				if(isAudio ? !AudioFiles.Any(a => a.RemoteMediaId == selectedMediaId) : !VideoFiles.Any(a => a.RemoteMediaId == selectedMediaId))
				{
					if(isAudio)
                    {
                        AudioFiles.FirstOrDefault(a => a.IsRandom).IsSelected = true;
                    }
                    else
                    {
                        VideoFiles.FirstOrDefault(a => a.IsRandom).IsSelected = true;
                    }
					
					CorrectSelectedMedia(isAudio);
					return;
				}
			}
			
			// Same PG rule as the list builders: R content is allowed only with an existing rating
			// record that permits it.
			bool isAllowed = false;
			PGRating pgRatingFromDb = _pgRatingDataService.Get();
			if(pgRatingFromDb.Id != 0)
			{
				isAllowed = pgRatingFromDb.AllowRContent; 
			}
			
			// If not allowed for R-Rated - Remove to Random
			if(!isAllowed)
			{
			    if (isAudio)
			    {
			        // Looks the selection up by remote or local id to match how it was saved.
			        AudioFileModel selectedAudio = isRemote ? AudioFiles.FirstOrDefault(a => a.RemoteMediaId == selectedMediaId) : AudioFiles.FirstOrDefault(a => a.MediaId == selectedMediaId);
			        if (selectedAudio == null)
			        {
			            // id not found in dataset, correct it
			            CorrectSelectedMedia(isAudio);
			            return;
			        }
			        // A found item that is R-rated is reset while R content is disallowed.
			        if (selectedAudio != null && selectedAudio.IsRContent)
			        {
			            CorrectSelectedMedia(isAudio);
			        }
			    }
			    else
			    {
			        // Video branch of the same lookup and reset.
			        VideoFileModel selectedVideo = isRemote ? VideoFiles.FirstOrDefault(a => a.RemoteMediaId == selectedMediaId) : VideoFiles.FirstOrDefault(a => a.MediaId == selectedMediaId);
			        if (selectedVideo == null)
			        {
			            // id not found in dataset, correct it
			            CorrectSelectedMedia(isAudio);
			            return;
			        }
			        if (selectedVideo != null && selectedVideo.IsRContent)
			        {
			            CorrectSelectedMedia(isAudio);
			        }
			    }
			}
		}
		
		 /// <summary>
		 /// Saves a random selection of the given kind. The alarm path goes through UpdateAlarm and
		 /// is skipped when _id is -1; the power-nap path clears the stored data and inserts a
		 /// fresh record. FileName uses the same text as the unselected random entry titles.
		 /// </summary>
		 private void CorrectSelectedMedia(bool selectionIsAudio)
        {
            if (IsAlarm)
            {
                UpdateAlarm(
                    new Alarm
                    {
                        FileName = selectionIsAudio ? "RANDOM AUDIO" : "RANDOM VIDEO",
                        IsAudio = selectionIsAudio,
                        IsRandom = true,
                        MediaId = 0,
                        RemoteMediaId = 0,
                        MobileContentUrl = null,
                        ThumbnailImageUrl = null
                    });
            }
            else
            {
                ClearPowerNapData();
                AddNewPowerNapData(new PowerNap { FileName = selectionIsAudio ? "RANDOM AUDIO" : "RANDOM VIDEO", IsAudio = selectionIsAudio, IsRandom = true, RemoteMediaId = 0, MediaId = 0, MobileContentUrl = null, ThumbnailImageUrl = null });
            }
        }
    }
}
