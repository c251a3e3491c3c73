namespace GarroVik
{
    /// <summary>
    /// The values are indexes, not MIME strings. The MIME text for each member is in its own
    /// summary.
    /// </summary>
    public enum ContentType
    {
        /// <summary>
        /// application/smil
        /// </summary>
        ApplicationSmil = 0,

        /// <summary>
        /// audio/amr
        /// </summary>
        AudioAmr = 1,

        /// <summary>
        /// image/jpeg
        /// </summary>
        ImageJpeg = 2,

        /// <summary>
        /// image/png
        /// </summary>
        ImagePng = 3,

        /// <summary>
        /// text/plain
        /// </summary>
        TextPlain = 4,

        /// <summary>
        /// text/html
        /// </summary>
        TextHtml = 5,

        /// <summary>
        /// 视频
        /// </summary>
        Video3gpp = 6
    }
}
