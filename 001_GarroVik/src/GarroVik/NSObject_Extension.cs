using System;
using AppKit;

namespace GarroVik
{
    public static class NSObject_Extension
    {
        /// <summary>
        /// The colour with the given opacity (0 to 1).
        /// </summary>
        public static NSColor ToAlpha(this NSColor color, float alpha)
        {
            return color.ColorWithAlphaComponent(alpha);
        }
    }
}
