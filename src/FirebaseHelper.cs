/*
 * Keeps a small play profile (total and gameplay seconds, plus ad and song counters) in static
 * fields, writes it to a local file on pause, and mirrors each counter to Firebase Analytics as a
 * user property when the analytics flag allows it. Each Increase method loads the profile if
 * needed, bumps one field and forwards the new total to its Set method, so local counting goes on
 * even when that Set call returns early. Time is measured with realtimeSinceStartup marks that the
 * pause handler and MarkGameplayStart/End move forward. InitFirebase checks dependencies before
 * setting Remote Config defaults, and FetchDataAsync fetches values and hands the result to the
 * main thread for activation and logging.
 */
using Evvezo.Utils;
using Firebase;
using Firebase.Analytics;
using Firebase.RemoteConfig;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Debug = UnityEngine.Debug;

internal class FirebaseHelper : SingletonMono<FirebaseHelper>
{
    /// <summary>
    /// Names of the user properties; several Set methods further down pass their own string
    /// literals instead of constants from here.
    /// </summary>
    public const string LEVEL = "Level";
    public const string NUM_BOUGHT_SONGS = "NumBoughtSongs";
    public const string NUM_PLAYS = "NumPlays";
    public const string NUM_STARS = "NumStars";
    public const string NUM_CROWNS = "NumCrowns";
    public const string NUM_WINS = "NumWins";
    public const string NUM_LOSES = "NumLoses";
    public const string FACEBOOK_ID = "FacebookID";

    [System.Serializable]
    class Profile
    {
        /// <summary>
        /// Seconds and counts are cumulative across sessions because the profile is read from and
        /// written to FILE_NAME.
        /// </summary>
        public float totalSeconds;
        public float playSeconds;
        public int interstitials;
        public int rewardedVideos;
        public int songStarts;
        public int songEnds;
    }

    const string FILE_NAME = "firebaseprofile.dat";

    /// <summary>
    /// Null until Start or the first Increase call loads it, which is why every Increase method
    /// checks for null first.
    /// </summary>
    static Profile profile;
    /// <summary>
    /// realtimeSinceStartup at the start of the span not yet added to totalSeconds.
    /// </summary>
    static float startTime;
    /// <summary>
    /// Start of the gameplay span not yet added to playSeconds; it only matters while playing is
    /// true.
    /// </summary>
    static float gameplayStartTime;
    static bool playing;

    static bool isFirebaseInitialized;

    /// <summary>
    /// Stays UnavailableOther until the continuation in InitFirebase stores the real check result.
    /// </summary>
    static DependencyStatus dependencyStatus = DependencyStatus.UnavailableOther;

    public static void MarkGameplayStart()
    {
        // Calling this twice without MarkGameplayEnd loses the time between the two calls, because
        // the mark is overwritten.
        gameplayStartTime = Time.realtimeSinceStartup;
        playing = true;
    }

    /// <summary>
    /// Adds the play time since the start or the last pause or resume, then clears the flag; the
    /// profile is written at the next pause.
    /// </summary>
    public static void MarkGameplayEnd()
    {
        // A second end call adds nothing, since playing is already false.
        if (playing)
        {
            IncreasePlayTime(Time.realtimeSinceStartup - gameplayStartTime);
        }
        playing = false;
    }

    void Start()
    {
        // Until Start runs, startTime keeps its default of 0, so the first span is measured from
        // that value.
        LoadProfile();
        startTime = Time.realtimeSinceStartup;
    }

    static void LoadProfile()
    {
        profile = FileUtilities.DeserializeObjectFromFile<Profile>(FILE_NAME);
        // When deserialization yields null, a new profile with every counter at zero is used.
        if (profile == null)
        {
            profile = new Profile();
        }
    }

    static void SaveProfile()
    {
        // With no loaded profile nothing is written, so the file is never overwritten with null.
        if (profile != null)
        {
            FileUtilities.SerializeObjectToFile<Profile>(profile, FILE_NAME);
        }
    }

