/*
 * Draws one event from a timeline as a card with an image, a "year,month" label and a title,
 * placed below or above a baseline. The constructor sets the content and the side. Update changes
 * only the content. UpdatePosition switches the side.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PQTimelineTool
{
    /// <summary>
    /// node.xaml 的交互逻辑
    /// </summary>
    public partial class node : UserControl
    {
        /// <summary>
        /// Taken from MainWindow.WorkPath in the event constructor and used as the prefix for every
        /// icon path.
        /// </summary>
        private string path;
        public bool IsDown;
         
        public node()
        {
            InitializeComponent();
            IsDown = true;
        }
        public node(MyEvent me,bool isDown)
        {
            InitializeComponent();
            IsDown = isDown;

            path = MainWindow.WorkPath;
            // A null or empty icon leaves the image as it was.
            if (me.icon!=null&&me.icon!=string.Empty)
            {
                featuredImage.Source = new BitmapImage(new Uri(path + me.icon));
            }
            // March 2021 shows as "2021,3".
            tbTime.Text = me.dt.ToString("yyyy,M");
            tbTitle.Text = me.title;

           
            // On the upper side, myGrid1 is rotated 180° about its centre and the whole card is
            // moved up 217 instead of down 217.
            if (!isDown)
            {//如果是上面的 则坐标反向
                myGrid2.Margin = new Thickness(0, 0, 0, 100);
                myGrid1.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                myGrid1.RenderTransformOrigin = new Point(0.5, 0.5); myGrid1.RenderTransform = new RotateTransform(180);
                this.RenderTransform = new TranslateTransform(0, -217);
            } 
            else
            {
                this.RenderTransform = new TranslateTransform(0, 217);
            }
        }
        /// <summary>
        /// Keeps the current side and reuses the path stored when the card was built.
        /// </summary>
        public void Update(MyEvent me)
        {
            if (me.icon != null && me.icon != string.Empty)
            {
                featuredImage.Source = new BitmapImage(new Uri(path + me.icon));
            }
            tbTime.Text = me.dt.ToString("yyyy,M");
            tbTitle.Text = me.title;
        }
        public void UpdatePosition(bool b)
        {
            // Does nothing when the card is already on side b.
            if (b!=IsDown)
            {
                IsDown = b;
                if (IsDown)
                {
                    myGrid1.Margin = new Thickness(0, 0, 0, 0);
                    myGrid1.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    // Clearing the rotation is enough. RenderTransformOrigin can stay, because it
                    // has no effect without a transform.
                    myGrid1.RenderTransform = null;

                    myGrid2.Margin = new Thickness(0, 100, 0, 0);
                    this.RenderTransform = new TranslateTransform(0, 217);
                }
                else
                {
                    // Same steps as the upper-side setup in the constructor.
                    myGrid2.Margin = new Thickness(0, 0, 0, 100);
                    myGrid1.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                    myGrid1.RenderTransformOrigin = new Point(0.5, 0.5); myGrid1.RenderTransform = new RotateTransform(180);
                    this.RenderTransform = new TranslateTransform(0, -217);
                }
            }
        }
    }
}
