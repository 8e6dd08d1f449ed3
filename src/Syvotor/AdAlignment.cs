/*
 * Nine anchor positions for an ad, in three rows of three columns.
 */
using System;

namespace Syvotor
{
	[Serializable]
	public enum AdAlignment {
		TopLeft, TopCenter, TopRight,
		CenterLeft, Center, CenterRight,
		BottomLeft, BottomCenter, BottomRight
	};
}
