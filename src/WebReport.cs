/*
 * Wraps an embedded WebBrowser with its own back and forward history, an array of at most 512 URLs
 * plus a count and a current index. The mInternalNavigate flag separates navigations this class
 * starts (the report, back, forward) from pages reached inside the browser, which mOnNavigated
 * appends after dropping any forward entries. Navigation is posted to the UI thread with
 * BeginInvoke, so history bookkeeping in the callers runs before the page actually loads.
 */
using AgtAppUtilClass;
using System;
using System.Threading;
using System.Windows.Forms;

namespace TestStepLib
{
    public class WebReport
    {
        public delegate void VoidStr(string str);
        private const int MAX_HISTORY = 512;
        public delegate void NavigationChangeHandler(object sender, EventArgs e);

        string[] mURLHistory = new string[MAX_HISTORY];
        string mReportPath;
        System.Windows.Forms.WebBrowser mBrowser;
        int mNHistoryEntries = 0;
        int mCurrentHistoryIndex = 0;
        bool mInternalNavigate = false;
        Evaluator mEvaluator = null;

        public WebReport(System.Windows.Forms.WebBrowser Browser,
                          Evaluator Evaluator)
        {
            mEvaluator = Evaluator;
            mBrowser = Browser;
            mBrowser.Navigated += mOnNavigated;
            mClearHistory();
        }

        // a page reached from within the browser (a link) becomes the newest history entry
        private void mOnNavigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            // A link followed after going back discards the forward entries before its URL is
            // added; the flag is then reset so the next browser-driven navigation is recorded.
            if (!mInternalNavigate)
            {
                mClearFutureHistory();
                AddHistory(e.Url.ToString());
            }
            mInternalNavigate = false;
        }

        private void mClearFutureHistory()
        {
            // Keeps entries 0 through mCurrentHistoryIndex; with 5 entries at index 2, slots 3 and
            // 4 are cleared and the count becomes 3.
            for (int i = mCurrentHistoryIndex+1; i < mNHistoryEntries; i++)
            {
                mURLHistory[i] = null;
            }
            mNHistoryEntries = mCurrentHistoryIndex +1;
        }
        private void mClearHistory()
        {
            for (int i = mNHistoryEntries - 1; i >= 0 ; i--)
                mURLHistory[i] = null;
            mNHistoryEntries = 0;
            mCurrentHistoryIndex = 0;
        }
        private void AddHistory(string url)
        {
            // Once 512 entries are stored, further URLs are dropped without error and the current
            // index stays where it is.
            if (url != null && mNHistoryEntries < MAX_HISTORY && !mInternalNavigate)
            {
                mURLHistory[mNHistoryEntries] = (string)url.Clone();
                mNHistoryEntries++;
                mCurrentHistoryIndex = mNHistoryEntries - 1;
            }
        }
        public void SetReport(string report)
        {
            mReportPath = report;
        }

        string UrlEncode(string url)
        {
            return url;
        }

        private void mInUiNavigateTo(string url)
        {
            try
            {
                // The wait cursor covers only the Navigate call, which returns before loading
                // completes; finally restores the default cursor even if Navigate throws.
                mBrowser.Parent.Cursor = Cursors.WaitCursor;
                string str = url;
                if (url == null)
                    str = "";
                if (str != null)
                {
                    mInternalNavigate = true;
                    mBrowser.Navigate(UrlEncode(url));
                }
            }
            finally
            {
                mBrowser.Parent.Cursor = Cursors.Default;
            }
        }
        // navigate to the specified URL in the embedded
        // browser (On the UI Thread)
        private void mNavigateTo(string url)
        {
            VoidStr d = new VoidStr(mInUiNavigateTo);
            object[] o = new object[1] { url };

            // BeginInvoke lets callers on a worker thread navigate; it needs the parent control's
            // window handle to exist.
            mBrowser.Parent.BeginInvoke(d, o);
        }

        // navigate to the HTML file of the report
        public void NavigateToReport()
        {
            // History is reset so the report becomes the only entry at index 0, leaving Back
            // unavailable until another page is visited.
            mNavigateTo(mReportPath);
            mClearHistory();
            AddHistory(mReportPath);
        }
        public bool CanGoBack()
        {
            return mCurrentHistoryIndex > 0;
        }
        public bool CanGoForward()
        {
            return mCurrentHistoryIndex < mNHistoryEntries - 1;
        }


        public void View()
        {
            NavigateToReport();
        }

        public void PromptSaveMHT()
        {
            mBrowser.ShowSaveAsDialog();
        }

        private void mNavigateToCurrent()
        {
            mNavigateTo(mURLHistory[mCurrentHistoryIndex]);
        }
        public void NavigateBack()
        {
            // The flag is set before the index moves so the resulting Navigated event does not add
            // the revisited URL as a new entry.
            if (mCurrentHistoryIndex > 0)
            {
                mInternalNavigate = true;
                mCurrentHistoryIndex--;
                mNavigateToCurrent();
            }
        }
        public void NavigateForward()
        {
            if (mCurrentHistoryIndex < mNHistoryEntries - 1)
            {
                mInternalNavigate = true;
                mCurrentHistoryIndex++;
                mNavigateToCurrent();
            }
        }
        public void Print( bool Prompt)
        {
            if (Prompt)
                mBrowser.ShowPrintDialog();
            else
                mBrowser.Print();
        }
        public void SaveAs()
        {
            mBrowser.ShowSaveAsDialog();
        }
        public void PrintPreview()
        {
            mBrowser.ShowPrintPreviewDialog();
        }
        public void PageSetup()
        {
            mBrowser.ShowPageSetupDialog();
        }

    }
}
