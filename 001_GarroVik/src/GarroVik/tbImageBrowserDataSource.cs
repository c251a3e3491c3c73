/*
 * Serves a list of tbImageBrowserItem photos to an IKImageBrowserView: the item count, items by
 * index and, when groups exist, one dictionary per date group. CreateGroup orders the items by
 * CreateTimestamp, newest first, and opens a new group whenever the header changes. Headers are
 * "Today" for today, a day-and-weekday date for earlier days this month, the month name for
 * earlier months this year, and the year for anything older. Dragging items out declares a
 * file-promise pasteboard type, and the promise callback raises OnFileDrop with the drop
 * destination. Clear, AddItem and AddRange change only _items, so the groups match the list again
 * only after CreateGroup runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using ImageKit;
using AppKit;
using System.Globalization;

namespace GarroVik
{
    public class tbImageBrowserDataSource : IKImageBrowserDataSource
    {
        #region Property
        public List<tbImageBrowserItem> Items
        {
            get { return _items; }
            set { _items = value; }
        }

        public AirFileNode RootNode
        {
            get { return _rootNode; }
            set { _rootNode = value; }
        }
        /// <summary>
        /// Starts as a no-op delegate, but the constructor replaces it with the argument, which may
        /// be null; that is why it is called with ?.Invoke.
        /// </summary>
        public FileDropHandler OnFileDrop = delegate { };
        #endregion
        #region Constructors
        /// <summary>
        /// With createGroup false, GroupCount returns 0 until CreateGroup is called.
        /// </summary>
        public tbImageBrowserDataSource(List<tbImageBrowserItem> photos, FileDropHandler fileDrop, AirFileNode rootNode, bool createGroup)
        {
            _items = photos;
            _rootNode = rootNode;
            OnFileDrop = fileDrop;
            if (createGroup)
            {
                CreateGroup();
            }
        }

        private List<ImageGroupItem> _lstGroups = new List<ImageGroupItem>();
        private List<tbImageBrowserItem> _items = new List<tbImageBrowserItem>();
        private AirFileNode _rootNode;

        /// <summary>
        /// After this runs both lists are null, so the count methods must not be called again.
        /// </summary>
        public void Dispose()
        {
            base.Dispose(true);
            if (_items is not null)
            {
                _items.Clear();
            }
            _items = null;
            if (_lstGroups is not null)
            {
                _lstGroups.Clear();
            }
            _lstGroups = null;
        }
        #endregion
        #region DataSource Protocol Members
        public override nint ItemCount(IKImageBrowserView aBrowser)
        {
            return _items.Count;
        }
        /// <summary>
        /// An index of -1 yields null instead of an item.
        /// </summary>
        public override IIKImageBrowserItem GetItem(IKImageBrowserView aBrowser, nint index)
        {
            if (index > _items.Count || index == -1)
            {
                return null;
            }
            return _items[(int)index];
        }
        #endregion
        /// <summary>
        /// Called when a drop location is known; the handler gets the destination URL, and the
        /// returned name array always holds exactly one entry.
        /// </summary>
        [Export("namesOfPromisedFilesDroppedAtDestination:")]
        public string[] NamesOfPromisedFilesDroppedAtDestination(NSUrl dropDestination)
        {
            OnFileDrop?.Invoke(this, new FileDropEventArg { DropDestnation = dropDestination });
            return new string[] { "" };
        }
        /// <summary>
        /// Declares only the files-promise type, so receivers ask for the files later through
        /// NamesOfPromisedFilesDroppedAtDestination; the selected index count is reported back as
        /// the number of items written.
        /// </summary>
        public override nint WriteItemsToPasteboard(IKImageBrowserView aBrowser, NSIndexSet itemIndexes, NSPasteboard pasteboard)
        {
            pasteboard.DeclareTypes(new string[] { NSPasteboard.NSFilesPromiseType.ToString() }, null);
            var files = NSArray.FromStrings(new string[] { "" });
            pasteboard.SetPropertyListForType(files, NSPasteboard.NSFilesPromiseType.ToString());
            return (nint)itemIndexes.Count;
        }
        public void ClearGroup()
        {
            if (_lstGroups is not null && _lstGroups.Count > 0)
            {
                _lstGroups.Clear();
            }
        }
        /// <summary>
        /// Example: items created today, today, on an earlier day this month and in an earlier year
        /// give three groups, Today (0, 2), the formatted date (2, 1) and the year (3, 1).
        /// Locations are positions in the newest-first order.
        /// </summary>
        public void CreateGroup()
        {
            ClearGroup();
            var strHeaderPrev = string.Empty;
            var strHeader = string.Empty;
            var nStartIndex = 0;
            var nCount = 0;
            ImageGroupItem group = null;
            var nowDate = DateTime.Now;
            var photoDate = nowDate;
            var formatPhotoDate = "";
            _lstGroups = new List<ImageGroupItem>();
            var sortItems = _items.OrderByDescending(a => a.PhotoItem.CreateTimestamp);
            var strCurLano = AirConfig.Share.CurrentUILanguage;
            var curCulture = CultureInfo.CurrentCulture;
            // Falls back to the current culture when CLanguageName does not name a culture that
            // can be created.
            try
            {
                curCulture = CultureInfo.CreateSpecificCulture(AirConfig.Share.CLanguageName);
            }
            catch
            {
                curCulture = CultureInfo.CurrentCulture;
            }
            // A UI language starting with "zh" gets abbreviated month, day and abbreviated
            // weekday; other languages get full weekday, full month name and day.
            if (strCurLano.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
            {
                formatPhotoDate = "MMM" + "dd" + " " + "ddd";
            }
            else
            {
                formatPhotoDate = "dddd" + ", " + "MMMM" + " " + "dd";
            }
            foreach (var item in sortItems)
            {
                photoDate = item.PhotoItem.CreatedDate;
                if (photoDate.Year.Equals(nowDate.Year))
                {
                    if (photoDate.Month.Equals(nowDate.Month))
                    {
                        if (photoDate.Day.Equals(nowDate.Day))
                        {
                            strHeader = "tbImageBrowserDataSource.Today".LocalString();
                        }
                        else
                        {
                            strHeader = photoDate.ToString(formatPhotoDate, curCulture);
                        }
                    }
                    else
                    {
                        strHeader = photoDate.ToString("MMMM", curCulture);
                    }
                }
                else
                {
                    // The year header uses the thread's current culture, not curCulture.
                    strHeader = photoDate.ToString("yyyy");
                }
                // Only consecutive items with equal headers share a group; the same header
                // appearing again after a different one opens a new group.
                if (!strHeaderPrev.Equals(strHeader))
                {
                    nCount = 1;
                    group = new ImageGroupItem(photoDate, strHeader, new NSRange(nStartIndex, nCount));
                    _lstGroups.Add(group);
                    strHeaderPrev = strHeader;
                }
                else
                {
                    nCount += 1;
                    group.Range = new NSRange(group.Range.Location, nCount);
                }
                nStartIndex += 1;
            }
        }
        public override nint GroupCount(IKImageBrowserView aBrowser)
        {
            return _lstGroups.Count;
        }
        /// <summary>
        /// Each group is sent with style value 1, its item range and its title; the index is not
        /// bounds-checked.
        /// </summary>
        public override NSDictionary GetGroup(IKImageBrowserView aBrowser, nint index)
        {
            var dictionary = new NSMutableDictionary();
            dictionary.SetValueForKey(NSNumber.FromInt32(1), IKImageBrowserDataSource.GroupStyleKey);
            dictionary.SetValueForKey(NSValue.FromRange(_lstGroups[(int)index].Range), IKImageBrowserDataSource.GroupRangeKey);
            dictionary.SetValueForKey(new NSString(_lstGroups[(int)index].Title), IKImageBrowserDataSource.GroupTitleKey);
            return dictionary;
        }
        public void Clear()
        {
            _items.Clear();
        }
        public void AddItem(tbImageBrowserItem item)
        {
            _items.Add(item);
        }
        public void AddRange(IEnumerable<tbImageBrowserItem> items)
        {
            _items.AddRange(items);
        }
    }
}
