/*
 * Fetches one ad for its parent DBaseAd in two network steps, first the exchange request and then
 * the creative image, and builds an Advertisement from the answer. DBaseAd.LoadAd adds this
 * component and fills in parent and adSize. Start only creates the iterator, and Update steps it
 * by hand whenever no download is pending. Each outcome ends with the parent's AdLoaded or
 * AdLoadFailed and the component destroying itself, so every load uses a fresh loader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
namespace Syvotor
{
    public class AdLoader : MonoBehaviour
    {
        internal DBaseAd parent;
        internal Vector2 adSize;
        private string url;
        private WWW www;

        /// <summary>
        /// Stepped by Update rather than started as a coroutine, so Unity never waits on the
        /// yielded values. The www checks in Update do the waiting instead.
        /// </summary>
        private IEnumerator loadRoutine;

        private void Start()
        {
            // The iterator body runs lazily, so parent and adSize are first read at the first
            // MoveNext in Update, after LoadAd has already set them.
            loadRoutine = LoadProper();
        }

        private void Update()
        {
            if (loadRoutine != null)
                if (www == null || www.isDone)
                {
                    // An answer that is not an ad throws in the routine; the load then fails as any
                    // other, so the parent is told and may load again.
                    try
                    {
                        loadRoutine.MoveNext();
                    }
                    catch (Exception e)
                    {
                        parent.AdLoadFailed("Ad load failed, " + e.Message);
                        Destroy(this);
                    }
                }
        }

        private IEnumerator LoadProper()
        {
            // adSize here is the snapped request size from LoadAd. It is replaced by the ad's own
            // reported size further down.
            url = UrlBuilder.BuildExchangeUrl(
                parent.publisherId,
                adSize,
                parent.userGender,
                parent.userAge,
                parent.IsBanner());
            www = new WWW(url);

            yield return www;

            if (www.error != null)
            {
                parent.AdLoadFailed("www error: " + www.error);
                Destroy(this);
                yield break;
            }

            string jsonStr = www.text;
            // Anything other than a JSON object gives null here, and the index on the next line
            // then throws, which Update reports as a failed load.
            var jsonObj = Json.Deserialize(jsonStr) as Dictionary<string, object>;

            if (!jsonObj["status"].Equals("ok"))
            {
                parent.AdLoadFailed("Ad status not ok, " + jsonObj["error_msg"].ToString());
                Destroy(this);
                yield break;
            }

            // Only the first entry of the ads array is used.
            var ads = (jsonObj["ads"] as List<object>)[0] as Dictionary<string, object>;
            if (!ads["type"].Equals("image"))
            {
                parent.AdLoadFailed("Incorrect ad type recieved, ad load failed");
                Destroy(this);
                yield break;
            }

            int height = 0;
            int width = 0;
            // Both dimensions must parse as integers. For example, a width of 320 and a height of
            // 50 in the answer give width 320 and height 50.
            if (!int.TryParse(ads["height"].ToString(), out height) || !int.TryParse(ads["width"].ToString(), out width))
            {
                parent.AdLoadFailed("Incorrect ad type recieved, ad load failed");
                Destroy(this);
                yield break;
            }

            string creative_url = ads["creative_url"].ToString();
            www = new WWW(creative_url);

            yield return www;

            if (www.error != null)
            {
                parent.AdLoadFailed("www error: " + www.error);
                Destroy(this);
                yield break;
            }

            // The first six bytes of the file are read as characters to sniff the format. A
            // download shorter than six bytes throws here, which Update reports as a failed load.
            string header = "";
            for (int i = 0; i < 6; i++)
            {
                header += (char)www.bytes[i];
            }

            Advertisement advertisement;
            // From here on adSize holds the ad's reported width and height, which becomes the
            // Advertisement's size that ShowAd later scales and aligns.
            adSize = new Vector2(width, height);
            if (header.Contains("GIF"))
            {
                AnimatedGifDrawer gifDrawer = new AnimatedGifDrawer();
                gifDrawer.bytes = www.bytes;
                IEnumerator decodeRoutine = gifDrawer.getFromBytes();

                // Update resumes this routine at most once per frame while www is done, so the
                // decode steps are spread across frames.
                while (!gifDrawer.isDone)
                    yield return decodeRoutine.MoveNext();

                if (gifDrawer.isError)
                {
                    parent.AdLoadFailed("gif error: corrupted file");
                    Destroy(this);
                    yield break;
                }

                advertisement = new GifAdvertisement(jsonStr, ads["click_url"].ToString(), creative_url, adSize, gifDrawer.result);
            }
            else
            {
                advertisement = new Advertisement(jsonStr, ads["click_url"].ToString(), creative_url, adSize, www.texture);
            }

            // The previous ad's texture is released before the new ad takes its place.
            if (parent.currentAd != null)
            {
                parent.currentAd.Dispose();
                parent.currentAd = null;
            }

            parent.currentAd = advertisement;

            parent.AdLoaded();
            Destroy(this);
        }
    }
}
