using System.Collections.Generic;
using AppKit;
using Xunit;

namespace GarroVik.Tests
{
	public class UiTests
	{
		// A screen's reload, as CallRecordController does it: the data source hands its table the rows, and SetEmpty empties it.
		[Fact]
		public void DataSourceReloadHandsTheTableItsRows ()
		{
			var table = new NSTableView ();
			var ds = new TBTableViewDataSource<string> { TableView = table };
			var updating = false;
			ds.BeginUpdate (() => updating = ds.InUpdating);
			ds.Reload (new List<string> { "a", "b", "c" });
			Assert.True (updating);
			Assert.False (ds.InUpdating);
			Assert.Same (ds, table.DataSource);
			Assert.Equal (3, (int)table.RowCount);
			Assert.Equal (1, ds.FindIndex (a => a == "b"));
			ds.SetEmpty ();
			Assert.Equal (0, (int)table.RowCount);
		}
	}
}
