/*
 * Keeps an in-memory, newest-first list of timestamped log lines, can time work between two calls
 * that share a key, and can show the log in a popup. The shared Current instance is created
 * lazily, but any constructor call replaces it. A keyed LogString call first records a start time,
 * and the second call with the same key logs the elapsed milliseconds and clears that key.
 * GetScrollableLogStack copies the current LogList into read-only text boxes, and ShowPopup places
 * that view in a light-dismiss popup sized to the window.
 */
using System;
using System.Collections.ObjectModel;
using Windows.UI;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Panel = Windows.UI.Xaml.Controls.Panel;

namespace pdftron.PDF.Tools
{
    public class UtilityLogger
    {
        public static UtilityLogger Current
        {
            get
            {
                if (_Current == null)
                {
                    _Current = new UtilityLogger();
                }

                return _Current;
            }
        }

        private static UtilityLogger _Current;

        /// <summary>
        /// Each new instance overwrites the shared field, so Current returns whichever logger was
        /// constructed last.
        /// </summary>
        public UtilityLogger()
        {
            _LogList = new ObservableCollection<LogItem>();
            _Timings = new System.Collections.Generic.Dictionary<string, DateTime>();
            
            _Current = this;
        }

        public class LogItem
        {
            public LogItem(string txt)
            {
                LogText = txt;
            }

            public string LogText { get; private set; }
        }

        private ObservableCollection<LogItem> _LogList;
        private System.Collections.Generic.Dictionary<string, DateTime> _Timings;

        public ObservableCollection<LogItem> LogList
        {
            get { return _LogList; }
        }

        public void LogString(string log)
        {
            DateTime logTime = DateTime.Now;
            // Only milliseconds are zero-padded, so 9:05:03.007 is written as "9:5:3.007 - text".
            string logText = String.Format("{0}:{1}:{2}.{3:000} - {4}", 
                logTime.Hour,
                logTime.Minute,
                logTime.Second,
                logTime.Millisecond,
                log);
            // Inserting at index 0 keeps the newest entry first in the list.
            _LogList.Insert(0, new LogItem(logText));
        }

        /// <summary>
        /// The first call for a key stores the start time, logs plainly and returns false. The next
        /// call logs the elapsed time and removes the key so it can be reused. For example, 150 ms
        /// gives "(150ms)- text" and returns true.
        /// </summary>
        public bool LogString(string log, string key)
        {
            if (_Timings.ContainsKey(key))
            {
                DateTime logTime = DateTime.Now;
                TimeSpan diff = logTime - _Timings[key];
                _Timings.Remove(key);
                string logText = String.Format("{0}:{1}:{2}.{3:000} ({5}ms)- {4}",
                    logTime.Hour,
                    logTime.Minute,
                    logTime.Second,
                    logTime.Millisecond,
                    log,
                    (int)diff.TotalMilliseconds);
                _LogList.Insert(0, new LogItem(logText));
                // The test uses the unrounded span, so 100.4 ms prints as 100ms yet still returns
                // true.
                if (diff.TotalMilliseconds > 100)
                    return true;
            }
            else
            {
                _Timings[key] = DateTime.Now;
                LogString(log);
            }

            return false;
        }

        public FrameworkElement GetScrollableLogStack()
        {
            ScrollViewer scroller = new ScrollViewer();
            scroller.ZoomMode = ZoomMode.Disabled;
            scroller.HorizontalScrollMode = ScrollMode.Disabled;
            scroller.VerticalScrollMode = ScrollMode.Auto;
            StackPanel stack = new StackPanel();
            stack.Orientation = Orientation.Vertical;
            stack.Width = 500;
            scroller.Content = stack;
            stack.Background = new SolidColorBrush(Colors.Black);
            // The view is a snapshot, so lines logged after this call never appear in it.
            foreach (var log in LogList)
            {
                TextBox tb = new TextBox();
                tb.IsReadOnly = true;
                tb.AcceptsReturn = true;
                tb.HorizontalAlignment = HorizontalAlignment.Stretch;
                tb.Text = log.LogText;
                tb.Foreground = new SolidColorBrush(Colors.White);
                stack.Children.Add(tb);
            }

            return scroller;
        }

        public void ShowPopup()
        {
            Windows.UI.Xaml.Controls.Primitives.Popup popup = new Windows.UI.Xaml.Controls.Primitives.Popup();
            popup.IsLightDismissEnabled = true;
            popup.Child = GetScrollableLogStack();
            (popup.Child as FrameworkElement).Height = Window.Current.Bounds.Height - 80;
            popup.Height = Window.Current.Bounds.Height - 80;
            popup.HorizontalOffset = 200;
            popup.VerticalOffset = 80;
            popup.IsOpen = true;
        }
    }
}
