/*
 * Layout properties: a minimum size, two side controls typed as Object, a CGRect dock margin, a
 * read-only title size and an auto-size flag.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    // 当设置了LeftSideControl和RightSideControl，会自动控制整体的布局
    public interface IResizeControl
    {
        CGSize MinimumSize { get; set; }
        Object RightSideControl { get; set; }
        Object LeftSideControl { get; set; }
        CGRect DockMargin { get; set; }
        CGSize TitleSize { get; }
        Boolean AutoSize { get; set; }
    }
}
