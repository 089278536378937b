// Stand-in for the Firebase SDK (app, analytics, remote config). No server is behind it: the
// dependency check passes, user properties are kept and printed, and a fetch succeeds at once.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Firebase {
	public enum DependencyStatus { Available, UnavailableOther }

	public static class FirebaseApp {
		public static Task<DependencyStatus> CheckAndFixDependenciesAsync () {
			return Task.FromResult (DependencyStatus.Available);
		}
	}
}

namespace Firebase.Analytics {
	public static class FirebaseAnalytics {
		/// <summary>The last value sent for each property.</summary>
		public static readonly Dictionary<string, string> UserProperties = new Dictionary<string, string> ();

		public static void SetUserProperty (string name, string property) {
			UserProperties [name] = property;
			Console.WriteLine ("[Analytics] " + name + " = " + property);
		}
	}
}

namespace Firebase.RemoteConfig {
	public enum LastFetchStatus { Pending, Success, Failure }

	public enum FetchFailureReason { Error, Throttled }

	public class ConfigInfo {
		public LastFetchStatus LastFetchStatus;
		public FetchFailureReason LastFetchFailureReason;
		public DateTime FetchTime;
		public DateTime ThrottledEndTime;
	}

	public static class FirebaseRemoteConfig {
		static bool fetched;

		public static ConfigInfo Info { get; private set; } = new ConfigInfo ();
		/// <summary>The values in force, as no fetch brings others.</summary>
		public static IDictionary<string, object> Defaults { get; private set; } = new Dictionary<string, object> ();

		public static void SetDefaults (IDictionary<string, object> values) {
			Defaults = new Dictionary<string, object> (values);
		}

		/// <summary>Records a successful fetch at this time.</summary>
		public static Task FetchAsync (TimeSpan cacheExpiration) {
			fetched = true;
			Info = new ConfigInfo { LastFetchStatus = LastFetchStatus.Success, FetchTime = DateTime.Now };
			return Task.CompletedTask;
		}

		/// <summary>
		/// True when a fetch was waiting; with no server behind it, the values in force stay the
		/// defaults.
		/// </summary>
		public static bool ActivateFetched () {
			bool activated = fetched;
			fetched = false;
			return activated;
		}
	}
}
