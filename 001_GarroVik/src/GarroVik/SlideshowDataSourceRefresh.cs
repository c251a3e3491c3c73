/*
 * Callback that receives an nint index, whose width follows the platform.
 */
using System;

namespace GarroVik
{
    public delegate void SlideshowDataSourceRefresh(nint index);
}
