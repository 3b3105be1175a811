/*
 * Builds timestamped, colored status entries and queues them on a shared thread-safe queue, so
 * background threads can post status lines without touching any list view.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Windows.Forms;

namespace NetNetAdminScheduler
{
    public static class Common
    {
        public static ConcurrentQueue<ListViewItem> UIMessageQueue = new ConcurrentQueue<ListViewItem>();
        public static void AddStatusToScreen(string statusString, Color oColor)
        {
            ListViewItem lvItemStatus = new ListViewItem();
            // Local clock time, formatted by the current culture.
            lvItemStatus.Text = DateTime.Now.ToString() + " : " + statusString;
            lvItemStatus.ForeColor = oColor;
            UIMessageQueue.Enqueue(lvItemStatus);
        }
    }
}
