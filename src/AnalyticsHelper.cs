namespace Evvezo.Utils {
	/// <summary>
	/// The scene's analytics setting; with it on, Start brings up Firebase and fetches Remote Config.
	/// </summary>
	public class AnalyticsHelper : SingletonMono<AnalyticsHelper> {
		public bool useFirebaseAnalytics;

		void Start () {
			if (useFirebaseAnalytics) {
				FirebaseHelper.InitFirebase ();
				FirebaseHelper.FetchDataAsync ();
			}
		}
	}
}
