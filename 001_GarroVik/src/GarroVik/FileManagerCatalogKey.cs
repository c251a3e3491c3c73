namespace GarroVik
{
    /// <summary>
    /// 文件管理树状菜单Catalog的key
    /// </summary>
    public static class FileManagerCatalogKey
    {
        /// <summary>
        /// The keys are wrapped in # so they cannot collide with a real path, which never starts
        /// that way.
        /// </summary>
        public const string RootCatalogKey = "#catalog#"; //根目录
        public const string PhotoLibCatalogKey = "#picture#"; //图片目录
        public const string SearchCatalogKey = "#search#"; //搜索目录

        /// <summary>
        /// Clicking this node shows no child items.
        /// </summary>
        public const string FileTransCatalogKey =
            "#istrans#"; //【根目录】 “文件传输”   需要指定根目录下面的那个分类，点击后将没有子项展开

        public const string TransListCatalogKey = "#translist#"; //【文件传输】 传输列表

        /// <summary>
        /// Unlike FileTransCatalogKey, this node does expand into children.
        /// </summary>
        public const string PhoneCatalogKey = "#myphone#"; //【根目录】  “连接我的手机” 需要指定根目录下面的那个分类，点击后将有子项展开

        public const string MyFavoriteKey = "#myfavorite#"; //【根目录】 “我的收藏”
    }
}
