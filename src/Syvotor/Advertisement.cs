/*
 * Holds one loaded ad: the raw exchange response, the click and creative URLs, the display size
 * and the texture. A GIF subclass swaps the texture as frames advance. DBaseAd reads tex for
 * drawing and calls Update only on GIF ads.
 */
using UnityEngine;
namespace Syvotor
{
    /// <summary>
    /// A wrapper to easily be able to deal with aniamet gifs and diplay
    /// them accordingly
    /// </summary>
    internal class Advertisement
    {
        private string _click_url;
        private string _creative_url;
        private string _response_json;

        private Vector2 _size;
        protected Texture2D _tex;

        public Advertisement(string response_json, string click_url, string creative_url, Vector2 size, Texture2D tex)
        {
            _click_url = click_url;
            _tex = tex;
            _size = size;
            _response_json = response_json;
            _creative_url = creative_url;
        }

        public string click_url
        {
            get { return _click_url; }
        }

        public string creative_url
        {
            get { return _creative_url; }
        }

        public string response_json
        {
            get { return _response_json; }
        }

        public Texture2D tex
        {
            get { return _tex; }
        }

        public Vector2 size
        {
            get { return _size; }
            // Set by DBaseAd.ShowAd when it scales the ad up to fill its space.
            set { _size = value; }
        }

        public virtual void Dispose()
        {
            // Destroys the texture handed in at construction, so it must not be drawn afterwards.
            MonoBehaviour.Destroy(_tex);
        }

        public virtual void Update()
        {
            return;
        }
    }

    internal class GifAdvertisement : Advertisement
    {
        private GifImage _gifImage;

        public GifAdvertisement(string response_json, string click_url, string creative_url, Vector2 size, GifImage gifImage)
            : base(response_json, click_url, creative_url, size, gifImage.GetCurrentFrame().tex)
        {
            _gifImage = gifImage;
        }

        public override void Dispose()
        {
            // Replaces the base Dispose, so the frames are released through the GifImage rather
            // than by destroying _tex.
            _gifImage.Dispose();
        }

        public override void Update()
        {
            // The GIF advances by the time since the last frame, at gifSpeed.
            _gifImage.Update(DBaseAd.gifSpeed);
            _tex = _gifImage.GetCurrentFrame().tex;
        }
    }
}
