// Stand-in for MaterialSkin: the skin manager's colours and link styling, written from the callers.
using System.Drawing;
using System.Windows.Forms;

namespace MaterialSkin
{
    /// <summary>The state of the mouse over a control, used for hover drawing.</summary>
    public enum MouseState
    {
        HOVER,
        DOWN,
        OUT
    }

    public class MaterialSkinManager
    {
        public static readonly Color BANNER_SUCCESS = Color.FromArgb(76, 175, 80);
        public static readonly Color BANNER_ERROR = Color.FromArgb(244, 67, 54);
        public static readonly Color FLAT_BUTTON_BACKGROUND_HOVER_DARK = Color.FromArgb(38, 255, 255, 255);
        public static readonly Color LINK_COLOR = Color.FromArgb(33, 150, 243);
        public static readonly Color LINK_ACTIVE_COLOR = Color.FromArgb(25, 118, 210);
        public static readonly Color LINK_VISITED_COLOR = Color.FromArgb(103, 58, 183);

        public static MaterialSkinManager Instance { get; } = new MaterialSkinManager();

        /// <summary>Gives every link label the skin's link colours; null entries are skipped.</summary>
        public static void SetDefaultLinkColors(LinkLabel[] linkLabels)
        {
            if (linkLabels == null)
                return;
            foreach (var label in linkLabels)
            {
                if (label == null)
                    continue;
                label.LinkColor = LINK_COLOR;
                label.ActiveLinkColor = LINK_ACTIVE_COLOR;
                label.VisitedLinkColor = LINK_VISITED_COLOR;
            }
        }
    }
}
