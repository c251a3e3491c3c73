/*
 * Three view modes; Gallery, OutLineView, TableView and FileList all alias ListView at 0.
 */
namespace GarroVik
{
    public enum FileShowModeEnum
    {
        ListView = 0,
        ColumnView = 1,
        IconView = 2,
        Gallery = ListView,
        OutLineView = ListView,
        TableView = ListView,
        FileList = ListView
    }
}
