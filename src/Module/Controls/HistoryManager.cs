/*
 * Tracks whether forward navigation may be offered. Going back is always allowed, while going
 * forward is allowed only after a navigation in either direction and is blocked again by Reset.
 */
namespace Lorvalor.Client.Module.Controls
{
    /// <summary>
    /// Manages history stack.
    /// Currently only limited to a flag which prevents user from navigating forward.
    /// That's because chrome doesnt yet support this property, and patch isn't available
    /// So instad, implmentation simply resets user forward to the previous point...
    /// e.g. if they navigate 4 times, and the go back 2 times, and then go forward,
    ///  it simply teleports them back to the page with the other two history items
    /// </summary>
    class HistoryManager
    {
        /// <summary>
        /// True at start and after Reset, which is when CanGoForward is false.
        /// </summary>
        private bool _resetState = true;

        public bool CanGoBack
        {
            get { return true; }
        }
        public bool CanGoForward
        {
            get { return !_resetState; }
        }

        public void Reset()
        {
            _resetState = true;
        }
        public void OnNavigateNext()
        {
            OnNavigate();
        }
        public void OnNavigateBack()
        {
            OnNavigate();
        }
        /// <summary>
        /// Both directions clear the flag, so a single back navigation is enough to enable going
        /// forward.
        /// </summary>
        private void OnNavigate()
        {
            _resetState = false;
        }
    }
}
