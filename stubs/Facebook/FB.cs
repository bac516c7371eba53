// Stand-in for the Facebook sign-in SDK: Init calls back at once and sets IsInitialized;
// FetchDeferredAppLinkData answers the deep link the host seeds, or none.
namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result);

	public interface IAppLinkResult
	{
		string TargetUrl { get; }
	}

	public class AppLinkResult : IAppLinkResult
	{
		public string TargetUrl { get; set; }
	}

	public static class FB
	{
		/// <summary>The deferred deep link the host seeds (null: none).</summary>
		public static string DeferredAppLink;
		public static bool IsInitialized { get; private set; }

		public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity, string authResponse)
		{
			IsInitialized = true;
			onInitComplete?.Invoke();
		}

		public static void ActivateApp() { }

		public static void Reset()
		{
			IsInitialized = false;
			DeferredAppLink = null;
		}

		public static class Mobile
		{
			public static void FetchDeferredAppLinkData(FacebookDelegate<IAppLinkResult> callback)
			{
				callback?.Invoke(new AppLinkResult { TargetUrl = DeferredAppLink });
			}
		}
	}
}
