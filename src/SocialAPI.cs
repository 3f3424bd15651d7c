/*
 * Works out which store installed the app from the Android installer package name and caches the
 * result in a static field, so the Java calls run at most once.
 */
using UnityEngine;

public class SocialAPI : MonoBehaviour {
	public enum Platform { Unset,Google,Amazon,AltAndroid,IOS,NotMobile }

	private static SocialAPI.Platform platform = SocialAPI.Platform.Unset;

	public static SocialAPI.Platform CheckPlatform(){
		if(platform==Platform.Unset){
			// AltAndroid stays when running in the editor, when the Java calls throw, or when the
			// name matches neither check.
			platform=Platform.AltAndroid;
			if(!Application.isEditor){
				try{
					AndroidJavaClass UnityPlayer=new AndroidJavaClass("com.unity3d.player.UnityPlayer");
					AndroidJavaObject currentActivity=UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
					AndroidJavaObject pm=currentActivity.Call<AndroidJavaObject>("getPackageManager");
					string pkg=pm.Call<string>("getInstallerPackageName",Application.identifier);
					if(pkg==null){ pkg=string.Empty; }
					if(pkg.Contains("amazon")){
						platform=Platform.Amazon;
					} else if(pkg.Contains("google")||pkg.Contains("android")){
						platform=Platform.Google;
					}
				
				} catch(System.Exception ex){
					Debug.Log("Failed to get platform: "+ex.ToString());
				}
			}
		}
		return platform;
	}
	
}
