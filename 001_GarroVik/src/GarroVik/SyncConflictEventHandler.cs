/*
 * Callback signature for sync conflicts that takes only the SyncConflictEventArgs and no sender.
 */
namespace GarroVik
{
    public delegate void SyncConflictEventHandler(SyncConflictEventArgs e);
}
