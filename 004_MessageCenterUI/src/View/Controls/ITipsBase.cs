using System.Windows.Controls;

namespace MessageCenterUI.View.Controls
{
    /// <summary>
    /// A card that a group page inserts, updates, sorts and removes.
    /// </summary>
    public interface ITipsBase
    {
        void UpdateContext(object context);
        void InsertIntoParent(Panel parent_container, object data_context, bool animation, int index = 0);
        void RemoveTips(bool animation = true);
        ConstDefine.TIPS_LEVEL GetTipsLevel();
        long GetTipsTimestamp();
        void UpdateTimestampDescription();
    }

    /// <summary>
    /// TIPS_TYPE_NORMAL card: shown as a common popup card (takes a PopupMessage).
    /// </summary>
    public class TipsNormal : TipsPopup
    {
    }

    /// <summary>
    /// TIPS_TYPE_PROCESS card: shown as a progress popup card (takes a PopupMessage).
    /// </summary>
    public class TipsProgress : TipsPopupProgress
    {
    }
}
