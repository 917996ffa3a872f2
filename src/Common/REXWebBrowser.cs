using System.Windows.Forms;

namespace REX.Common
{
    /// <summary>
    /// Navigates the given WebBrowser to URL from a new thread; set WB and URL before calling Start.
    /// </summary>
    public class REXWebBrowser
    {
        public WebBrowser WB = null;
        public string URL = null;
        public System.Threading.Thread ThreadRef = null;

        #region Public methods
        public void Start()
        {
            // The thread is started without an apartment state being set: it only posts the
            // navigation to the thread that created the browser, which WebBrowser requires.
            ThreadRef = new System.Threading.Thread(new System.Threading.ThreadStart(StartThread));
            ThreadRef.Start();
        }
        /// <summary>
        /// Runs on the worker thread; WB must not be null and must have a window handle.
        /// </summary>
        public void StartThread()
        {
            WB.BeginInvoke(new System.Action<string>(WB.Navigate), URL);
        }
        #endregion
    }
}
