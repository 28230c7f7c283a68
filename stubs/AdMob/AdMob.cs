// A stand-in of the AdMob Android plug-in: it serves no ads, and only says when a banner is asked for and
// when it is removed.
using System;

public enum AdMobAndroidAd { Banner }

public enum AdMobAdPlacement { BottomCenter }

public static class AdMobAndroid {
	public static void createBanner(string adUnitId, AdMobAndroidAd type, AdMobAdPlacement placement) {
		Console.WriteLine("AdMob stand-in: banner "+adUnitId+" asked for at "+placement);
	}

	public static void destroyBanner() {
		Console.WriteLine("AdMob stand-in: banner removed");
	}
}
