/*
 * Internal bit-flag enum; each member is its own power of two, so values combine with OR.
 */
using System;
namespace ELLEDEX.MapLibrary.PrintScreenshot
{
    [Flags]
    enum TextType
    {
        None = 0,
        TextAttribute = 1,
        Foreground = 2,
        Background = 4,
        Markline = 8
    }
}
