/*
 * Shared logic for on-screen ads: requesting, positioning, drawing, click handling and pixel
 * reporting. Subclasses supply the ad rectangle, the alignment, the banner flag and the GUI
 * drawing. LoadAd checks readiness and bounds, then attaches an AdLoader that later calls back
 * AdLoaded or AdLoadFailed. AdLoaded hands off to ShowAd, which fixes finalAdPos and tex for
 * OnGUI. showAd records whether the last request was to load or to close, so a load that finishes
 * after CloseAd is dropped. currentAd is disposed whenever it is replaced or closed, or when the
 * component is destroyed.
 */
using System;
using UnityEngine;
namespace Syvotor
{
    /// <summary>
    /// BaseAd prefab that is inherited by the interstitial and banner ads
    /// Has various utility methods to make it easier to deal with removing a currently displayed
    /// ad to loading another one.
    /// </summary>
    public abstract class DBaseAd : MonoBehaviour
    {
        #region Variables

        #region Constants
        internal const float gifSpeed = 1.0f;
        #endregion

        #region Variables that can be set from the Inspector
        /// <summary>
        /// Your publisher Id
        /// </summary>
        public string publisherId = "1234";

        [HideInInspector]
        /// <summary>
        /// The gender of the user to which the ad is displayed
        /// </summary>
        public Gender userGender = Gender.Unknown;
        [HideInInspector]
        /// <summary>
        /// The age of the user to which the ad is displayed
        /// </summary>
        public int userAge = -1;
        #endregion

        #region Internal
        internal string requestParams;
        internal Rect finalAdPos;
        internal Advertisement currentAd;
        #endregion

        #region Private
        private GUIStyle adGUIStyle;
        /// <summary>
        /// Texture drawn by OnGUI. It stays null, and nothing is drawn, until ShowAd sets it.
        /// </summary>
        private Texture2D tex;
        /// <summary>
        /// Set while a load is in flight so LoadAd does not start a second one. Cleared by AdLoaded
        /// and CloseAd.
        /// </summary>
        private AdLoader adLoader;
        /// <summary>
        /// Set when LoadAd is called before UrlBuilder is ready. Update retries the load once it is
        /// ready.
        /// </summary>
        private bool loadSoon;
        /// <summary>
        /// True after LoadAd and false after CloseAd. AdLoaded reads it to decide whether to show
        /// or drop the finished ad.
        /// </summary>
        private bool showAd;
        #endregion

        #endregion

        #region Interface

        #region Internal
        internal abstract bool GUIPrintAd(Rect adPos, Texture2D tex, GUIStyle adGUIStyle);

        internal abstract Rect GetAdDimensions();

        internal abstract bool IsBanner();

        internal abstract AdAlignment GetAlignment();
        #endregion

        #region From MonoBehaviour

        protected virtual void Start()
        {
            currentAd = null;
            adGUIStyle = new GUIStyle();

            if (publisherId != null && publisherId != string.Empty)
                UrlBuilder.GetInstance(publisherId);
        }

        protected virtual void Update()
        {
            if (currentAd != null)
            {
                // Only animated ads change texture over time. A static ad keeps the tex set in
                // ShowAd.
                if (currentAd is GifAdvertisement)
                {
                    currentAd.Update();
                    tex = currentAd.tex;
                }
            }

            if (loadSoon)
            {
                if (UrlBuilder.GetInstance().isReady)
                {
                    loadSoon = false;
                    LoadAd();
                }
            }
        }

        protected void OnGUI()
        {
            if (tex != null)
            {
                if (GUIPrintAd(finalAdPos, tex, adGUIStyle))
                {
                    AdClicked();
                }
            }
        }

        #endregion

        #region Exposed To User
        /// <summary>
        /// Call this method to request for an ad to be loaded
        /// and displayed from the next frame onwards
        /// </summary>
        public void LoadAd()
        {
            // Set before the early returns, so a repeated call during a load still marks the ad to
            // be shown.
            showAd = true;
            if (adLoader != null)
                return;

            if (!UrlBuilder.GetInstance(publisherId).isReady)
            {
                loadSoon = true;
                return;
            }

            var adExtent = GetAdDimensions();

            // Checks that the relative rectangle lies within the unit square, with a small
            // tolerance for rounding. For example, x 0.5 with width 0.6 gives 0.5 + 0.6 − 1 = 0.1,
            // which is above 0.001, so the load fails.
            if (adExtent.x + adExtent.width - 1.0f > 0.001f ||
                adExtent.y + adExtent.height - 1.0f > 0.001f ||
                adExtent.x < -0.0001f || adExtent.y < -0.0001f)
            {
                AdLoadFailed("Ad space outside the screen");
                return;
            }
            var screenExtents = RelativeToScreen(adExtent);
            // The pixel size of the space is snapped together with the banner flag. A result with
            // x of 0 is treated as no ad size fitting.
            var adSize = UrlBuildUtils.SnapAdSize(new Vector2(screenExtents.width, screenExtents.height), IsBanner());

            if (adSize.x == 0)
            {
                AdLoadFailed("Ad space too small");
                return;
            }
            
            // parent and adSize are filled in within this same call, before the loader's first
            // Update starts its request.
            gameObject.AddComponent<AdLoader>();
            adLoader = gameObject.GetComponent<AdLoader>();
            adLoader.parent = this;

            adLoader.adSize = adSize;
        }

