/*
 * Edits one timeline event: a time, a title, body text and up to three pictures, one of which can
 * be featured as the event's icon. The constructors either fill the form and the three picture
 * slots from a MyEvent or start a blank one. Clicking a slot picks a file and opens a crop
 * overlay: CropImage and SetMask draw its mask, and the cutGrid mouse handlers drag it.
 * btCut_MouseDown_1 then crops, scales and writes a PNG under the work path and stores its
 * relative path in the event, with cutImg.Tag (set before the overlay opens) telling it whether
 * this is a slot picture or the square featured icon. Saving, deleting and cancelling store
 * nothing here; they hand the event to the fAdd, fModify, fDelete or fCancel callbacks set by the
 * owner.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;

namespace PQTimelineTool
{
    /// <summary>
    /// Callbacks the owner assigns to fAdd, fModify, fDelete and fCancel; the MyEvent ones receive
    /// the same mevent instance this editor has been changing.
    /// </summary>
    public delegate void ADDMETHOD(MyEvent me);
    public delegate void MODIFYMETHOD(MyEvent me);
    public delegate void DELETEMETHOD(MyEvent me);
    public delegate void CANCELMETHOD();

    /// <summary>
    /// Interaction logic for NodeEditor.xaml
    /// </summary>
    public partial class NodeEditor : UserControl
    {
        /// <summary>
        /// Work folder from MainWindow.WorkPath; picture paths kept in the event are relative and
        /// are appended to it directly, e.g. path + "\images\timeline3.png".
        /// </summary>
        private String path;
        /// <summary>
        /// Static, so the counter is shared by every editor in the process and each cut advances it
        /// by one, giving timeline0.png, timeline1.png and so on.
        /// </summary>
        static public uint Count;//to rename the images uniquely

        /// <summary>
        /// Parallel arrays: slot i uses bs[i] for its highlight border, imgs[i] for its thumbnail
        /// (whose Tag holds the full file path), grids[i] for its replace/delete button overlay,
        /// and mevent.images[i] for its data.
        /// </summary>
        private Border[] bs;
        private Image[] imgs;
        private Grid[] grids;
        private int index;//the current image index
        private MyEvent mevent;
        /// <summary>
        /// Slot whose picture is featured, or -1 when none; kept in step with the isFeatured flags
        /// and mevent.icon.
        /// </summary>
        private int featureIndex = -1;
        private bool isModify; //true when modifying the event,otherwise false

        public ADDMETHOD fAdd;
        public MODIFYMETHOD fModify;
        public DELETEMETHOD fDelete;
        public CANCELMETHOD fCancel;

        /// <summary>
        /// Crop rectangle: posx and posy are its top-left corner and realw and realh its size, all
        /// in layout units within the area inside myGrid's margins, not in image pixels.
        /// </summary>
        private double posx;
        private double posy;
        private double realw;
        private double realh;
        /// <summary>
        /// Last pointer position seen during a drag, in myGrid coordinates; each move adds only the
        /// change since this point.
        /// </summary>
        private double dx;
        private double dy;
        /// <summary>
        /// isDown is true between mouse down and up on the crop overlay; lastCursor is the axis
        /// cursor chosen by CropImage, put back when the drag ends.
        /// </summary>
        private bool isDown;
        private Cursor lastCursor;

        /// <summary>
        /// Blank editor for a new event: isModify stays false, so saving calls fAdd.
        /// </summary>
        public NodeEditor()
        {
            InitializeComponent();
            this.Loaded += NodeEditor_Loaded;
            bs = new Border[] { b1, b2, b3 };
            imgs = new Image[] { img1, img2, img3 };
            grids = new Grid[] { grid1, grid2, grid3 };
            index = 0;
            isModify = false;
            mevent = new MyEvent();
            path = MainWindow.WorkPath;
        }

        /// <summary>
        /// Editor for an existing event: isModify is true, so saving calls fModify with the same
        /// instance, which this editor changes in place.
        /// </summary>
        public NodeEditor(MyEvent me)
        {
            InitializeComponent();
            this.Loaded += NodeEditor_Loaded;
            path = MainWindow.WorkPath;
            bs = new Border[] { b1, b2, b3 };
            imgs = new Image[] { img1, img2, img3 };
            grids = new Grid[] { grid1, grid2, grid3 };
            index = 0;
            mevent = me;
            isModify = true;
            // Same "yyyy - M" format that Calendar_DisplayDateChanged writes and btSave_MouseDown
            // parses back.
            tbTime.Text = me.dt.ToString("yyyy - M");
            tbEvent.Text = me.title;
            tbEvent.isEdited = true;
            // Empty content leaves tbContent in its own initial state; only non-empty content
            // marks it as edited.
            if (me.content != String.Empty) {
                tbContent.Text = me.content;
                tbContent.isEdited = true;
            } 
            if (me.images.Length > 0) {
                // Only the first three entries fit the three slots; null entries leave their slot
                // empty with no border.
                for (int i = 0; i < me.images.Length && i<3; i++) {
                    if (me.images[i] != null) {
                        bs[i].BorderThickness = new Thickness(4);
                        // Thumbnails load from path plus the stored relative path, and the Tag
                        // keeps that full path so the featured-icon crop can reload the file
                        // later.
                        imgs[i].Source = new BitmapImage(new Uri(path + me.images[i].path, UriKind.Absolute));
                        imgs[i].Tag = path + me.images[i].path;
                        if (me.images[i].isFeatured) {
                            featureIndex = i;
                        }
                        // Slot 0 starts as the current slot: green border and the large preview;
                        // if slot 0 is empty, nothing here sets the preview.
                        if (i == 0) {
                            bs[i].BorderBrush = new SolidColorBrush(Colors.Green);
                            imgContent.Source = new BitmapImage(new Uri(path + me.images[i].path, UriKind.Absolute));
                            imgFeature.Visibility = Visibility.Visible;
                            if (featureIndex == 0) {
                                imgFeature.Source = new BitmapImage(new Uri(@"\Images\done_set as featured img.png", UriKind.Relative));
                            }
                            index = 0;
                        }
                        else {
                            bs[i].BorderBrush = new SolidColorBrush(Colors.White);
                        }
                    }
                }
            }
            

        }

        /// <summary>
        /// The margin needs the parent's laid-out width, so sp is placed only after load; the
        /// control must sit directly in a Grid, since Parent is cast to one.
        /// </summary>
        private void NodeEditor_Loaded(object sender, RoutedEventArgs e)
        {
            //make sp at center when loaded
            Grid parentGrid = this.Parent as Grid;
            // Left margin is half the parent's actual width plus a fixed offset.
            sp.Margin = new Thickness(parentGrid.ActualWidth / 2 +  460 - 20 , 0, 0, 0);
            myCalendar.DisplayDateChanged += Calendar_DisplayDateChanged;
        }

        //arg sender can be Grid and Image
        private void img1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //use index to identify which picture
            if (sender is Grid) {
                Grid g = sender as Grid;
                // Slot grids carry their slot number as a string Tag ("0", "1" or "2"), which
                // becomes the current slot.
                index = Int32.Parse(g.Tag as string);
            }
            
            // An empty slot, or a click on an Image such as the replace button, opens the file
            // picker; a click on a filled slot only makes it current.
            if(mevent.images[index] == null || sender is Image){
                System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
                ofd.Filter = "Image files(*.jpg, *.jpeg, *.png, *.bmp)|*.jpg;*.jpeg;*.png;*.bmp";
                ofd.Multiselect = false;
                System.Windows.Forms.DialogResult result = ofd.ShowDialog();

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    // Tag 0 marks a slot-picture crop at a 648:864 height-to-width ratio, which
                    // btCut_MouseDown_1 later caps at 920×690 pixels.
                    cutGrid.Visibility = Visibility.Visible;
                    //the tag for btnsavecut to check whether we need to crop
                    cutImg.Tag = 0;
                    BitmapImage bi = new BitmapImage(new Uri(ofd.FileName, UriKind.Absolute));
                    CropImage(bi, 648.0/864.0);
                }
            }
            else {
                ShowIcon(index);
            }
        }

        /// <summary>
        /// Fits bi into the editing area keeping its aspect, sets the largest centred rectangle
        /// whose height/width equals ratio inside it, and draws the mask. For a 1000×600 area and a
        /// 2000×1000 picture: the picture is wider than the area, so w=1000 and h=500; 500/1000 is
        /// below 0.75, so realw=666.67, realh=500, posx=166.67, posy=50, and dragging is sideways.
        /// </summary>
        private void CropImage(BitmapImage bi, double ratio)
        {
            cutImg.Source = bi;
            double w;
            double h;
            // Area height excludes myGrid's top and bottom margins; SetMask, the drag limits and
            // the pixel mapping in btCut_MouseDown_1 use the same height, so they must change
            // together.
            double w0 = this.ActualWidth;
            double h0 = this.ActualHeight - myGrid.Margin.Top - myGrid.Margin.Bottom;
            if ((double)bi.PixelWidth / bi.PixelHeight > w0 / h0)
            {
                w = w0;
                h = w0 * bi.PixelHeight / bi.PixelWidth;
            }
            else
            {
                h = h0;
                w = h0 * bi.PixelWidth / bi.PixelHeight;
            }
            // Picture taller than the ratio: the crop spans the full width and slides vertically,
            // shown by the north–south cursor.
            if (h / w > ratio)
            {
                realw = w;
                realh = w * ratio;
                this.Cursor = Cursors.ScrollNS;
                lastCursor = this.Cursor;
            }
            else if (h / w < ratio)
            {
                // Picture wider than the ratio: the crop spans the full height and slides
                // sideways.
                realw = h / ratio;
                realh = h;
                this.Cursor = Cursors.ScrollWE;
                lastCursor = this.Cursor;
            }
            else
            {
                // An exact match leaves no room to drag, so only lastCursor is set, to the arrow.
                realw = w;
                realh = h;
                lastCursor = Cursors.Arrow;
            }
            posx = (w0 - realw) / 2;
            posy = (h0 - realh) / 2;
            SetMask(posx, posy, realw, realh);
        }

        //set the mask
        private void SetMask(double x, double y, double w, double h)
        {
            // Four rectangles shade everything outside the crop: rtLeft the strip left of it,
            // rtRight the rest on the right, and rtTop and rtBottom the parts above and below,
            // kept to the crop's own columns by their side margins.
            rtLeft.Width = x;
            rtTop.Height = y;
            rtTop.Width = w;
            rtTop.Margin = new Thickness(x, 0, this.ActualWidth - w - x, 0);
            rtRight.Width = this.ActualWidth - w - x;
            rtBottom.Height = this.ActualHeight - myGrid.Margin.Top - myGrid.Margin.Bottom - h - y;
            rtBottom.Margin = new Thickness(x, 0, this.ActualWidth - w - x, 0);
        }
        //Calendar_DisplayDateChanged
        private void Calendar_DisplayDateChanged(object sender, CalendarDateChangedEventArgs e)
        {
            // A different month, or a pick made in Year mode, is taken as the chosen date: it goes
            // into tbTime and the calendar closes.
            if (e.RemovedDate.Value.Month != e.AddedDate.Value.Month || myCalendar.DisplayMode == CalendarMode.Year)//if month changed, input the time
            {
                tbTime.Text = myCalendar.DisplayDate.ToString("yyyy - M");
                myCalendar.Visibility = Visibility.Collapsed;
            }
            else
            {
                //need to reset DisplayModeChanged event
                DateTime tempdt = myCalendar.DisplayDate;
                // Otherwise the calendar is replaced by a fresh one at the same date in Year mode,
                // so a month rather than a day is chosen; the new instance needs its position and
                // both handlers set again by hand.
                edGrid.Children.Remove(myCalendar);
                myCalendar = new Calendar();
                myCalendar.DisplayDate = tempdt;
                edGrid.Children.Add(myCalendar);
                myCalendar.VerticalAlignment = VerticalAlignment.Bottom;
                myCalendar.Margin = new Thickness(-100, 0, 0, 50);
                myCalendar.DisplayMode = CalendarMode.Year;
                // This handler switches the mode back to Year whenever it turns to Month, keeping
                // the picker at month level.
                myCalendar.DisplayModeChanged += myCalendar_DisplayModeChanged_1;
                myCalendar.DisplayDateChanged += Calendar_DisplayDateChanged;
            }
        }

        private void tbTime_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DateTime tempdt;
            // When the text does not parse, the calendar opens at whatever date it last showed.
            if (DateTime.TryParse(tbTime.Text, out tempdt))
            {
                myCalendar.DisplayDate = tempdt;
            }
            myCalendar.Visibility = Visibility.Visible;
        }

        private void myCalendar_LostFocus(object sender, RoutedEventArgs e)
        {
            
        }

        //show the previous icon
        private void Image_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            // Wraps round the three slots: 0 goes to 2, and Image_MouseDown_2 sends 2 back to 0.
            index -= 1;
            if (index < 0) index = 2;
            ShowIcon(index);
        }

        //show the next icon
        private void Image_MouseDown_2(object sender, MouseButtonEventArgs e)
        {
            index += 1;
            if (index > 2) index = 0;
            ShowIcon(index); 
        }

        //there are three pictures, only the current one is highlighted and shows its buttons
        //show the current picture's state
        private void ShowIcon(int index)
        {
            //showContent
            if (mevent.images[index] == null)
            {
                // An empty slot shows the empty-state picture and hides the featured badge; the
                // parameter index shadows the field, and callers pass the field.
                imgContent.Source = new BitmapImage(new Uri(@"\Images\popup_empty_state.png", UriKind.Relative));
                imgFeature.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Filled slot: the preview shows a clone of its thumbnail, and the badge shows the
                // done state only when this slot is featureIndex.
                imgContent.Source = imgs[index].Source.Clone();
                imgFeature.Visibility = Visibility.Visible;
                if (index == featureIndex)
                {
                    imgFeature.Source = new BitmapImage(new Uri(@"\Images\done_set as featured img.png", UriKind.Relative));
                }
                else
                {
                    imgFeature.Source = new BitmapImage(new Uri(@"\Images\set as featured img.png", UriKind.Relative));
                }
            }
                        
            // Only the current slot, and only if it holds a picture, gets the green border and its
            // button overlay; every other slot turns white and hides its overlay.
            for (int i = 0; i < bs.Length; i++)
            {
                if (i == index && mevent.images[i] != null)
                {
                    bs[i].BorderBrush = new SolidColorBrush(Colors.Green);
                    grids[i].Visibility = Visibility.Visible;
                }
                else {
                    bs[i].BorderBrush = new SolidColorBrush(Colors.White);
                    grids[i].Visibility = Visibility.Collapsed;
                }
            }
        }

        //save the event
        private void btSave_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DateTime dt;
            bool isTimeValid = DateTime.TryParse(tbTime.Text, out dt);
            // Time, title and content go into mevent before the check below, so a rejected save
            // still leaves them in the event object.
            if (isTimeValid) { mevent.dt = dt; }
            if (tbEvent.isEdited) mevent.title = tbEvent.Text;
            if (tbContent.isEdited) mevent.content = tbContent.Text;
            //if event is null
            if (!isTimeValid || mevent.title == String.Empty || !tbEvent.isEdited)
            {
                System.Windows.MessageBox.Show("The event's time or title can not be null.");
                return;
            }
            // The owner decides what saving means; with no callback set, a valid save does nothing
            // visible.
            if (isModify)
            {
                if (fModify != null) fModify(mevent);
            }
            else
            {
                if (fAdd != null) fAdd(mevent);
            }
            
        }

        //delete the event
        private void btDelete_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Deleting only hands the event to the owner; nothing is removed here.
            if (fDelete != null)
                fDelete(mevent);
        }

        //cancel the current edit
        private void btCancel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (fCancel != null)
                fCancel();
        }

        //if clicked on the cutGrid
        private void cutGrid_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("mousedown");
            // Starts a drag on the crop overlay; the arrow cursor shows while dragging.
            isDown = true;
            dx = e.GetPosition(myGrid).X;
            dy = e.GetPosition(myGrid).Y;
            this.Cursor = Cursors.Arrow;
        }

        private void cutGrid_MouseMove_1(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The crop moves only along the axis where the picture exceeds the crop by more than
            // 0.5 units; if neither does, the mask is redrawn unchanged.
            if (!isDown) return;
            //keep the crop area inside the cutImg

            if (cutImg.ActualHeight > realh + 0.5)
            {
                posy += e.GetPosition(myGrid).Y - dy;
                dy = e.GetPosition(myGrid).Y;
                //set limitation
                if (posy + realh > (cutImg.ActualHeight + this.ActualHeight - myGrid.Margin.Top - myGrid.Margin.Bottom) / 2)
                {
                    // The limits take cutImg as centred in the area: its top edge is at
                    // (areaHeight − cutImg.ActualHeight)/2 and its bottom at (areaHeight +
                    // cutImg.ActualHeight)/2. For a 600-high area and a 500-high picture, posy
                    // stays between 50 and 550 − realh.
                    posy = (cutImg.ActualHeight + this.ActualHeight - myGrid.Margin.Top - myGrid.Margin.Bottom) / 2 - realh;
                }
                else if (posy < (this.ActualHeight - myGrid.Margin.Top - myGrid.Margin.Bottom - cutImg.ActualHeight) / 2)
                {
                    posy = (this.ActualHeight - myGrid.Margin.Top - myGrid.Margin.Bottom - cutImg.ActualHeight) / 2;
                }
            }
            else if (cutImg.ActualWidth > realw + 0.5)
            {
                posx += e.GetPosition(myGrid).X - dx;
                dx = e.GetPosition(myGrid).X;
                // Same clamp sideways, with the picture's left edge at (ActualWidth −
                // cutImg.ActualWidth)/2.
                if (posx + realw > (this.ActualWidth + cutImg.ActualWidth) / 2)
                {
                    posx = (cutImg.ActualWidth + this.ActualWidth) / 2 - realw;
                }
                else if (posx < (this.ActualWidth - cutImg.ActualWidth) / 2)
                {
                    posx = (this.ActualWidth - cutImg.ActualWidth) / 2;
                }
            }
            SetMask(posx, posy, realw, realh);
        }

        private void cutGrid_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("mouseup");
            isDown = false;
            // Puts back the axis cursor chosen by CropImage.
            this.Cursor = lastCursor;
        }

        //if clicked on btcut
        private void btCut_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            
            BitmapImage bi = cutImg.Source as BitmapImage;
            // Maps the crop from layout units to source pixels: subtract the picture's left or top
            // offset in the area, then scale by pixels per unit. With cutImg 1000 units wide for a
            // 2000-pixel picture and posx 166.67, x ≈ 333 and width ≈ 1333; the casts truncate.
            System.Windows.Int32Rect region = new System.Windows.Int32Rect(
                (int)((posx - (this.ActualWidth - cutImg.ActualWidth) / 2) * bi.PixelWidth / cutImg.ActualWidth),
                (int)((posy - (this.ActualHeight - myGrid.Margin.Top - myGrid.Margin.Bottom - cutImg.ActualHeight) / 2) * bi.PixelHeight / cutImg.ActualHeight),
                (int)(realw * bi.PixelWidth / cutImg.ActualWidth), (int)(realh * bi.PixelHeight / cutImg.ActualHeight));
            Console.WriteLine(cutImg.Source.Width + " " + cutImg.Source.Height);
            CroppedBitmap cb = new CroppedBitmap(bi, region);
            PngBitmapEncoder pbe = new PngBitmapEncoder();
            pbe.Frames.Add(BitmapFrame.Create(cb));
            System.IO.MemoryStream stream = new MemoryStream();
            pbe.Save(stream);
            stream.Flush();
            stream.Position = 0;
            // The PNG round trip passes the WPF crop to System.Drawing. Image.FromStream reads from
            // the stream's position, so it is rewound to the PNG's start, and needs the stream to
            // stay open while the image is used.
            System.Drawing.Image image = System.Drawing.Image.FromStream(stream);

            // Tag 0 (slot picture) caps the output at 920×690 and tag 1 (featured icon) at
            // 240×240, each side on its own; a 1333×1000 region becomes 920×690, while a side
            // already under its cap keeps its size.
            int tag = (int)cutImg.Tag;
            System.Drawing.Bitmap bitmap;
            int width;
            int height;
            if (tag == 0)
            {
                width = 920 < region.Width ? 920 : region.Width;
                height = 690 < region.Height ? 690 : region.Height;
                bitmap = new System.Drawing.Bitmap(width, height);
            }
            else {
                width = 240 < region.Width ? 240 : region.Width;
                height = 240 < region.Height ? 240 : region.Height;
                bitmap = new System.Drawing.Bitmap(width, height);
            }
            

            // 绘制图形
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap);
            // Draws the whole cropped image into the whole new bitmap, so scaling is the only
            // change, with settings that favour quality.
            try
            {
                // 平滑处理
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

                // 反走样模式
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                System.Drawing.Imaging.ImageAttributes ia = new System.Drawing.Imaging.ImageAttributes();
                //以被缩放图片的左上角为原点，去掉平滑缩放后图片的边框。这个属性非常的重要
                ia.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                g.DrawImage(image, new System.Drawing.Rectangle(0, 0, width, height), 0, 0, 
                    image.Width, image.Height, System.Drawing.GraphicsUnit.Pixel, ia);
            }
            finally
            {
                if (g != null)
                    g.Dispose();
            }
            // The images folder under the work path is created on first use.
            if (!Directory.Exists(path + "\\images"))
            {
                Directory.CreateDirectory(path + "\\images");
            }
            // The stored path is relative to the work folder and starts with a backslash; the
            // event keeps it, while the file is written to path + realpath.
            string realpath = @"\images\" + "timeline" + (Count++).ToString() + ".png";
            bitmap.Save(path + realpath, System.Drawing.Imaging.ImageFormat.Png);
            bitmap.Dispose();
            image.Dispose();
            stream.Close();

            if (tag == 0)
            {
                // A newly placed picture is never featured at first. Replacing the featured
                // picture also clears the featured slot and the event's icon path, as deleting it
                // does.
                mevent.images[index] = new FeatureImage(realpath, false);
                if (featureIndex == index)
                {
                    featureIndex = -1;
                    mevent.icon = "";
                }
                // The thumbnail shows the full-resolution crop cb, not the scaled file; its Tag
                // points at the file, which the featured-icon crop reloads.
                imgs[index].Source = cb;
                imgs[index].Tag = path + realpath;
                imgFeature.Visibility = Visibility.Visible;
                imgFeature.Source = new BitmapImage(new Uri(@"Images\set as featured img.png", UriKind.Relative));
                bs[index].BorderThickness = new Thickness(4);
                this.ShowIcon(index);
            }
            else {
                // For tag 1 the new file becomes the event's icon and the current slot is flagged
                // featured; the slot picture itself is unchanged.
                mevent.icon = realpath;
                mevent.images[index].isFeatured = true;
                imgFeature.Source = new BitmapImage(new Uri(@"\Images\done_set as featured img.png", UriKind.Relative));
            }
            
            cutGrid.Visibility = Visibility.Collapsed;
            lastCursor = Cursors.Arrow;
            this.Cursor = Cursors.Arrow;
            e.Handled = true;
        }

        //if clicked on imgFeature
        private void imgFeature_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            // The flags change before any crop is confirmed: the current slot becomes featured and
            // every other filled slot loses the flag, while mevent.icon is set only when the
            // square crop is cut.
            featureIndex = index;
            for (int i = 0; i < mevent.images.Count(); i++ )
            {
                if(mevent.images[i] != null){
                    if (i == featureIndex)
                    {
                        mevent.images[i].isFeatured = true;
                    }
                    else {
                        mevent.images[i].isFeatured = false;
                    }
                }
            }
            cutGrid.Visibility = Visibility.Visible;
            cutImg.Tag = 1;
            // Reloads the saved slot picture from its full path and crops it square (ratio 1) with
            // Tag 1, so the icon comes from the stored, already-scaled file.
            CropImage(new BitmapImage(new Uri(imgs[index].Tag as string, UriKind.Absolute)), 1);
        }

        //switch the editGrid's visibility if needed
        private void UserControl_MouseDown_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The hit test starts at the click point and ends at the first visual hitCallback
            // accepts.
            Point p = e.GetPosition(this);
            VisualTreeHelper.HitTest(this, null, new HitTestResultCallback(hitCallback), new PointHitTestParameters(p));

        }

        //when clicked on the usercontrol, hide the calendar unless it or tbTime was hit, and move the focus away from the text boxes
        HitTestResultBehavior hitCallback(HitTestResult re)
        {
            // Only images, text blocks, calendars, grids, text boxes and borders end the test; any
            // other visual lets it go on to those beneath.
            if (re.VisualHit is System.Windows.Controls.Image || re.VisualHit is System.Windows.Controls.TextBlock
                || re.VisualHit is System.Windows.Controls.Calendar || re.VisualHit is System.Windows.Controls.Grid
                || re.VisualHit is System.Windows.Controls.TextBox || re.VisualHit is System.Windows.Controls.Border)
            {
                // A hit on the calendar, a border, the crop picture or tbTime keeps the calendar
                // open; any other accepted hit closes it.
                if (myCalendar.Visibility == Visibility.Visible && !(re.VisualHit is System.Windows.Controls.Calendar) && !(re.VisualHit is System.Windows.Controls.Border) 
                    && re.VisualHit != cutImg && !re.VisualHit.Equals(tbTime))
                {
                    myCalendar.Visibility = Visibility.Collapsed;
                }
                // Focus moves to hidetb so text boxes lose it, unless the hit was on text or the
                // calendar.
                if (!(re.VisualHit is System.Windows.Controls.TextBox) && !(re.VisualHit is System.Windows.Controls.TextBlock) && !(re.VisualHit is System.Windows.Controls.Calendar) )
                {
                    hidetb.Focus();
                }
                return HitTestResultBehavior.Stop;
            }
            return HitTestResultBehavior.Continue;
        }

        private void btCutCancel_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            // Cancelling the crop leaves mevent and the slot as they are; for a featured-icon
            // crop, the flags set in imgFeature_MouseDown_1 stay set.
            cutGrid.Visibility = Visibility.Collapsed;
            this.Cursor = Cursors.Arrow;
            e.Handled = true;
        }

        //if replace img
        private void Image_MouseDown_3(object sender, MouseButtonEventArgs e)
        {
            // The sender is an Image, so img1_MouseDown keeps the current slot and opens the
            // picker; it never reads its event argument, so null is passed. Handled stops the
            // click reaching the slot grid beneath.
            img1_MouseDown(sender, null);
            e.Handled = true;
        }
        //if delete img
        private void Image_MouseDown_4(object sender, MouseButtonEventArgs e)
        {
            // Walks up from the delete button: button, StackPanel, overlay Grid, then slot Grid,
            // whose first child is the slot's base Image, reset to the add-new placeholder.
            Image img = sender as Image;
            StackPanel buttonPanel = img.Parent as StackPanel;
            Grid deleteGrid = buttonPanel.Parent as Grid;
            Grid imgGrid = deleteGrid.Parent as Grid;
            deleteGrid.Visibility = Visibility.Collapsed;
            Image imgBase = imgGrid.Children[0] as Image;
            imgBase.Source = new BitmapImage(new Uri(@"\Images\add_new_img.png", UriKind.Relative));
            // The slot cleared is the current index, since only the current slot's overlay is
            // shown; clearing the featured slot also clears the icon path.
            bs[index].BorderThickness = new Thickness(0);
            mevent.images[index] = null;
            imgFeature.Visibility = Visibility.Collapsed;
            if (featureIndex == index)
            {
                featureIndex = -1;
                mevent.icon = "";
            }
            imgContent.Source = new BitmapImage(new Uri(@"\Images\popup_empty_state.png", UriKind.Relative));
            e.Handled = true;
        }

        private void myCalendar_DisplayModeChanged_1(object sender, CalendarModeChangedEventArgs e)
        {
            Console.WriteLine("change");
            
            // Keeps the calendar in Year mode: a switch to Month is undone at once.
            if (e.NewMode == CalendarMode.Month)
            {
                myCalendar.DisplayMode = CalendarMode.Year;
            }
        }

        private void tbEvent_GotFocus_1(object sender, RoutedEventArgs e)
        {
            // Focusing the title box closes the calendar.
            myCalendar.Visibility = Visibility.Collapsed;
        }
    }
}
