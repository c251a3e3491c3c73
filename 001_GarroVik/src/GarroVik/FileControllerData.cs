/*
 * Carries event data for drags out of and drops into the file browser. FileDropEventArg holds the
 * destination URL and the dragged nodes, and AcceptDropEventArg holds the target node, its column,
 * the dropped paths and the view that took the drop.
 */
using System;
using System.Collections.Generic;
namespace GarroVik
{

	public class FileDropEventArg : EventArgs
	{
        public Foundation.NSUrl DropDestnation { get; set; }
		public List<AirFileNode> Items { get; set; }
		/// <summary>
		/// Defaults to CreateDirectory, and neither constructor changes it.
		/// </summary>
		public AirFileOperateEnum Operate = AirFileOperateEnum.CreateDirectory;
		public FileDropEventArg() 
		{
		}

        public FileDropEventArg(Foundation.NSUrl dropDestnation, List<AirFileNode> items)
        :this() {
            DropDestnation = dropDestnation;
            Items = items;
        }


	}





	public class AcceptDropEventArg : EventArgs
	{
		/// <summary>
		/// Typed as NSObject; accectDrop casts it to AirFileNode.
		/// </summary>
		public Foundation.NSObject Item { get; set; }
		public nint Column { get; set; }
		public List<string> Files { get; set; }
        public FileNodeLoadFromEnum DropSource { get; set; }

        public AcceptDropEventArg(Foundation.NSObject item, nint column, List<string> files,
            FileNodeLoadFromEnum dropSource) 
        {
            Item = item;
            Column = column;
            Files = files;
            DropSource = dropSource;
        }
    }
}