        private Rect RelativeToScreen(Rect relativePos)
        {
            return new Rect(relativePos.x * Screen.width,
                relativePos.y * Screen.height,
                relativePos.width * Screen.width,
                relativePos.height *  Screen.height);
        }

        /// <summary>
        /// Call this method to remove the ad from the screen
        /// </summary>
        public void CloseAd()
        {
            showAd = false;
            if (currentAd != null)
            {
                currentAd.Dispose();
                currentAd = null;
            }
            else if (adLoader != null)
            {
                Destroy(adLoader);
                adLoader = null;
            }
        }
        #endregion

        internal void ShowAd()
        {
            finalAdPos = RelativeToScreen(GetAdDimensions());
            tex = currentAd.tex;

            // Ads more than 1.5 times smaller than the space on both axes are enlarged by the
            // smaller ratio, which keeps their aspect. For example, a 320×480 ad in a 1080×1702
            // space gives ratios 3.375 and about 3.55, so it becomes 1080×1620. If either ratio is
            // 1.5 or below, the reported size is kept.
            Vector2 ratio = new Vector2(finalAdPos.width / currentAd.size.x, finalAdPos.height / currentAd.size.y);
            if (ratio.x > 1.5f && ratio.y > 1.5f)
            {
                if (ratio.x > ratio.y)
                    currentAd.size = currentAd.size * ratio.y;
                else
                    currentAd.size = currentAd.size * ratio.x;
            }

            // The position is taken from the whole space before size is replaced with the ad's
            // size, so the ad sits inside the space as GetAlignment requires.
            finalAdPos.position = AlignAd(finalAdPos, currentAd.size);
            finalAdPos.size = currentAd.size;

            OnAdShown();
            PixelMgr.GetInstance().AddPixelToSend(UrlBuilder.BuildImpressionPixelUrl(
                publisherId,
                currentAd.size,
                currentAd.response_json,
                userGender,
                userAge));
        }

        /// <summary>
        /// Returns the top-left corner for an ad of adSize inside adPos, in GUI coordinates where y
        /// grows downward. Any alignment not matched above falls through to bottom-right.
        /// </summary>
        private Vector2 AlignAd(Rect adPos, Vector2 adSize)
        {
            AdAlignment alignment = GetAlignment();

            if (alignment == AdAlignment.TopLeft)
                return adPos.position;
            if (alignment == AdAlignment.TopCenter)
                return new Vector2(adPos.center.x - adSize.x * 0.5f, adPos.y);
            if (alignment == AdAlignment.TopRight)
                return new Vector2(adPos.xMax - adSize.x, adPos.y);
            if (alignment == AdAlignment.CenterLeft)
                return new Vector2(adPos.x, adPos.center.y - adSize.y * 0.5f);
            if (alignment == AdAlignment.Center)
                return adPos.center - adSize * 0.5f;
            if (alignment == AdAlignment.CenterRight)
                return new Vector2(adPos.xMax - adSize.x, adPos.center.y - adSize.y * 0.5f);
            if (alignment == AdAlignment.BottomLeft)
                return new Vector2(adPos.x, adPos.yMax - adSize.y);
            if (alignment == AdAlignment.BottomCenter)
                return new Vector2(adPos.center.x - adSize.x * 0.5f, adPos.yMax - adSize.y);

            //Bottom-right
            return new Vector2(adPos.xMax - adSize.x, adPos.yMax - adSize.y);
        }

        internal void AdClicked()
        {
            Application.OpenURL(currentAd.click_url);
            PixelMgr.GetInstance().AddPixelToSend(UrlBuilder.BuildClickPixelUrl(
                publisherId,
                currentAd.size,
                currentAd.click_url,
                userGender,
                userAge));

            OnAdClicked();
        }

        internal virtual void AdLoaded()
        {
            // Cleared first so that a later LoadAd can start a new loader.
            adLoader = null;
            
            // If CloseAd was called while this load was running, the new ad is disposed instead of
            // shown.
            if (showAd)
                ShowAd();
            else
                CloseAd();
        }

        internal virtual void AdLoadFailed(string error)
        {
            // Only reports the error. Any ad already on screen stays as it was.
            OnAdFailed(error);
        }

        #region Overridable Callbacks

        /// <summary>
        /// Callback method that gets called when the user clicks on an ad
        /// </summary>
        protected virtual void OnAdClicked()
        {
        }

        /// <summary>
        /// Callback method that gets called after the ad appears on the screen
        /// </summary>
        protected virtual void OnAdShown()
        {
        }

        /// <summary>
        /// Callback methods that gets called when the ad fails to render for any reason,
        /// including failing to load the ad.
        /// </summary>
        protected virtual void OnAdFailed(string error)
        {
        }

        #endregion
        #endregion

        #region To Prevent Memory Leaks
        protected void OnDestroy()
        {
            // Releases the current ad's texture or GIF frames when the component goes away.
            if (currentAd != null)
            {
                currentAd.Dispose();
                currentAd = null;
            }
        }
        #endregion
    }
}
