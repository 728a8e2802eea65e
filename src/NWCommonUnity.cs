/*
 * Builds four resolution choices at 100%, 75%, 50% and 25% of the widest resolution
 * Screen.resolutions reports. When none is reported, the window size from the first such call is
 * cached and used instead.
 */
using System.Collections.Generic;
using UnityEngine;
using NWCommon.Container;
using NWCommon.Model;

public class NWCommonUnity {
	public static int screenMaxWidth = 0;
	public static int screenMaxHeight = 0;
	
	public static Touple<int, int>[] GetResolutions(){
		List<Touple<int,int>> list = new List<Touple<int, int>> ();

		int width = 0;
		int height= 0;
		foreach(Resolution r in Screen.resolutions) {
			if(r.width > width) {
				width = r.width;
				height = r.height;
			}
		}
		if (width == 0) {
			if(screenMaxWidth==0){
				screenMaxWidth = Screen.width;
				screenMaxHeight = Screen.height;
			}
			width = screenMaxWidth;
			height = screenMaxHeight;
		}
		
		foreach (float x in new float[]{1.0f, 0.75f, 0.5f, 0.25f}) {
			// The cast truncates: 1366×768 at 0.75 gives 1024×576.
			list.Add (new Touple<int, int>((int)(x * (float)width), (int)(x * (float)height)));
		}

		return list.ToArray ();
	}
}
