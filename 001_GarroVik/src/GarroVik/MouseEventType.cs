/*
 * Names three kinds of mouse event as an enum: button press, button release and pointer movement.
 */
using System.Linq.Expressions;
using System.Collections.Concurrent;

using WebSocket4Net;
using Mono.Data.Sqlite;
using Mono.Zeroconf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using Serilog;
using Serilog.Context;

namespace GarroVik
{
    /// <summary>
    /// Values follow declaration order, 0 to 2, so reordering the members changes their numbers.
    /// </summary>
    public enum MouseEventType
    {
        MouseDown,
        MouseUp,
        MouseMove
    }
}
