using System;
namespace GoogleMobileAds.Api
{
    // Event args for failed to load events.
    public class AdFailedToLoadEventArgs : EventArgs
    {
        /// <summary>
        /// Message is filled in afterwards through its setter.
        /// </summary>
        public AdFailedToLoadEventArgs() {}

        /// The reason the ad failed to load.
        public string Message { get; set; }
    }
}
