using System;
namespace GoogleMobileAds.Api
{
    // Event args for custom native template ad load actions.
    public class CustomNativeEventArgs : EventArgs
    {
        /// <summary>
        /// nativeAd is filled in afterwards through its setter.
        /// </summary>
        public CustomNativeEventArgs() { }

        /// Custom native template ad.
        public CustomNativeTemplateAd nativeAd { get; set; }
    }

}
