/*
 * Lists seven screen positions for an ad, numbered from top left.
 */
using UnityEngine;


#region MoPub Enums

public enum MoPubAdPlacement
{
    TopLeft = 0,
    TopCenter = 1,
    TopRight = 2,
    Centered = 3,
    BottomLeft = 4,
    BottomCenter = 5,
    BottomRight = 6
}

#endregion
