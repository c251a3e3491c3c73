/*
 * Handler that receives SyncConflictEventArgs when a sync conflict is raised.
 */
namespace GarroVik
{
    public delegate void SyncConflictEventHandler(SyncConflictEventArgs e);        
}
