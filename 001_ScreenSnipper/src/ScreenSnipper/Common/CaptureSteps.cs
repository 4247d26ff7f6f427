/*
 * Defines five capture modes as an enum, alongside a private array of their Chinese labels in the
 * same order.
 */
using System;

namespace ScreenSnipper.Common
{
    #region //截图步骤处理
    public class HintConst
    {
        private String[] snipperType = { "矩形截图", "窗体截图", "自由截图", "全屏截图", "重新截图" };
    }
    //枚举具体的截图类型
    public enum HintSteps
    {
        RECTANGLE,
        WINDOW,
        ARBITARY,
        FULLSCREEN,
        RESTART
    }
    #endregion
}
