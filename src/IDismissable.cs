namespace UIOverhaul.UI
{
    /// <summary>An overlay that Escape can close.</summary>
    public interface IDismissable
    {
        void Dismiss();
    }
}
