/*
 * Gives a UI element a hover tooltip: a hidden label with an absolute position and the class
 * tooltip is added as the element's child and shown by pointer enter, then hidden by pointer
 * leave. Each call adds one more label.
 */
using UnityEngine.UIElements;

namespace UIOverhaul.UI
{
    public static class TooltipHelper
    {
        /// <summary>Shows the text over the element while the pointer is on it.</summary>
        public static void RegisterTooltip(VisualElement element, string text)
        {
            // The label ignores picking, so it never takes pointer events itself.
            var tooltip = new Label(text) { pickingMode = PickingMode.Ignore };
            tooltip.AddToClassList("tooltip");
            tooltip.style.position = Position.Absolute;
            tooltip.style.display = DisplayStyle.None;
            element.Add(tooltip);
            element.RegisterCallback<PointerEnterEvent>(_ => tooltip.style.display = DisplayStyle.Flex);
            element.RegisterCallback<PointerLeaveEvent>(_ => tooltip.style.display = DisplayStyle.None);
        }
    }
}