    /// <summary>
    /// Total time is added only on pause, and both start marks move to "now" on pause and on
    /// resume, so each span counts once and background time never counts. If startTime is 10 and a
    /// pause comes at 70, 60 s is added; a resume at 100 resets it, and a pause at 130 adds only 30
    /// more.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        // The clock is read once so the total span and the play span end at the same instant.
        float time = Time.realtimeSinceStartup;
        if (pause)
        {
            IncreaseTotalTime(time - startTime);
            startTime = time;
            if (playing)
            {
                IncreasePlayTime(time - gameplayStartTime);
                gameplayStartTime = time;
            }
            // This is the only place the profile is written, so counters bumped since the last
            // pause are saved here.
            SaveProfile();
        }
        else
        {
            startTime = time;
            if (playing)
            {
                gameplayStartTime = time;
            }
        }
    }

    public static void SetFacebookId(string facebookId)
    {
        // Every Set method returns early when this flag is off; values go out as strings because
        // SetUserProperty takes a string.
        if (!AnalyticsHelper.Instance.useFirebaseAnalytics)
        {
            return;
        }

        FirebaseAnalytics.SetUserProperty(FACEBOOK_ID, facebookId);
        
    }

    public static void SetNumBoughtSongs(int n)
    {
        if (!AnalyticsHelper.Instance.useFirebaseAnalytics)
        {
            return;
        }

        FirebaseAnalytics.SetUserProperty(NUM_BOUGHT_SONGS, n.ToString());
        
    }

    public static void SetLevel(int n)
    {
        if (!AnalyticsHelper.Instance.useFirebaseAnalytics)
        {
            return;
        }

        FirebaseAnalytics.SetUserProperty(LEVEL, n.ToString());
    }

    public static void SetNumPlays(int n)
    {
        if (!AnalyticsHelper.Instance.useFirebaseAnalytics)
        {
            return;
        }

        FirebaseAnalytics.SetUserProperty(NUM_PLAYS, n.ToString());
        
    }

    public static void SetNumStars(int n)
    {
        if (!AnalyticsHelper.Instance.useFirebaseAnalytics)
        {
            return;
        }

        FirebaseAnalytics.SetUserProperty(NUM_STARS, n.ToString());
        
    }

    public static void SetNumCrowns(int n)
    {
        if (!AnalyticsHelper.Instance.useFirebaseAnalytics)
        {
            return;
        }

        FirebaseAnalytics.SetUserProperty(NUM_CROWNS, n.ToString());
        
    }

    public static void SetNumWins(int n)
    {
        if (!AnalyticsHelper.Instance.useFirebaseAnalytics)
        {
            return;
        }

        FirebaseAnalytics.SetUserProperty(NUM_WINS, n.ToString());
        
    }

    public static void SetNumLoses(int n)
    {
        if (!AnalyticsHelper.Instance.useFirebaseAnalytics)
        {
            return;
        }

        FirebaseAnalytics.SetUserProperty(NUM_LOSES, n.ToString());
        
    }

    public static void SetDiamonds(int n)
    {
        if (!AnalyticsHelper.Instance.useFirebaseAnalytics)
        {
            return;
        }

        FirebaseAnalytics.SetUserProperty("Diamonds", n.ToString());
       
    }

    public static void SetInterstitials(int n)
    {
        if (!AnalyticsHelper.Instance.useFirebaseAnalytics)
        {
            return;
        }

        FirebaseAnalytics.SetUserProperty("Interstitial", n.ToString());
        
    }

    public static void IncreaseInterstitials()
    {
        if (profile == null)
        {
            LoadProfile();
        }
        // The local count rises even when SetInterstitials returns early, so a later send reports
        // the full total: three ads shown with analytics off, then one with it on, sends 4.
        ++profile.interstitials;
        SetInterstitials(profile.interstitials);
    }

    public static void SetRewardedVideos(int n)
    {
        if (!AnalyticsHelper.Instance.useFirebaseAnalytics)
        {
            return;
        }

        FirebaseAnalytics.SetUserProperty("RewardedVideos", n.ToString());
        
    }

    public static void IncreaseRewardedVideos()
    {
        if (profile == null)
        {
            LoadProfile();
        }
        ++profile.rewardedVideos;
        SetRewardedVideos(profile.rewardedVideos);
    }

    public static void SetSongStarts(int n)
    {
        if (!AnalyticsHelper.Instance.useFirebaseAnalytics)
        {
            return;
        }

        FirebaseAnalytics.SetUserProperty("SongStarts", n.ToString());
        
    }

    public static void IncreaseSongStarts()
    {
        if (profile == null)
        {
            LoadProfile();
        }
        ++profile.songStarts;
        SetSongStarts(profile.songStarts);
    }

    public static void SetSongEnds(int n)
    {
        if (!AnalyticsHelper.Instance.useFirebaseAnalytics)
        {
            return;
        }

        FirebaseAnalytics.SetUserProperty("SongEnds", n.ToString());
        
    }

    public static void IncreaseSongEnds()
    {
        if (profile == null)
        {
            LoadProfile();
        }
        ++profile.songEnds;
        SetSongEnds(profile.songEnds);
    }

    public static void SetTotalTime(float time)
    {
        if (!AnalyticsHelper.Instance.useFirebaseAnalytics)
        {
            return;
        }

        FirebaseAnalytics.SetUserProperty("TotalTime", time.ToString());        
    }

    public static void IncreaseTotalTime(float time)
    {
        if (profile == null)
        {
            LoadProfile();
        }
        // The running total is sent, not the delta: adding 60 s to a stored 100 s sends 160.
        profile.totalSeconds += time;
        SetTotalTime(profile.totalSeconds);
    }

    public static void SetPlayTime(float time)
    {
        if (!AnalyticsHelper.Instance.useFirebaseAnalytics)
        {
            return;
        }

        FirebaseAnalytics.SetUserProperty("PlayTime", time.ToString());

    }

    public static void IncreasePlayTime(float time)
    {
        if (profile == null)
        {
            LoadProfile();
        }
        profile.playSeconds += time;
        SetPlayTime(profile.playSeconds);
    }

    public static void InitFirebase()
    {
        // The continuation runs once the check finishes; only an Available status goes on to set
        // the Remote Config defaults.
        FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith((task) =>
        {
            dependencyStatus = task.Result;
            if (dependencyStatus == DependencyStatus.Available)
            {
                InitializeFirebase();
            }
            else
            {
                Debug.LogError("Could not resolve all Firebase dependencies: " + dependencyStatus);
            }
        });
    }

    // Handle initialization of the necessary firebase modules:
    static void InitializeFirebase()
    {
        System.Collections.Generic.Dictionary<string, object> defaults =
          new System.Collections.Generic.Dictionary<string, object>();

        // These are the values that are used if we haven't fetched data from the
        // server
        // yet, or if we ask for values that the server doesn't have:
        defaults.Add("config_test_int", 0);

        FirebaseRemoteConfig.SetDefaults(defaults);
        Debug.Log("RemoteConfig configured and ready!");
        isFirebaseInitialized = true;
    }

    public static void FetchDataAsync()
    {
        Debug.Log("Fetching data...");
        // A zero cache expiration asks the server for fresh values instead of reusing cached ones.
        Task fetchTask = FirebaseRemoteConfig.FetchAsync(System.TimeSpan.Zero);

        fetchTask.ContinueWith((t) =>
        {
            // Only a faulted task is flagged here; the details of the status are read later from
            // FirebaseRemoteConfig.Info.
            bool isFailed = false;

            if (t.IsFaulted)
            {
                isFailed = true;
            }

            // The continuation may run off the main thread, so FetchComplete is queued to run on
            // it.
            DoOnMainThread.Instance.QueueOnMainThread(() => { FetchComplete(isFailed); });
        });

    }

    /// <summary>
    /// Logs the fault flag, then decides by LastFetchStatus whether or not the task faulted; only
    /// Success activates the fetched values, so later reads return them.
    /// </summary>
    static void FetchComplete(bool isFaulted)
    {
        if (isFaulted)
        {
            Debug.Log("Fetch encountered an error.");
        }
        var info = FirebaseRemoteConfig.Info;
        switch (info.LastFetchStatus)
        {
            case LastFetchStatus.Success:
                FirebaseRemoteConfig.ActivateFetched();
                Debug.Log(string.Format("Remote data loaded and ready (last fetch time {0}).",
                               info.FetchTime));
                break;
            case LastFetchStatus.Failure:
                // Failure reasons other than Error and Throttled log nothing.
                switch (info.LastFetchFailureReason)
                {
                    case FetchFailureReason.Error:
                        Debug.Log("Fetch failed for unknown reason");
                        break;
                    case FetchFailureReason.Throttled:
                        Debug.Log("Fetch throttled until " + info.ThrottledEndTime);
                        break;
                }
                break;
            case LastFetchStatus.Pending:
                Debug.Log("Latest Fetch call still pending.");
                break;
        }
    }
}
