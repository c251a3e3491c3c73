/*
 * Callback signature that receives the acting TaskInfo as its sender, along with plain EventArgs.
 */
using System;

namespace GarroVik
{
    public delegate void TaskActionDelegate(TaskInfo sender, EventArgs e);
}
