using System;
using UnityEngine;
namespace Syvotor
{
    /// <summary>
    /// Use this prefab to display non interactive banner ads in your game
    /// </summary>
    public class DBannerAd : DBaseAd
    {
        #region Variables

        #region Constants

        /// <summary>
        /// In seconds. Start raises any smaller refreshAfterSeconds to this value.
        /// </summary>
        private const float MIN_REFRESH_RATE = 15;

        #endregion

        #region Public
        /// <summary>
        /// The rectangle inside which the ad will be loaded
        /// Values are relative to the screen width/height
        /// For eg: a point at 100% on the width and 25% on the height will be written as: (1, 0.25)
        /// </summary>
        public Rect adPos;
        /// <summary>
        /// The alignment of the Ad relative to the rectangle it was assigned
        /// </summary>
        public AdAlignment adAlignment = AdAlignment.Center;
        /// <summary>
        /// Check this value if you want the ad to be refreshed automatically every few seconds
        /// </summary>
        public bool autoRefresh = false;
        /// <summary>
        /// Value in seconds after which the ad should be refreshed
        /// if autoRefresh is set to true
        /// Range: 15 to infinity
        /// </summary>
        public float refreshAfterSeconds = 30;
        #endregion

        #region Private
        private float timeSinceLoad;
        #endregion

        #endregion

        #region Interface

        #region Overriden from DBaseAd
        internal override AdAlignment GetAlignment()
        {
            return adAlignment;
        }

        internal override Rect GetAdDimensions()
        {
            return adPos;
        }

        internal override bool IsBanner()
        {
            return true;
        }

        #endregion

        #region From MonoBehaviour
        protected sealed override void Start()
        {
            base.Start();

            if (refreshAfterSeconds < MIN_REFRESH_RATE)
                refreshAfterSeconds = MIN_REFRESH_RATE;

            // Starting the timer at the full interval means the first Update with autoRefresh set
            // loads an ad straight away.
            timeSinceLoad = refreshAfterSeconds;
        }

        protected sealed override void Update()
        {
            base.Update();

            if (autoRefresh)
            {
                if (timeSinceLoad >= refreshAfterSeconds)
                {
                    // While a load is pending LoadAd returns early, but the timer keeps running.
                    // It is reset only when a load succeeds or fails, so at most one request is in
                    // flight.
                    LoadAd();
                }

                timeSinceLoad += Time.deltaTime;
            }
        }
        #endregion

        #region Overriden from DBaseAd
        internal sealed override void AdLoaded()
        {
            base.AdLoaded();
            timeSinceLoad = 0;
        }

        internal sealed override void AdLoadFailed(string error)
        {
            base.AdLoadFailed(error);
            // A failure also restarts the interval, so a failing server is retried every
            // refreshAfterSeconds and not every frame.
            timeSinceLoad = 0;
        }

        internal sealed override bool GUIPrintAd(Rect adPos, Texture2D tex, GUIStyle adGUIStyle)
        {
            // Draws at finalAdPos and ignores the adPos parameter. The invisible button over the
            // same area reports a tap.
            GUI.DrawTexture(finalAdPos, tex);
            return GUI.Button(finalAdPos, string.Empty, adGUIStyle);
        }

        #endregion
        #endregion
    }
}
