namespace ScreenSnipper
{
    //日志打印等级，数值按整数传给 LogHelper.dll 的 LogMessage
    public enum LOG_MESSAGE_LEVEL
    {
        /// <summary>
        /// These values are passed as integers to the native logger. Renumbering them changes the
        /// level it receives.
        /// </summary>
        LOG_MESSAGE_LEVEL_DEBUG = 0,
        LOG_MESSAGE_LEVEL_INFO = 1,
        LOG_MESSAGE_LEVEL_WARN = 2,
        LOG_MESSAGE_LEVEL_ERROR = 3
    }
}
