namespace GarroVik
{
    /// <summary>
    /// 转换拼音时的配置项，可使用多个配置项
    /// </summary>
    public enum PinYinOptions
    {
        /// <summary>
        /// 默认
        /// </summary>
        Default = 0,

        /// <summary>
        /// 返回拼音的第一个首字母
        /// </summary>
        FirstCharacterOnly = 1<<0, //<<表示二进制左移

        /// <summary>
        /// 未能识别返回？
        /// </summary>
        UnknowChineseToQuestion = 1 << 1,

        /// <summary>
        /// 非中英文字符使用默认拼音串联
        /// </summary>
        KeepExceptAsciiChar = 1 << 2
    }
}
