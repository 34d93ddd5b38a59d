/*
 * String extensions that wrap text in rich-text tags for bold, italic, color and size, plus
 * ColorToHex, which writes a color's RGB bytes as lowercase #rrggbb and drops alpha.
 */
using System;
using UnityEngine;

public static class DebugTools
{
    public static string Bold(this string str) => "<b>" + str + "</b>";
    public static string Color(this string str, Color color) => $"<color={ColorToHex(color)}>{str}</color>";
    public static string Italic(this string str) => "<i>" + str + "</i>";
    public static string Size(this string str, int size) => $"<size={size}>{str}</size>";

    public static string ColorToHex(Color32 color)
    {
        return $"#{color.r:X2}{color.g:X2}{color.b:X2}".ToLower();
    }
}
