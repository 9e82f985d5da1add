/*
 * Exposes two methods to scripts in an Android WebView, and each forwards its string argument to a
 * static callback that the hosting code assigns.
 */
using System;
using Android.Webkit;
using Java.Interop;

namespace LorviDor.TV
{
    public class JSInterface : Java.Lang.Object
    {

        /// <summary>
        /// Both callbacks are static, so one handler serves every instance, and an unassigned
        /// callback turns the script call into a no-op.
        /// </summary>
        public static Action<string> Execute;
        public static Action<string> LoadVideo;

        [JavascriptInterface, Export]
        public void DoExecuteScript(string arg)
        {
            Execute?.Invoke(arg);
        }
        [JavascriptInterface, Export]
        public void LoadNewVideo(string index)
        {
            LoadVideo?.Invoke(index);
        }
    }
}
