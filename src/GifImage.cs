/*
 * Holds decoded GIF frames and plays them back. Update advances an internal clock by frame time
 * scaled by speed and moves currentFrame forward, or backward for negative speed, across each
 * frame's delay. GetCurrentFrame and OnGUI show the current frame, and Dispose destroys every
 * frame texture.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GifImage
{
	public List<GifImage.GifFrame> frames;

	public bool loops;

	public Vector2 canvasSize;

	private bool finished;

	private float time;

	private int currentFrame;

	public GifImage()
	{
		this.frames = new List<GifImage.GifFrame>();
	}

	public void Dispose()
	{
		foreach (GifImage.GifFrame gifFrame in this.frames)
		{
			UnityEngine.Object.Destroy(gifFrame.tex);
		}
	}

	public void Update(float speed)
	{
		if (this.finished)
		{
			return;
		}
		this.time += Time.deltaTime * speed;
		// Subtracting each delay keeps leftover time, so several short frames can pass in one
		// update; without looping, the last frame stays and the clock resets to zero.
		if (this.time >= this.frames[this.currentFrame].delayTime)
		{
			while (this.time >= this.frames[this.currentFrame].delayTime)
			{
				this.time -= this.frames[this.currentFrame].delayTime;
				this.currentFrame++;
				if (this.currentFrame >= this.frames.Count)
				{
					if (this.loops)
					{
						this.currentFrame = 0;
					}
					else
					{
						this.currentFrame = this.frames.Count - 1;
						speed = 0f;
						this.time = 0f;
					}
				}
			}
		}
		else if (this.time < 0f)
		{
			// Going backward adds the delay of the frame stepped into until the clock is
			// non-negative again, wrapping to the last frame when looping.
			while (this.time < 0f)
			{
				this.currentFrame--;
				if (this.currentFrame < 0)
				{
					if (this.loops)
					{
						this.currentFrame = this.frames.Count - 1;
					}
					else
					{
						this.currentFrame = 0;
						speed = 0f;
						this.time = 0f;
					}
				}
				this.time += this.frames[this.currentFrame].delayTime;
			}
		}
	}

	public void OnGUI()
	{
		GUI.Box(new Rect(0f, 0f, this.frames[0].tex.width, this.frames[0].tex.height), this.frames[this.currentFrame].tex);
	}

	public GifImage.GifFrame GetCurrentFrame()
	{
		return this.frames[this.currentFrame];
	}

	[Serializable]
	public class GifFrame
	{
		public Texture2D tex;

		public float delayTime;

		public GifImage.GifFrame.DisposalMethod disposalMethod;

		public GifFrame()
		{
			this.tex = null;
			this.delayTime = 0.016f;
			this.disposalMethod = GifImage.GifFrame.DisposalMethod.NoneSpec;
		}

		/// <summary>
		/// The values 0-3 match the values of the 3-bit disposal field in a graphic control block,
		/// so the decoder casts that field straight to this type.
		/// </summary>
		public enum DisposalMethod
		{
			NoneSpec,
			DoNotDispose,
			RestoreToBackground,
			RestoreToPrevious
		}
	}
}
