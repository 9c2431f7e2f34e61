/*
 * Drives a three-pane status bar. A one-second DispatcherTimer keeps the date and time panes
 * current. The message pane supports temporary messages through a stack: PushStatusText saves the
 * shown text before replacing it, and PopStatusText restores the last saved one.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Nortetro.FinanceExplorer
{
    class MLStatusBar
    {
        TextBlock statusPanel;
        TextBlock datePanel;
        TextBlock timePanel;
        Stack<string> messages = new Stack<string>();

        DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();

        public MLStatusBar(StatusBar statusBar)
        {
            // Panes are found by position: item 2 holds the message, item 1 the date and item 0
            // the time, and each item's content must be a TextBlock.
            statusPanel = (TextBlock)((StatusBarItem)statusBar.Items[2]).Content;
            datePanel = (TextBlock)((StatusBarItem)statusBar.Items[1]).Content;
            timePanel = (TextBlock)((StatusBarItem)statusBar.Items[0]).Content;

            // Filled once at construction so the clock is not blank until the first tick.
            UpdateClock();

            dispatcherTimer.Tick += new EventHandler(DispatcherTimer_Tick);
            dispatcherTimer.Interval = TimeSpan.FromSeconds(1);
            dispatcherTimer.Start();
        }

        public void PopStatusText()
        {
            // Each Pop must follow a matching Push, since Stack.Pop throws
            // InvalidOperationException when empty; with 'Ready' shown, Push('Saving') and then
            // Pop shows 'Ready' again.
            var text = messages.Pop();

            SetPaneText(statusPanel, text);
        }

        private void UpdateClock()
        {
            var time = DateTime.Now;

            var sDate = time.ToShortDateString();
            var sTime = time.ToShortTimeString();

            SetPaneText(datePanel, sDate);
            SetPaneText(timePanel, sTime);
        }

        public void PushStatusText(string text)
        {
            messages.Push(statusPanel.Text);

            SetPaneText(statusPanel, text);
        }

        void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            UpdateClock();
        }

        public void SetPaneText(string text)
        {
            SetPaneText(statusPanel, text);
        }

        private void SetPaneText(TextBlock pane, string text)
        {
            // Load the status text onto the pane
            pane.Text = text;

            // Force the pane to repaint
            WpfHelper.ForceRefresh(pane);
        }
    }
}
