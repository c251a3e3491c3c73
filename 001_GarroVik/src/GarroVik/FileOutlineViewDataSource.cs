/*
 * Supplies an NSOutlineView with a tree of AirFileNode items rooted at RootNode, where a null item
 * from AppKit stands for the root, and handles drag and drop in both directions. For incoming
 * drops it collects file URLs from the pasteboard and accepts the drop unless the target is
 * read-only or is the favorite or search root; accepted drops are reported through OnAcceptDrop.
 * Outgoing drags declare a file promise on the pasteboard, after which AppKit calls FilesDropped
 * with the destination and the dragged nodes go to OnFileDrop. The search and favorite fields are
 * only stored here.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;
using System.Linq;
namespace GarroVik
{
    public class FileOutlineViewDataSource : NSOutlineViewDataSource
    {
        /// <summary>
        /// Raised from FilesDropped with the drop destination and the dragged nodes; while it is
        /// null, dragged-out items are not reported.
        /// </summary>
        public FileDropHandler OnFileDrop;
        /// <summary>
        /// Raised from AcceptDrop only when the target node accepts the drop.
        /// </summary>
        public AcceptDropHandler OnAcceptDrop;

        #region public property
        public AirFileNode RootNode { get; set; }

        public AirFileNode SearchNode { get; set; }

        public string SearchValue { get; set; }

        public bool IsSearchMode { get; set; }

        public bool IsFavoriteMode { get; set; }

        public string Identifier { get; set; }
        #region	constructors
        public FileOutlineViewDataSource()
        {
            // Every constructor chains here, so each instance gets its Identifier from
            // DateTimeHelper.CurrentPid.
            Identifier = DateTimeHelper.CurrentPid.ToString();
        }
        /// <summary>
        /// Runs the four-argument constructor first, then builds a new root node that replaces the
        /// one it created, setting the adapter and data source links again on the fresh node.
        /// </summary>
        public FileOutlineViewDataSource(string rootPath, AirFileAdapter adapter, FileDropHandler fileDropEvent,AcceptDropHandler acceptDropEvent, bool isSearchMode)
          : this(rootPath, adapter, fileDropEvent, acceptDropEvent)
        {
            RootNode = new AirFileNode(rootPath, AndroidFileTypes.Directory, true) { Adapter = adapter, DataSource = this };
            IsSearchMode = isSearchMode;
            // In search mode the root is flagged as loaded, so FileOutlineViewDelegate.LoadNode
            // raises its expand event without first reloading the root.
            if (isSearchMode)
            {
                RootNode.IsLoad = true;
            }
        }
        public FileOutlineViewDataSource(string rootPath, AirFileAdapter adapter,FileDropHandler fileDropEvent,AcceptDropHandler acceptDropEvent)
            : this()
        {
            RootNode = new AirFileNode(rootPath, AndroidFileTypes.Directory, true) { DataSource = this, Adapter = adapter };
            OnFileDrop = fileDropEvent;
            OnAcceptDrop = acceptDropEvent;
        }

        #endregion
        #endregion


        #region NSOutlineViewDataSource Methods
        /// <summary>
        /// AppKit passes a null item for the invisible top level, which maps to RootNode's
        /// children; with no root the outline shows nothing.
        /// </summary>
        public override nint GetChildrenCount(NSOutlineView outlineView, NSObject item)
        {
            if (RootNode == null)
            {
                return 0;
            }
            if (item == null)
            {
                return (nint)RootNode.Children.Count;
            }
            AirFileNode file = item as AirFileNode;
            return (nint)file.Children.Count;
        }

        /// <summary>
        /// Only directory nodes get a disclosure triangle; the null top-level item is never
        /// expandable.
        /// </summary>
        public override bool ItemExpandable(NSOutlineView outlineView, NSObject item)
        {
            if (item == null)
            {
                return false;
            }
            AirFileNode file = item as AirFileNode;
            return file.IsDirectory;
        }

        /// <summary>
        /// Returns null instead of throwing when the index is past the end of the child list, e.g.
        /// index 3 of a node with 3 children; under a real node that case is also written to the
        /// console.
        /// </summary>
        public override NSObject GetChild(NSOutlineView outlineView, nint childIndex, NSObject item)
        {
            AirFileNode path;
            if (item == null)
            {
                if (childIndex >= RootNode.Children.Count)
                {
                    return null;
                }
                return RootNode.Children[(int)childIndex];
            }
            path = item as AirFileNode;
            if (childIndex >= path.Children.Count)
            {
                Console.WriteLine("Get Child of {0} childIndex = {1} is null", path.FullName, childIndex);
                return null;
            }
            return path.Children[(int)childIndex];
        }

        public override bool AcceptDrop(NSOutlineView outlineView, NSDraggingInfo info, NSObject item, nint index)
        {
            List<string> paths = new List<string>();
            // Each pasteboard item's "public.file-url" string is turned into a local path through
            // NSUrl, and items without that type are skipped.
            foreach (var pasteboardItem in info.DraggingPasteboard.PasteboardItems)
            {
                var url = pasteboardItem.GetStringForType("public.file-url");
                if (url.IsNotEmpty())
                {
                    var url1 = NSUrl.FromString(url);
                    paths.Add(url1.Path);
                }
            }
            // A drop on the empty area arrives with a null item and is treated as a drop on the
            // root.
            if (item == null)
            {
                item = RootNode;
            }
            bool acceptDrop = accectDrop(item);
            // The handler gets child index 0 whatever index AppKit passed, plus the collected
            // paths.
            if (acceptDrop && OnAcceptDrop != null)
            {
                OnAcceptDrop.Invoke(outlineView, new AcceptDropEventArg(item, 0, paths, FileNodeLoadFromEnum.OutlineView));
            }
            return acceptDrop;
        }
        /// <summary>
        /// Refuses the root when its name is the favorite or search marker, and any read-only node;
        /// every other node accepts.
        /// </summary>
        bool accectDrop(NSObject item)
        {
            bool acceptDrop = false;
            AirFileNode fileNode = item as AirFileNode;
            if (fileNode.IsRoot && (fileNode.Name.Compare("#myfavorite#") || fileNode.Name.Compare("#search#")))
            {
                acceptDrop = false;
            }
            else if (fileNode.IsReadOnly)
            {
                acceptDrop = false;
            }
            else
            {
                acceptDrop = true;
            }
            return acceptDrop;
        }
        /// <summary>
        /// Every drag over the view is offered as a copy whatever the target; the accept or refuse
        /// decision is made in AcceptDrop.
        /// </summary>
        public override NSDragOperation ValidateDrop(NSOutlineView outlineView, NSDraggingInfo info, NSObject item, nint index)
        {
            return NSDragOperation.Copy;
        }
        /// <summary>
        /// Dragging more than one row always starts a drag. A single row only starts one when the
        /// pointer is in the name column, either over its image view or over its text field no more
        /// than 20 points past the end of the text. With text 80 points wide, a pointer at x 95
        /// gives 75 and drags, while x 110 gives 90 and does not.
        /// </summary>
        public override bool OutlineViewwriteItemstoPasteboard(NSOutlineView outlineView, NSArray items, NSPasteboard pboard)
        {
            bool writeToIteamPasteboard = items.Count > 1;
            if (!writeToIteamPasteboard)
            {
                try
                {
                    // The screen mouse location is converted to window and then view coordinates,
                    // so the hit test and column lookup refer to the row under the pointer.
                    CGPoint sourcePoint = outlineView.Window.ConvertScreenToBase(NSEvent.CurrentMouseLocation);
                    CGPoint targetPoint = outlineView.ConvertPointFromView(sourcePoint, null);
                    NSView targetView = outlineView.HitTest(targetPoint);
                    nint targetColumn = outlineView.GetColumn(targetPoint);
                    if(targetColumn != -1 && outlineView.TableColumns()[targetColumn].Identifier.Compare("name") && targetView != null)
                    {

                        if (targetView.GetType().IsEqualOrSubclassOf<NSTextField>())
                        {
                            var textField = targetView as NSTextField;
                            if (textField != null)
                            {
                                targetPoint = textField.ConvertPointFromView(sourcePoint, null);


                                var textFieldSize = textField.AttributedStringValue.Size;
                                writeToIteamPasteboard = (targetPoint.X - 20) <= textFieldSize.Width;
                            }
                        }
                        else if (targetView.GetType().IsEqualOrSubclassOf<NSImageView>())
                        {
                            writeToIteamPasteboard = true;
                        }
                    }
                }
                catch(Exception ex)
                {
                    // A failure while measuring is logged and leaves the single-row drag refused.
                    Log.Warning(ex, "FileOutlineViewDataSource.OutlineViewwriteItemstoPasteboard");
                }
            }
            if (writeToIteamPasteboard)
            {
                // Declaring the file-promise type makes AppKit ask for the files later through
                // FilesDropped, once the drop destination is known.
                pboard.DeclareTypes(new string[] { NSPasteboard.NSFilesPromiseType.ToString() }, null);
                pboard.SetPropertyListForType(NSArray.FromStrings(new string[] { "" }), NSPasteboard.NSFilesPromiseType.ToString());
            }

            return writeToIteamPasteboard;
        }
        public override string[] FilesDropped(NSOutlineView outlineView, NSUrl dropDestination, NSArray items)
        {
            // Converts the dragged items to nodes and passes them with the destination URL to
            // OnFileDrop; the returned array is what AppKit receives as the names of the promised
            // files.
            List<AirFileNode> list = new List<AirFileNode>(NSArray.FromArray<AirFileNode>(items));
            if (OnFileDrop != null)
            {
                OnFileDrop(outlineView, new FileDropEventArg(dropDestination, list));
            }
            return new string[] { "t" };
        }
        #endregion
    }
}
