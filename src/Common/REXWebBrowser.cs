using System.Windows.Forms;

namespace REX.Common
{
    /// <summary>
    /// Navigates the given WebBrowser to URL on a new thread; set WB and URL before calling Start.
    /// </summary>
    public class REXWebBrowser
    {
        public WebBrowser WB = null;
        public string URL = null;
        public System.Threading.Thread ThreadRef = null;

        #region Public methods
        public void Start()
        {
            // The thread is started without an apartment state being set; WinForms WebBrowser
            // usually needs an STA thread.
            System.Threading.ThreadStart ThreadInstance = new System.Threading.ThreadStart(StartThread);
            ThreadRef = new System.Threading.Thread(ThreadInstance);
            ThreadRef.Start();
        }
        /// <summary>
        /// Runs on the worker thread; WB must not be null.
        /// </summary>
        public void StartThread()
        {
            WB.Navigate(URL);
        }
        #endregion
    }
}
