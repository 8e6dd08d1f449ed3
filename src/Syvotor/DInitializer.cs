/*
 * Fetches the ad server's start-up configuration for the publisher id and stores the allowed
 * banner and interstitial sizes and the exchange URL on the UrlBuilder instance, then marks that
 * instance ready. DBaseAd waits on the ready flag before any ad request, so id must be set before
 * Start runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
namespace Syvotor
{
    /// <summary>
    /// Use this prefab to load and initialize your ads
    /// </summary>
    public class DInitializer : MonoBehaviour
    {
        internal string id;

        private WWW www;

        /// <summary>
        /// Method called on the very frame the object is instantiated
        /// </summary>
        IEnumerator Start()
        {
            var inst = UrlBuilder.GetInstance(id);

            www = new WWW(UrlBuilder.BuildInitUrl(id));
            yield return www;

            if (www.error != null)
            {
                // Ready is set even on a network error so that ads waiting on it are not held
                // forever. The size tables and exchange URL are then left as they were.
                inst.isReady = true;
                Destroy(this);
                yield break;
            }

            string jsonStr = www.text;
            // A missing or malformed key throws here or below, which ends the coroutine before
            // isReady is set.
            var jsonObj = Json.Deserialize(jsonStr) as Dictionary<string, object>;

            //Ad sizes
            //Banner
            var jsonSizes = jsonObj["BannerSizes"] as Dictionary<string, object>;
            var jsonArray = jsonSizes["Widths"] as List<object>;

            var bWidths = new int[jsonArray.Count];
            var bHeights = new int[jsonArray.Count][];
            for (int i = 0; i < jsonArray.Count; i++)
            {
                // Converted rather than cast, as the JSON parser stores whole numbers as long.
                bWidths[i] = System.Convert.ToInt32(jsonArray[i]);
            }

            // Heights is a list of lists parallel to Widths: entry i holds the heights allowed
            // with width i. For example, Widths [320, 728] with Heights [[50, 100], [90]] gives
            // bHeights {{50, 100}, {90}}.
            for (int i = 0; i < bWidths.Length; i++)
            {
                jsonArray = (jsonSizes["Heights"] as List<object>)[i] as List<object>;

                bHeights[i] = new int[jsonArray.Count];
                for (int j = 0; j < jsonArray.Count; j++)
                {
                    bHeights[i][j] = System.Convert.ToInt32(jsonArray[j]);
                }
            }

            //Interstitial
            jsonSizes = jsonObj["InterstitialSizes"] as Dictionary<string, object>;
            jsonArray = jsonSizes["Widths"] as List<object>;

            var iWidths = new int[jsonArray.Count];
            var iHeights = new int[jsonArray.Count][];
            for (int i = 0; i < jsonArray.Count; i++)
            {
                iWidths[i] = System.Convert.ToInt32(jsonArray[i]);
            }

            for (int i = 0; i < iWidths.Length; i++)
            {
                jsonArray = (jsonSizes["Heights"] as List<object>)[i] as List<object>;

                iHeights[i] = new int[jsonArray.Count];
                for (int j = 0; j < jsonArray.Count; j++)
                {
                    iHeights[i][j] = System.Convert.ToInt32(jsonArray[j]);
                }
            }

            string exchange_url = jsonObj["exchange_url"].ToString();

            inst.bWidths = bWidths;
            inst.bHeights = bHeights;
            inst.iHeights = iHeights;
            inst.iWidths = iWidths;

            UrlBuilder.EXCHANGE_URL = exchange_url;
            // Set last, so ads polling the flag only see the tables once all of them are in place.
            inst.isReady = true;

            Destroy(gameObject);
        }
    }
}
