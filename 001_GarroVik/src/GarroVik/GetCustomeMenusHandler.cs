/*
 * Handler that receives an NSMenu and returns an NSMenu.
 */
using AppKit;

namespace GarroVik
{
    public delegate NSMenu GetCustomeMenusHandler(NSMenu menu);
}
