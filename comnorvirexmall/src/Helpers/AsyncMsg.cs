/*
 * Lets a caller signal that some work finished or was cancelled: listeners attach to Completion or
 * Cancel, and the matching On method raises that event with a tag and a message.
 */
namespace com.norvirex.mall.Helpers
{
    public class AsyncMsg
    {
        public delegate void AsyncMsgEventHandler(object tag, string e);
        public event AsyncMsgEventHandler Completion;
        public event AsyncMsgEventHandler Cancel;

        public void OnCompletion(object tag, string e)
        {
            if (Completion != null)
                Completion(tag, e);
        }
        /// <summary>
        /// With no listeners attached nothing happens, and the parameterless forms pass a null tag
        /// and an empty message.
        /// </summary>
        public void OnCompletion()
        {
            OnCompletion(null, "");
        }

        public void OnCancel(object tag, string e)
        {
            if (Cancel != null)
                Cancel(tag, e);
        }
        public void OnCancel()
        {
            OnCancel(null, "");
        }
    }
}
