using GM.Component;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace GM.View
{
    /// <summary>
    /// LogView.xaml 的交互逻辑
    /// </summary>
    public partial class LogView : UserControl
    {
        private static LogView instance = new LogView();

        private static LogCard logCard = new LogCard();
        private static readonly List<LogCard> logCardList = new List<LogCard>();
        // How many of the oldest cards were dropped; an index minus this is the card's place in
        // logCardList, so an index handed out earlier keeps naming the same card.
        private static int removedCount;
        public LogView()
        {
            InitializeComponent();

            // Static log methods act on whichever LogView was constructed most recently, so only
            // that instance receives cards.
            instance = this;

        }

        private void ScrollToTop(object sender, RoutedEventArgs e)
        {
            ScrollViewer.ScrollToTop();
        }

        private void ScrollToEnd(object sender, RoutedEventArgs e)
        {
            ScrollViewer.ScrollToEnd();
        }
        public async void ScrollToEndAsync()
        {
            // Waits 100 ms so layout can take in newly added cards before scrolling to the end.
            await Task.Delay(100);
            ScrollViewer.ScrollToEnd();
        }

        public static int AddLog()
        {

            logCard = new LogCard();

            instance.LogContainer.Children.Add(logCard);
            logCardList.Add(logCard);

            // Keeps at most 30 cards. Each call adds one, so dropping only the oldest is enough.
            if (logCardList.Count > 30)
            {
                var card = logCardList.ElementAt(0);
                instance.LogContainer.Children.Remove(card);
                logCardList.Remove(card);
                removedCount++;
            }

            // Index of the card just added.
            return removedCount + logCardList.Count - 1;
        }

        public static void ColorLog(string msg, Color color, int index = -1, bool append = false)
        {

            var card = logCard;
            // -1 means the most recently added card; a card already dropped takes no more lines.
            if (index != -1)
            {
                if (index < removedCount) return;
                card = logCardList[index - removedCount];
            }
            if (append)
            {
                card.Append(msg, color);
            }
            else
            {

                card.NewLine(msg, color);
            }
        }
        public static void InfoLog(string msg, int index = -1, bool append = false)
        {

            ColorLog(msg, Colors.Black, index, append);
        }

        public static void SuccLog(string msg, int index = -1, bool append = false)
        {
            ColorLog(msg, Colors.LimeGreen, index, append);
            Complete(true, index);
        }

        public static void WarnLog(string msg, int index = -1, bool append = false)
        {

            Color color = (Color)ColorConverter.ConvertFromString("#ffc111");
            ColorLog(msg, color, index, append);
            // Warnings still mark the card as succeeded.
            Complete(true, index);
        }

        public static void ErrorLog(string msg, int index = -1, bool append = false)
        {

            ColorLog(msg, Colors.Red, index, append);
            Complete(false, index);
        }

        public static void Complete(bool status, int index = -1)
        {
            var card = logCard;
            if (index != -1)
            {
                if (index < removedCount) return;
                card = logCardList[index - removedCount];
            }
            card.Complete(status);
        }

    }
}
