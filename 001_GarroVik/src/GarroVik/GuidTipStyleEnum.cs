/*
 * Four tip layout styles, numbered 0 to 3.
 */
using System;

namespace GarroVik
{
    public enum GuidTipStyleEnum
    {
        TitleImageDescription = 0,
        ImageTitleDescription = 1,
        Progress = 2,
        Text = 3,
    }
}
