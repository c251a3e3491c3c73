/*
 * Table data sources for each list screen, each a TBTableViewDataSource over one item type. Most
 * subclasses only offer constructors that set Items and the InUpdating flag, while the device
 * source also tracks emptiness, listens on the shared EventBus and redraws single rows. A device
 * source registers with the bus when constructed and unregisters in Dispose, so every instance
 * must be disposed to stop receiving events. Device status events can arrive on any thread and are
 * moved to the main thread before any table view is touched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoreAnimation;
using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
    //==============================================================================
    // Blacklist UI
    //==============================================================================
    public class TBTableViewDataSourceForBlacklist : TBTableViewDataSource<AirNotify>
    {
        /// <summary>
        /// Looks up a row by the item's ApkID through the Compare extension. Any exception, such as
        /// a null item or a null ApkID, is swallowed, so failure and "not found" both give -1.
        /// </summary>
        public override int IndexOf(AirNotify item)
        {
            int index = -1;
            try
            {
                index = this.Items.FindIndex(a => item.ApkID.Compare(a.ApkID));
            }
            catch{}
            return index;
        }

        /// <summary>
        /// Same lookup as above but keyed by a raw id string, so callers need no AirNotify
        /// instance. A null sku throws inside the lambda and is reported as -1.
        /// </summary>
        public int IndexOf(string sku)
        {
            int index = -1;
            try{
                index = this.Items.FindIndex(a => sku.Compare(a.ApkID));
            }
            catch{}
            return index;
        }
        
        /// <summary>
        /// Chains with isInitial true, so a list created this way starts in the updating state.
        /// </summary>
        public TBTableViewDataSourceForBlacklist(List<AirNotify> items):this(items, true)
        {
        }

        public TBTableViewDataSourceForBlacklist(List<AirNotify> items, bool isInitial):this()
        {
            Items = items;
            InUpdating = isInitial;
        }
        public TBTableViewDataSourceForBlacklist()
        {
        }
        
    }
    //==============================================================================
    // Notify UI
    //==============================================================================
    public class TBTableViewDataSourceForNotify : TBTableViewDataSource<AirNotify>
    {
        /// <summary>
        /// Linear scan that returns the first row whose ApkID matches, or -1. Unlike the blacklist
        /// lookup it does not catch exceptions, so a null item or ApkID will throw.
        /// </summary>
        public override int IndexOf(AirNotify item)
        {
            for (var i = 0; i < this.Items.Count; i++)
            {
                if (this.Items[i].ApkID.Compare(item.ApkID))
                    return i;
            }
            return -1;
        }

        public TBTableViewDataSourceForNotify()
        {
        }
        public TBTableViewDataSourceForNotify(NSTableView tableView)
        {
            this._tableView = tableView;
        }
        /// <summary>
        /// A null device leaves Items at whatever the base class gives it.
        /// </summary>
        public TBTableViewDataSourceForNotify(NSTableView tableView, AirDevice dev)
        {
            this._tableView = tableView;
            if (dev != null)
            {
                // Keeps one notification per ApkID: entries without AppInfo are dropped, the rest
                // are sorted by Date ascending, grouped, and the first of each group is kept. For
                // example A(date 1), B(2), A(3) gives [A(1), B(2)], so each app shows its oldest
                // notification and groups follow the order of their first dates.
                this.Items = (from a in dev.Notifys where a.AppInfo != null orderby a.Date group a by a.ApkID into g select g.First()).ToList();
            }
        }
    }


    //-----------------------------------------------------------------------
    // CallLog UI
    //-----------------------------------------------------------------------
    public class TBTableViewDataSourceForCallLog : TBTableViewDataSource<CallInfo>
    {
        public TBTableViewDataSourceForCallLog()
        {
        }
        public TBTableViewDataSourceForCallLog(List<CallInfo> items)
        {
            this.Items = items;
        }
        /// <summary>
        /// The isInitial flag is applied after Items is assigned by the chained constructor.
        /// </summary>
        public TBTableViewDataSourceForCallLog(List<CallInfo> items, bool isInitial):this(items)
        {
            this.InUpdating = isInitial;
        }
    }
    //-----------------------------------------------------------------------
    // FileTrans UI
    //-----------------------------------------------------------------------
    public class TBTableViewDataSourceForFileTrans : TBTableViewDataSource<AirFileTransItem>
    {
        public TBTableViewDataSourceForFileTrans()
        {
        }
        public TBTableViewDataSourceForFileTrans(List<AirFileTransItem> items)
        {
            this.Items = items;
        }
        public TBTableViewDataSourceForFileTrans(List<AirFileTransItem> items, bool isInitial):this(items)
        {
            this.InUpdating = isInitial;
        }
    }
    //-----------------------------------------------------------------------
    // Photo View UI Data source
    //-----------------------------------------------------------------------
    public class TBTableViewDataSourceForPhotoView : TBTableViewDataSource<tbImageBrowserItem>
    {
        public TBTableViewDataSourceForPhotoView()
        {
        }
        public TBTableViewDataSourceForPhotoView(List<tbImageBrowserItem> items)
        {
            this.Items = items;
        }
        public TBTableViewDataSourceForPhotoView(List<tbImageBrowserItem> items, bool isInitial):this(items)
        {
            this.InUpdating = isInitial;
        }
    }
    //-----------------------------------------------------------------------
    // NearbyTransfer UI
    //-----------------------------------------------------------------------
    public class TBTableViewDataSourceForNearbyTransfer : TBTableViewDataSource<TaskInfo>
    {
        public TBTableViewDataSourceForNearbyTransfer()
        {
        }
    }
    //-----------------------------------------------------------------------
    // Devices UI
    //-----------------------------------------------------------------------
    public class TBTableViewDataSourceForDevices : TBTableViewDataSource<AirDevice>
    {
        /// <summary>
        /// Read by nothing in this class; it only carries the menubar flag for callers.
        /// </summary>
        public bool IsFromMenubar
        {
            set;get;
        }

        private string _name = "";
        public string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// Every assignment through this setter empties the previous list in place before replacing
        /// it, so any other holder of that old list reference sees it cleared. It then reports the
        /// new count through OnIsEmpty. Errors are logged, not thrown.
        /// </summary>
        public override List<AirDevice> Items
        {
            get
            {
                return base.Items;
            }
            set
            {
                try
                {
                    if (base.Items != null && base.Items.Count > 0)
                        base.Items.Clear();
                    base.Items = value;
                    OnIsEmpty(this.Count);
                }
                catch(Exception e)
                {
                    Log.Warning(e, "TBTableViewDataSourceForDevices.Items");
                }
            }
        }
        /// <summary>
        /// Registers with the EventBus so OnEvent receives device status events, and starts with an
        /// empty list in the updating state. The Items assignment here already fires OnIsEmpty with
        /// a count of zero.
        /// </summary>
        public TBTableViewDataSourceForDevices(string name)
        {
            EventBus.Shares.Register(this);

            this.Items = new List<AirDevice>();
            this.InUpdating = true;
            this._name = name;
        }

        public TBTableViewDataSourceForDevices(string name, NSTableView tableView):this(name)
        {
            this._tableView = tableView;
        }

        public TBTableViewDataSourceForDevices(List<AirDevice> items, NSTableView tableView):this("", tableView)
        {
            this.Items = items;
        }

        public TBTableViewDataSourceForDevices(string name, List<AirDevice> items, NSTableView tableView):this(name, tableView)
        {
            this.Items = items;
        }

        /// <summary>
        /// Writes base.Items directly, which skips the clearing and the OnIsEmpty call of the
        /// override setter. A null socket is logged and leaves the empty list from the chained
        /// constructor.
        /// </summary>
        public TBTableViewDataSourceForDevices(AirSocket socket, NSTableView tableView):this("", tableView)
        {
            try
            {
                base.Items = socket.UserDevices;
            }
            catch(Exception e)
            {
                Log.Warning(e, "TBTableViewDataSourceForDevices");
            }
        }

        /// <summary>
        /// Only Android and iOS devices are kept. Emptiness is reported through the Items setter.
        /// InUpdating brackets the whole refresh so selection callbacks can tell a reload from a
        /// user action.
        /// </summary>
        public override void Reload(List<AirDevice> items)
        {
            InUpdating = true;
            this.Items = (from aa in items where aa.DeviceType == AirDeviceType.Android || aa.DeviceType == AirDeviceType.iOS select aa).ToList();
            if (_tableView != null)
            {
                _tableView.DataSource = this;
                _tableView.ReloadData();
                // Empty selection is allowed only for the deselect, so the table can end the
                // reload with no row selected. The stricter rule is then put back for user
                // interaction.
                _tableView.AllowsEmptySelection = true;
                _tableView.DeselectAll(null);
                _tableView.AllowsEmptySelection = false;
            }
            InUpdating = false;
        }

        /// <summary>
        /// Pairs with the Register call in the constructor; without it the bus keeps delivering
        /// events to a disposed source.
        /// </summary>
        public override void Dispose()
        {
            Clear();
            EventBus.Shares.Unregister(this);
        }

        public override void Insert(AirDevice item, int insertRow)
        {
            this.Items.Insert(insertRow, item);
            OnIsEmpty(this.Count);
        }
        
        public override void Add(AirDevice item)
        {
            Items.Add(item);
            OnIsEmpty(this.Count);
        }

        public override void Remove(AirDevice item)
        {
            // Removes every entry equal to the item that also shares its TransferFrom, so the same
            // device listed under another source stays. OnIsEmpty fires only when something was
            // removed.
            if(this.Items.RemoveAll(aa => aa.Equals(item) && aa.TransferFrom == item.TransferFrom) > 0)
                OnIsEmpty(this.Count);                    
        }

        /// <summary>
        /// Bus handler. Off the main thread it re-posts itself and returns, so the checks below
        /// always run where AppKit calls are allowed.
        /// </summary>
        public void OnEvent(AirDeviceStatusArgs e)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    OnEvent(e);
                });
                return;
            }
            if(e == null || e.Device == null || this._tableView == null || this.Items == null) 
            return;
            // Tip-count changes go to a separate path that redraws the same row inside a
            // try/catch.
            if(e.IsForTipCount)
            {
                this.refreshTipCount(this, e);
                return;
            }
            // Only the changed device's row in column 0 is redrawn. Devices not in this list are
            // ignored.
            nint i = this.Items.FindIndex(aa => aa != null && aa.Equals(e.Device));
            if (i != -1)
            {
                this._tableView.ReloadData(NSIndexSet.FromIndex((nint)((long)i)), NSIndexSet.FromIndex(0));
                return;
            }
        }

        public override void Clear()
        {
            if(this.Items != null)
                this.Items.Clear();

            OnIsEmpty(this.Count);
        }

        /// <summary>
        /// Relies on AirDevice.Equals accepting a plain id string. An empty or null list, or any
        /// exception, gives -1.
        /// </summary>
        public int IndexOf(string deviceId)
        {
            int index = -1;
            try
            {
                if (this.Items != null && this.Count > 0)
                    index = this.Items.FindIndex(a => a.Equals(deviceId));
            }
            catch
            {
                index = -1;
            }
            return index;
        }

        public override int IndexOf(AirDevice item)
        {
            int index = -1;
            try
            {
                if(this.Items != null && this.Count > 0)
                    index = this.Items.FindIndex(a => a.Equals(item));
            }
            catch{
                index = -1;
            }
            return index;
        }

        /// <summary>
        /// Orders the list in place with the shared AirSort comparison. The table is not reloaded
        /// here, so callers must reload afterwards.
        /// </summary>
        public void Sort()
        {
            try
            {
                this.Items.Sort(new Comparison<AirDevice>(AirSort.Instance.SortForAirDevice));
            }
            catch (Exception e)
            {
                Log.Warning(e, "Devices.Sort");
            }
        }

        private void refreshTipCount(object sender, AirDeviceStatusArgs e)
        {
            try
            {
                nint i = this.Items.FindIndex(aa => aa != null && aa.Equals(e.Device));
                if (i != -1)
                {
                    this._tableView.ReloadData(NSIndexSet.FromIndex((nint)((long)i)), NSIndexSet.FromIndex(0));
                }
            }
            catch (Exception e2)
            {
                Log.Warning(e2, "TBTableViewDataSourceForDevice.refreshTipCount");
            }
        }
    }
    //==============================================================================
    // Contact UI
    //==============================================================================
    public class TBTableViewDataSourceForContact : TBTableViewDataSource<Contact>
    {
        /// <summary>
        /// A second list kept beside Items. The two-list constructor fills it next to the shown
        /// rows.
        /// </summary>
        public List<Contact> OriginalItems
        {
            set;get;
        }

        public TBTableViewDataSourceForContact()
        {
        }

        public TBTableViewDataSourceForContact(List<Contact> items, bool isInitial)
        {
            Items = items;
            InUpdating = isInitial;
        }
        public TBTableViewDataSourceForContact(List<Contact> items, List<Contact> originalItems):this(items, true)
        {
            OriginalItems = originalItems;
        }
    }
    //==============================================================================
    // SMS NewMessage UI
    //==============================================================================
    public class TBTableViewDataSourceForSMSContact : TBTableViewDataSource<AirSMSGroup>
    {
        /// <summary>
        /// Read-once value: the getter returns the stored fire type and resets it to null. A second
        /// read gives null until the value is set again.
        /// </summary>
        string _strFireType;
        public string FireType
        {
            get
            {
                var value = _strFireType;
                _strFireType = null;
                return value;
            }
            set
            {
                _strFireType = value;
            }
        }
        public TBTableViewDataSourceForSMSContact()
        {   
        }
    }

    //-----------------------------------------------------------------------
    // Nearby Settings UI
    //-----------------------------------------------------------------------
    public class TBTableViewDataSourceForNearbySetting : TBTableViewDataSource<AirNearbySetting>
    {
        public TBTableViewDataSourceForNearbySetting()
        {

        }
        public TBTableViewDataSourceForNearbySetting(List<AirNearbySetting> items, bool isInitial)
        {
            this.InUpdating = isInitial;
            this.Items = items;
        }
        /// <summary>
        /// Maps a cell to its value by the column identifier, matched case-insensitively: "name"
        /// gives the device name, "ip" the address, "always" a boolean NSNumber. Any other column,
        /// a bad row or an exception gives null.
        /// </summary>
        public override NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            if (this.Items == null || tableColumn == null || row < 0 || row > this.Items.Count || tableColumn.Identifier == null)
                return null;
            if (row >= Items.Count)
                return null;
            try
            {
                var setting = this.Items[(int)row];
                var tag = tableColumn.Identifier.ToLower();
                switch (tag)
                {
                    case "name":
                        return new NSString(setting.DeviceName);
                    case "ip":
                        return new NSString(setting.IPAddress);
                    case "always":
                        return new NSNumber(setting.IsAlways);
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "TBTableViewDataSourceForNearbySetting.GetObjectValue");
            }
            return null;
        }
    }
}
