/*
 * Feeds a macOS friends table from a list of friend objects, kept sorted with non-verifying
 * friends first and then by nickname. Setting Items, Add and AddRange subscribe the data source to
 * each friend's tip-count event, and Remove unsubscribes. When that event fires, the handler moves
 * to the main thread, finds the friend's row and shows or hides its tip-count badge image.
 * TableView must be set before any event fires, since the badge refresh reads it.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;
using quameVik.Android;
using System.Timers;
using System.Reflection;


namespace GarroVik
{
	public class TBTableViewDataSourceForFriends:NSTableViewDataSource
	{
		private List<AirFriend> _items = new List<AirFriend>();
		private NSTableView _tableView;
		public TBTableViewDataSourceForFriends()
		{
			
		}
		public TBTableViewDataSourceForFriends(List<AirFriend> items,bool isInitial)
		{
			this.IsInitial=isInitial;
			this.Items=items;
		}
		public TBTableViewDataSourceForFriends(List<AirFriend> items,List<AirFriend> originalItems):this(items,true)
		{
			this.OriginalItems=originalItems;
		}
		
		public bool IsInitial{get;set;}
		public NSTableView TableView {
            get
            { return this._tableView; }
            set
            { this._tableView = value; }
        }
		public List<AirFriend> Items {
            get
            { return this._items; }
            set
            { 
				// Sort runs before the null check; with a null list the sort's exception is caught
				// and logged inside Sort.
				this._items = value;
				Sort();
				if(this._items!=null)
				{
					foreach(AirFriend item in _items)
					{
						// Removing before adding keeps exactly one subscription per friend even if
						// the same object is assigned twice.
						item.TipCountChangesCallBack-=TipCountChangesCallBack;
						item.TipCountChangesCallBack+=TipCountChangesCallBack;
					}
				}
			}
        }
		public List<AirFriend> OriginalItems { set; get; }
		
		public override nint GetRowCount (NSTableView tableView)
		{
			return (this.Items.Count);
		} 
		/// <summary>
		/// Places the friend at the given row without subscribing to its events or re-sorting.
		/// </summary>
		public void Insert(AirFriend item,int insertRow)
		{
			this.Items.Insert(insertRow, item);
		}
		
		public void Add(AirFriend item)
		{
			
			// A friend already present keeps its object and list position and takes only the four
			// copied fields; the list is re-sorted afterward because the nickname or verifying
			// flag may have changed.
			AirFriend friend=Items.Find(aa=>aa.FriendID.Compare(item.FriendID));
			if(friend!=null)
			{
				friend.AvatarTime=item.AvatarTime;
				friend.AvatarUrl=item.AvatarUrl;
				friend.NickName=item.NickName;
				friend.IsVerifying=item.IsVerifying;
			}
			else
			{
				Items.Add(item);
				item.TipCountChangesCallBack-=TipCountChangesCallBack;
				item.TipCountChangesCallBack+=TipCountChangesCallBack;
			}
			Sort();
		}
		
		public void AddRange(List<AirFriend> lstFriends)
		{
			foreach(AirFriend aItem in lstFriends)
			{
				AirFriend friend=Items.Find(aa=>aa.FriendID.Compare(aItem.FriendID));
				if(friend!=null)
				{
					friend.AvatarTime=aItem.AvatarTime;
					friend.AvatarUrl=aItem.AvatarUrl;
					friend.NickName=aItem.NickName;
					friend.IsVerifying=aItem.IsVerifying;
					
				}
				else
				{
					Items.Add(aItem);
					aItem.TipCountChangesCallBack-=TipCountChangesCallBack;
					aItem.TipCountChangesCallBack+=TipCountChangesCallBack;
				}
			}
			Sort();
		}
		
		public void Remove(AirFriend item)
		{
			// The list's own instance is unsubscribed, which may be a different object from the
			// one passed in.
			AirFriend friend=Items.Find(aa=>aa.FriendID.Compare(item.FriendID));
			if(friend!=null)
			{
				friend.TipCountChangesCallBack-=TipCountChangesCallBack;
				
				Items.Remove(friend);
				
			}

		}
		public void Sort()
		{
			try
			{
				 // Example: a verifying "bob" and a non-verifying "zed" sort as "zed", "bob"; two
				 // non-verifying friends compare by nickname ignoring case.
				 Items.Sort((AirFriend aItem,AirFriend bItem)=>
						 {
							if(aItem.IsVerifying)
							{
								if(bItem.IsVerifying)
								{
									return string.Compare(aItem.NickName,bItem.NickName,true);
								}
								else
								{
									return 1;
								}
							}
							else
							{
								if(bItem.IsVerifying)
								{
									return -1;
								}
								else
								{
									return string.Compare(aItem.NickName,bItem.NickName,true);
								}
							}
						});
			}
			catch(Exception ex)
			{
				tbCommon.LogException(ex.ToString(),"sortItems");
			}
		}
		/// <summary>
		/// Returns -1 when the list is null or empty, no friend matches, or the lookup throws.
		/// </summary>
		public int IndexOf(AirFriend friend)
		{
			int r = -1;
			try
			{
				if (Items != null && Items.Count > 0)
				{
					r = Items.FindIndex(aa => aa.FriendID.Compare(friend.FriendID));
				}
			}
			catch(Exception)
			{
				r = -1;
			}
			return r;
		}

		private void TipCountChangesCallBack(object sender, AirDeviceStatusArgs e)
		{
			// AppKit views may only be touched on the main thread, so background events are
			// re-posted there.
			if(NSThread.IsMain)
				{
					refreshTipCount(sender, e);
				}
				else{
					this.BeginInvokeOnMainThread(()=> { refreshTipCount(sender, e); });
				}
		}

		private void refreshTipCount(object sender, AirDeviceStatusArgs e)
		{
			try
			{
				int index = IndexOf(e.Device as AirFriend);
				// GetRowView with false returns null for rows with no loaded view, so off-screen
				// rows are skipped.
				if (index != -1 && index < _tableView.RowCount)
				{
					NSTableRowView row = _tableView.GetRowView(index, false);
					if (row != null)
					{
						AirDevice device = e.Device;
						Type type = device.GetType();
						PropertyInfo pro = type.GetProperty(e.PropertyName);
						if (pro != null)
						{
							// The changed property is read by name through reflection and cast to
							// int; a non-int property throws and is logged below.
							int value = (int)(pro.GetValue(device, null));
							foreach (NSView ctl in row.Subviews)
							{
								if (!string.IsNullOrEmpty(ctl.Identifier))
								{
									switch (ctl.Identifier)
									{
										case "friend":
											foreach (NSView item in ctl.Subviews)
											{
												// Only the child of the "friend" view whose
												// identifier matches the property name, ignoring
												// case, is updated. Example: a value of 3 shows that
												// view with the image for 3; a value of 0 hides it
												// and clears the image.
												if(!string.IsNullOrEmpty(item.Identifier)
													&&string.Compare(item.Identifier,e.PropertyName,true)==0)
												{
													item.Hidden = value == 0;
													if(value>0)
													{
														((NSImageView)item).Image = tbCommon.GetTipCountImage(value);
													}
													else
													{
														((NSImageView)item).Image = null;
													}
													
												}
											}
											break;										
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				tbCommon.LogException("refreshDeviceStatus.ex = " + ex.ToString());
			}
			
		}
	}
}
