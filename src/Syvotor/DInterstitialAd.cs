/*
 * Full-screen interstitial ad. The ad fills the screen apart from a strip left for the close
 * button, is drawn over an optional backdrop, and closes on that button or the Escape key. The
 * strip is at the top in portrait and at the right in landscape, matching GetAdDimensions.
 */
using UnityEngine;
namespace Syvotor
{
    /// <summary>
    /// Use this prefab to display interactive interstitial ads in your game
    /// </summary>
    public class DInterstitialAd : DBaseAd
    {
        #region Variables

        #region Constants
        /// <summary>
        /// Close button position and size as fractions of the screen. At 1080×1920 it covers x
        /// 958.5 to 1012.5 and y 120 to 216, inside the top strip that portrait leaves free above
        /// 217.9.
        /// </summary>
        private const float CLOSE_BTN_POS_X = 0.8875f;
        private const float CLOSE_BTN_POS_Y = 0.0625f;

        private const float CLOSE_BTN_WIDTH = 0.05F;
        private const float CLOSE_BTN_HEIGHT = 0.05F;
        #endregion

        #region Variables that can be set from the Inspector
        public Texture2D backdrop;
        public bool repeatBackdrop;
        public Texture2D closeBtn;
        #endregion
        #endregion

        #region Interface

        #region Internal
        internal override AdAlignment GetAlignment()
        {
            return AdAlignment.Center;
        }

        internal override bool IsBanner()
        {
            return false;
        }

        /// <summary>
        /// Callback method that gets called when the user closes the ad
        /// </summary>
        protected virtual void OnCloseAd()
        {
        }
        #endregion

        #region From MonoBehaviour

        protected sealed override void Start()
        {
            base.Start();

            if (closeBtn == null)
                closeBtn = Resources.Load<Texture2D>("D Close button");
        }

        internal sealed override Rect GetAdDimensions()
        {
            if (Screen.height > Screen.width)
                return new Rect(0, 0.1135f, 1, 0.8865f);
            else
                return new Rect(0, 0, 0.8865f, 1);
        }

        #endregion

        #region Overriden From DBaseAd

        internal sealed override bool GUIPrintAd(Rect adPos, Texture2D tex, GUIStyle adGUIStyle)
        {
            if (backdrop != null)
            {
                if (repeatBackdrop)
                {
                    // Tiles from the top-left corner until the screen is covered, so the last row
                    // and column may run past the edge. For example, 256-pixel tiles on a
                    // 1080-wide screen give five columns.
                    for (int i = 0; i < Screen.height; i += backdrop.height)
                    {
                        for (int k = 0; k < Screen.width; k += backdrop.width)
                        {
                            GUI.DrawTexture(new Rect(k, i, backdrop.width, backdrop.height), backdrop);
                        }
                    }
                }
                else
                {
                    GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), backdrop);
                }
            }

            GUI.DrawTexture(finalAdPos, tex);
            // The ad button is checked first, so a click on the ad returns true before the close
            // button is handled in this GUI event.
            if (GUI.Button(finalAdPos, string.Empty, adGUIStyle))
            {
                return true;
            }

            if (GUI.Button(new Rect(Screen.width * CLOSE_BTN_POS_X, Screen.height * CLOSE_BTN_POS_Y,
                                          Screen.width * CLOSE_BTN_WIDTH, Screen.height * CLOSE_BTN_HEIGHT), closeBtn,
                           new GUIStyle()) ||
                     Input.GetKeyDown(KeyCode.Escape))
            {
                // OnCloseAd runs before CloseAd, while currentAd is still set.
                OnCloseAd();
                CloseAd();
            }

            return false;
        }

        protected sealed override void Update()
        {
            base.Update();
        }
        #endregion
        #endregion
    }
}
