using System.IO;
using System.Text.Json;
using System.Threading;
using Evvezo.Utils;
using Firebase.Analytics;
using Firebase.RemoteConfig;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 15-17: FirebaseHelper as the example's scene starts it.
/// </summary>
public class AnalyticsTests {
	[Fact]
	public void StartUpSetsRemoteConfigDefaultsAndHandlesTheFetchOnTheMainThread () {
		Helpers.Start ();
		// The fetch's result waits in the main thread's queue until a frame runs it.
		for (int i = 0; i < 500 && Helpers.Count ("[Log] Remote data loaded and ready") == 0; i++) {
			// Five hundred tries of 10 ms give the fetch about five seconds.
			Thread.Sleep (10);
			Engine.Frame ();
		}
		// Earlier scenes' start-ups may log here too, so each line is looked for, not counted.
		Assert.Contains ("[Log] RemoteConfig configured and ready!", Helpers.Output.ToString ());
		Assert.Contains ("[Log] Remote data loaded and ready", Helpers.Output.ToString ());
		Assert.Equal (0, FirebaseRemoteConfig.Defaults ["config_test_int"]);
	}

	[Fact]
	public void UserPropertiesAreSentOnlyWithAnalyticsOn () {
		Helpers.Start ();
		FirebaseAnalytics.UserProperties.Clear ();
		FirebaseHelper.SetLevel (3);
		FirebaseHelper.IncreaseSongEnds ();
		Assert.Equal ("3", FirebaseAnalytics.UserProperties [FirebaseHelper.LEVEL]);
		Assert.Equal ("1", FirebaseAnalytics.UserProperties ["SongEnds"]);

		// With the flag off, none of the calls below may reach the user properties.
		AnalyticsHelper.Instance.useFirebaseAnalytics = false;
		FirebaseAnalytics.UserProperties.Clear ();
		FirebaseHelper.SetLevel (4);
		FirebaseHelper.SetNumWins (1);
		FirebaseHelper.IncreaseSongEnds ();
		Assert.Empty (FirebaseAnalytics.UserProperties);
	}

	[Fact]
	public void PauseAddsTheTimesToTheProfileWhichTheNextStartReadsBack () {
		ComposerScene scene = Helpers.Start ();
		FirebaseHelper.IncreaseSongStarts ();
		FirebaseHelper.MarkGameplayStart ();
		scene.Tap ("wait 2");
		scene.Tap ("pause");
		scene.Tap ("resume");
		FirebaseHelper.MarkGameplayEnd ();
		scene.Tap ("wait 1");
		scene.Tap ("pause");
		JsonElement profile = JsonDocument.Parse (File.ReadAllText (Path.Combine (Helpers.Folder, "firebaseprofile.dat"))).RootElement;
		Assert.Equal (183 / 60f, profile.GetProperty ("totalSeconds").GetSingle (), 3);
		Assert.Equal (122 / 60f, profile.GetProperty ("playSeconds").GetSingle (), 3);

		Helpers.Start (true);
		FirebaseHelper.IncreaseSongStarts ();
		// The first start counted one song start. The profile saved on pause carries that count,
		// so this start is the second.
		Assert.Equal ("2", FirebaseAnalytics.UserProperties ["SongStarts"]);
	}
}
