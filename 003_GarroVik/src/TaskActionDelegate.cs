/*
 * Handler that receives the TaskInfo sender and the event arguments.
 */
using System;
namespace GarroVik
{
	public delegate void TaskActionDelegate(TaskInfo sender, EventArgs e);
}
