/*
 * Shows a horizontal timeline of dated events, each drawn as a node control on myGrid inside the
 * scroll viewer sv, and keeps those nodes in step with the event list myevents, which Add, Remove
 * and Open keep sorted by date. NodeEditor overlays call back into Add, Modify, Remove or Cancel,
 * and each of these changes the list, lays out the nodes again and removes the overlay. A timeline
 * is stored as a folder holding timeline.xml and an images folder. While WorkPath equals the temp
 * folder the work has no name, so saving opens the folder panel ioGrid, and nextAction holds the
 * new, open or close step to run once that panel closes. isModify records unsaved changes and
 * decides whether New, Open and Quit first ask to save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace PQTimelineTool
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Event data in timeline order; entry i belongs to the node at myGrid child index i + 2,
        /// since Arrange and Clear never remove the first two children of myGrid.
        /// </summary>
        List<MyEvent> myevents;
        /// <summary>
        /// Node whose editor is open; node_MouseDown sets it and Modify reads it.
        /// </summary>
        private node selected;
        /// <summary>
        /// Smallest gap in pixels between neighbouring nodes; Modify also keeps this margin between
        /// the selected node and the right edge of the view.
        /// </summary>
        private const int MinDis = 125;

        /// <summary>
        /// Drag-to-scroll state: mouseDown is set only when a press lands on the grid's own
        /// background, and downx is the press position in content coordinates (window X plus scroll
        /// offset).
        /// </summary>
        private bool mouseDown;
        private double downx;
        /// <summary>
        /// Offset step for each tick of the scroll timer in Modify, a hundredth of the distance to
        /// the target.
        /// </summary>
        private double disscroll;

        /// <summary>
        /// Folder of the open timeline; it equals tempDir while the timeline has no name, which
        /// every save path checks.
        /// </summary>
        public static string WorkPath;
        /// <summary>
        /// Scratch folder under the working directory; Save(true) copies its images folder into a
        /// newly named timeline.
        /// </summary>
        private string tempDir = Environment.CurrentDirectory + "\\temp";

        private bool isModify;

        /// <summary>
        /// Node controls built by Arrange, in the same order as myevents; Modify re-sorts them by
        /// the date kept in each node's Tag.
        /// </summary>
        private List<node> nodes;

        /// <summary>
        /// Step deferred until the folder panel closes: "new", "open", "close", or empty for none.
        /// </summary>
        private string nextAction;
       
        public MainWindow()
        {
            InitializeComponent();

            myevents = new List<MyEvent>();
            nodes = new List<node>();

            mouseDown = false;
            nextAction = "";

            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
        }

        /// <summary>
        /// Sizing the grid and the axis line to the window lets an empty timeline fill the view
        /// without scrolling. Only files directly inside temp are deleted; Directory.GetFiles does
        /// not recurse, so an existing images subfolder stays.
        /// </summary>
        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.myGrid.Width = this.Width;
            this.myGrid.Height = this.Height;
            this.myLine.X2 = this.Width;

            WorkPath = tempDir;
            if (Directory.Exists(WorkPath))
            {
                string[] files = Directory.GetFiles(WorkPath);
                foreach (string fn in files)
                    File.Delete(fn);
            }
            else
                Directory.CreateDirectory(WorkPath);


            this.tbTitle.isEdited = false;
        }

        /// <summary>
        /// The editor is added as the last child of grid, and Add, Modify, Remove and Cancel each
        /// close it by removing that last child, so nothing else may be appended to grid while it
        /// is open. spOperate stays hidden until then.
        /// </summary>
        private void btAdd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            NodeEditor editor = new NodeEditor();
            editor.Margin = new Thickness(0,0,0,0);
            editor.fAdd = new ADDMETHOD(Add);
            editor.fDelete = new DELETEMETHOD(Remove);
            editor.fCancel = new CANCELMETHOD(Cancel);

            grid.Children.Add(editor);
            spOperate.Visibility = Visibility.Hidden;
        }
        private void Add(MyEvent me)
        {
            myevents.Add(me);
            // Re-sorting by date before Arrange places the new event among the others by its date
            // rather than at the end.
            myevents = myevents.OrderBy(f => f.dt).ToList();
            Arrange();

            grid.Children.RemoveAt(grid.Children.Count - 1);
            spOperate.Visibility = Visibility.Visible;
            isModify = true;
        }
        /// <summary>
        /// Replaces the event of the selected node and, without rebuilding, recomputes every node
        /// position with the same spacing rule as Arrange. Nodes that moved are animated over one
        /// second, and the view scrolls smoothly when the edited node ends up outside it.
        /// </summary>
        private void Modify(MyEvent me)
        {
            if (selected != null)
            {
                int index = myGrid.Children.IndexOf(selected);
                // Child index minus the two fixed children gives the event's slot; the slot keeps
                // its place in myevents even when the new date changes the order.
                myevents[index - 2] = me;

                selected.Update(me);
                // The Tag date is what the sort below, and later Modify calls, order by.
                selected.Tag = me.dt;


                double seconds = 1;

                int dis = 200;
                int pxPerMonth = 50;
                int closePxPerMonth = 10;

                // Sorting by the new dates lets an edited node move past its neighbours; the
                // positions below are handed out in this order.
                this.nodes = nodes.OrderBy(f => (DateTime)f.Tag).ToList();
                List<int> pos = new List<int>();
                pos.Add(dis);
                for (int i = 1; i < nodes.Count; i++)
                {
                    // The month difference ignores days: the last day of one month to the first
                    // day of the next counts as 1, and two dates in the same month count as 0.
                    int monthGap = ((((DateTime)nodes[i].Tag).Year - ((DateTime)nodes[i - 1].Tag).Year) * 12 + ((DateTime)nodes[i].Tag).Month) - ((DateTime)nodes[i - 1].Tag).Month;
                    // Worked example at 50 px per month with MinDis 125: a 1-month gap gives 50,
                    // below 125, so it becomes 125 + 10 = 135; 3 months give 150 and stay; a
                    // 0-month gap gives 125. With a 1000-pixel window the cap is 500, so 11 months
                    // or more (550 and up) become 500.
                    int rdis = monthGap * pxPerMonth;
                    if (rdis < MinDis)
                        rdis = MinDis + monthGap * closePxPerMonth;
                    else if (rdis > this.Width / 2)
                        rdis = (int)(this.Width / 2);
                    dis += rdis;

                    pos.Add(dis);
                }


                int curr = 0;
                for (int i = 0; i < nodes.Count; i++)
                {
                    if (nodes[i] == selected)
                        curr = i;
                    // Even positions get true and odd ones false, the same alternation Arrange
                    // uses, so neighbours sit on opposite sides after re-sorting.
                    nodes[i].UpdatePosition(i % 2 == 0);
                    // Only nodes whose left margin differs are animated; the others stay where
                    // they are.
                    if (nodes[i].Margin.Left != pos[i])
                    {
                        ThicknessAnimation an = new ThicknessAnimation(new Thickness(pos[i], 0, 0, 0), new Duration(TimeSpan.FromSeconds(seconds)));
                        nodes[i].BeginAnimation(FrameworkElement.MarginProperty, an);
                    }
                }

                // The grid grows so that 400 pixels follow the last node, which leaves room for
                // btAdd at dis + 270. It never shrinks here.
                if (dis + 400 > myGrid.ActualWidth)
                {
                    myGrid.Width = dis + 400;
                    myLine.X2 = dis + 400;
                }

                // The view moves in half-window steps until the edited node lies between the left
                // edge and MinDis short of the right edge.
                if (myGrid.Width > this.Width)
                {
                    double offx = sv.HorizontalOffset;
                    bool mustScroll = false;
                    while (pos[curr] < offx)
                    {
                        offx -= this.Width / 2;
                        mustScroll = true;
                    }
                    while (pos[curr] > offx + this.Width - MinDis)
                    {
                        offx += this.Width / 2;
                        mustScroll = true;
                    }
                    // Keep the target inside the scrollable range, 0 to myGrid.Width minus the
                    // window width, so that the scroll timer below reaches it and stops.
                    offx = Math.Max(0, Math.Min(offx, myGrid.Width - this.Width));
                    if (mustScroll)
                    {
                        // Scrolls over about a hundred 10 ms ticks, and the timer's Tag carries
                        // the target offset to dt_Tick. Example: moving from 0 to 500 gives a step
                        // of 5 pixels per tick.
                        DispatcherTimer dt = new DispatcherTimer();
                        dt.Interval = TimeSpan.FromSeconds(0.01);
                        dt.Tag = offx;
                        dt.Tick += new EventHandler(dt_Tick);
                        disscroll = (offx - sv.HorizontalOffset) / 100;
                        dt.Start();
                    }
                }




                ThicknessAnimation au = new ThicknessAnimation(new Thickness(dis + 270, 0, 0, 0), new Duration(TimeSpan.FromSeconds(seconds)));
                btAdd.BeginAnimation(FrameworkElement.MarginProperty, au);


                isModify = true;
            }

            grid.Children.RemoveAt(grid.Children.Count - 1);
            spOperate.Visibility = Visibility.Visible;
        }
        private void Cancel()
        {
            grid.Children.RemoveAt(grid.Children.Count - 1);
            spOperate.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Moves the offset by disscroll each tick and stops once the new offset reaches or passes
        /// the target. The sign test works in both directions: with a step of -5 and a target of 0,
        /// the product is at least 0 once curr - des is 0 or below. A zero step stops on the first
        /// tick.
        /// </summary>
        void dt_Tick(object sender, EventArgs e)
        {
            DispatcherTimer dt = sender as DispatcherTimer;
            double des = (double)dt.Tag;
            double curr = sv.HorizontalOffset + disscroll;
            sv.ScrollToHorizontalOffset(curr);
            if (disscroll * (curr - des) >= 0)
                dt.Stop();
        }
        /// <summary>
        /// When me is not in the list nothing changes, but the editor is still closed.
        /// </summary>
        private void Remove(MyEvent me)
        {
            if (myevents.Contains(me))
            {
                myevents.Remove(me);
                // Modify keeps myevents in the nodes' child order, so an edited date may have left
                // it unsorted; Arrange needs it sorted by date.
                myevents = myevents.OrderBy(f => f.dt).ToList();
                Arrange();

                isModify = true;
            }

            grid.Children.RemoveAt(grid.Children.Count - 1);
            spOperate.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Rebuilds every node from myevents, which must already be sorted by date, because the gap
        /// rule assumes each event is no earlier than the one before. Children from index 2 up are
        /// removed first and nodes is cleared, so repeated calls never duplicate nodes.
        /// </summary>
        private void Arrange()
        {
            for (int i = myGrid.Children.Count - 1; i >= 2; i--)
                myGrid.Children.RemoveAt(i);

            nodes.Clear();
            if (myevents.Count == 0)
                return;

            if (myevents.Count == 1)
            {
                // A lone event is placed at 280 with btAdd at 539. The zero-second animation sets
                // btAdd at once, through the same animated property that Modify animates.
                node n = new node(myevents[0], true);
                myGrid.Children.Add(n);
                n.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                n.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                n.Margin = new Thickness(280, 0, 0, 0);
                n.MouseDown += new MouseButtonEventHandler(node_MouseDown);
                n.Tag = myevents[0].dt;
                nodes.Add(n);

                ThicknessAnimation an1 = new ThicknessAnimation(new Thickness(539, 0, 0, 0), new Duration(TimeSpan.FromSeconds(0)));
                btAdd.BeginAnimation(FrameworkElement.MarginProperty, an1);
            }
            else
            {
                // l is the left margin of the current node, starting at 200 for the first; each
                // later node adds a gap from the month rule worked through in Modify.
                int l = 200;
                int pxPerMonth = 50;
                int closePxPerMonth = 10;

                // Nodes alternate sides, and the first gets true.
                bool isDown = true;

                for (int i = 0; i < myevents.Count; i++)
                {
                    node n = new node(myevents[i],isDown);
                    myGrid.Children.Add(n);
                    n.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    n.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    n.MouseDown += new MouseButtonEventHandler(node_MouseDown);

                    n.Tag = myevents[i].dt;
                    
                    if (i == 0)
                        n.Margin = new Thickness(l, 0, 0, 0);
                    else
                    {
                        int year = myevents[i].dt.Year - myevents[i - 1].dt.Year;
                        int monthGap = year * 12 + myevents[i].dt.Month - myevents[i - 1].dt.Month;
                        int rdis = monthGap * pxPerMonth;
                        if (rdis < MinDis)
                            rdis = MinDis + monthGap * closePxPerMonth;
                        else if (rdis > this.Width / 2)
                            rdis = (int)(this.Width / 2);
                        l += rdis;
                        n.Margin = new Thickness(l, 0, 0, 0);
                    }

                    nodes.Add(n);

                    isDown = !isDown;
                }

                ThicknessAnimation an = new ThicknessAnimation(new Thickness(l + 270, 0, 0, 0), new Duration(TimeSpan.FromSeconds(0)));
                btAdd.BeginAnimation(FrameworkElement.MarginProperty, an);

                // If the last node plus 400 pixels is wider than the grid's ActualWidth, the grid
                // is widened to that, and the view jumps to the far right so the latest events and
                // btAdd are visible.
                if (l + 400> myGrid.ActualWidth)
                {
                    myGrid.Width = l + 400;
                    myLine.X2 = l + 400;
                    sv.ScrollToHorizontalOffset(myGrid.Width - this.Width);
                    Console.WriteLine(sv.HorizontalOffset);
                }
            }

        }
        /// <summary>
        /// Opens the editor on the clicked node's event. The event is found by child index minus
        /// the two fixed children, which matches myevents order as laid out by Arrange.
        /// </summary>
        private void node_MouseDown(object sender, MouseButtonEventArgs e)
        {
            selected = sender as node;
            int index = myGrid.Children.IndexOf(selected) - 2;
            NodeEditor editor = new NodeEditor(myevents[index]);
            editor.Margin = new Thickness(0,0,0,0);
            editor.fDelete = new DELETEMETHOD(Remove);
            editor.fModify = new MODIFYMETHOD(Modify);
            editor.fCancel = new CANCELMETHOD(Cancel);

            grid.Children.Add(editor);
            spOperate.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Hit testing against myGrid itself means a press on a node or other child does not start
        /// a drag; only a press on the bare background does.
        /// </summary>
        private void myGrid_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            HitTestResult result = VisualTreeHelper.HitTest(myGrid, e.GetPosition(myGrid));
        
            if(result.VisualHit.Equals(myGrid))
            {
                mouseDown = true;
                downx = e.GetPosition(this).X + sv.HorizontalOffset; 
            }
        }

        /// <summary>
        /// New offset = downx minus the current window X, clamped to the range 0 to grid width
        /// minus window width. Example: a press at X 600 with offset 100 gives downx 700, and
        /// dragging to X 400 scrolls to 300. Nothing happens unless the grid is wider than the
        /// window.
        /// </summary>
        private void myGrid_MouseMove_1(object sender, MouseEventArgs e)
        {
            if (mouseDown && myGrid.Width > this.Width)
            {
                double change = -e.GetPosition(this).X + downx;
                if (change > myGrid.Width - this.Width)
                    sv.ScrollToHorizontalOffset(myGrid.Width - this.Width);
                else if (change < 0)
                    sv.ScrollToHorizontalOffset(0);
                else
                    sv.ScrollToHorizontalOffset(change);
            }
        }

        private void myGrid_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            mouseDown = false;
        }

        /// <summary>
        /// With unsaved changes and a Yes answer, a named timeline is saved in place before the
        /// Open panel shows. An unnamed one first gets the Save panel with "open" deferred, and
        /// btIOOK or btIOCancel then shows the Open panel.
        /// </summary>
        private void btOpen_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            if (isModify)
            {
                if (System.Windows.MessageBox.Show("Would you want to save your work?", "Save", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    if (WorkPath != tempDir)
                    {
                        Save(false);

                        ShowIoGrid(true);
                        nextAction = "";
                        isModify = false;
                    }
                    else
                    {
                        this.ShowIoGrid(false);
                        nextAction = "open";
                    }
                }
                else
                {
                    this.ShowIoGrid(true);
                    nextAction = "";
                }
            }
            else
            {
                this.ShowIoGrid(true);
                nextAction = "";
            }
        }

        /// <summary>
        /// Reads WorkPath\timeline.xml: the text attribute of timeline/title, then one MyEvent for
        /// each child of timeline/TimelineEvents. Events are appended to myevents, so callers clear
        /// the timeline first.
        /// </summary>
        private void Open()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(WorkPath + "\\timeline.xml");

                XmlNode titlenode = doc.SelectSingleNode("timeline/title");
                string title = titlenode.Attributes["text"].Value;
                if (title != null && title != string.Empty)
                {
                    this.tbTitle.Text = title;
                    this.tbTitle.isEdited = true;
                }

                XmlNode treenode = doc.SelectSingleNode("timeline/TimelineEvents");
                XmlNodeList nodelist = treenode.ChildNodes;
                for (int i = 0; i < nodelist.Count; i++)
                {
                    MyEvent me = new MyEvent();
                    int index = me.LoadEvent(nodelist.Item(i));
                    // Raises the static NodeEditor.Count above every non-negative index that the
                    // loaded events report.
                    if (index >= 0 && index >= NodeEditor.Count)
                        NodeEditor.Count = (uint)(index + 1);

                    myevents.Add(me);
                }
                // The file's order is not relied on; events are sorted by date before Arrange.
                myevents = myevents.OrderBy(f => f.dt).ToList();

                Arrange();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                // Tell the user, and drop what was half loaded and the folder, so that no later
                // crop or save writes over the timeline that could not be read.
                MessageBox.Show("The timeline can not be opened: " + e.Message);
                Clear();
                WorkPath = tempDir;
            }
        }

        /// <summary>
        /// A named timeline is overwritten in place; an unnamed one opens the Save panel with
        /// nothing deferred.
        /// </summary>
        private void btSave_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            if (WorkPath != tempDir)
            {
                Save(false);
                isModify = false;
            }
            else
            {
                ShowIoGrid(false);
                nextAction = "";
            }
        }

        /// <summary>
        /// Writes timeline.xml as a timeline root holding a title element with a text attribute and
        /// a TimelineEvents element with one child per event, in myevents order, replacing any
        /// existing file. Only when iscopy is true are the temp images copied, with overwrite, into
        /// the timeline's images folder; btIOOK passes true when a timeline first gets a folder.
        /// </summary>
        private void Save(bool iscopy)
        {
            XmlDocument doc = new XmlDocument();

            XmlElement datenode = doc.CreateElement("timeline");
            doc.AppendChild(datenode);

            XmlElement titlenode = doc.CreateElement("title");
            datenode.AppendChild(titlenode);
            XmlAttribute titleatt = doc.CreateAttribute("text");
            titleatt.Value = tbTitle.Text;
            titlenode.Attributes.Append(titleatt);

            XmlElement eventsnode = doc.CreateElement("TimelineEvents");
            datenode.AppendChild(eventsnode);
            for (int i = 0; i < myevents.Count; i++)
                eventsnode.AppendChild(myevents[i].MakeXml(doc));
            FileStream fs = new FileStream(WorkPath + "\\timeline.xml", FileMode.Create);
            doc.Save(fs);
            fs.Close();

            if (iscopy && Directory.Exists(tempDir + "\\images"))
            {
                if (!Directory.Exists(WorkPath + "\\images"))
                    Directory.CreateDirectory(WorkPath + "\\images");
                string[] fn = Directory.GetFiles(tempDir + "\\images");
                foreach (string file in fn)
                {
                    int index = file.LastIndexOf("\\");
                    string path = file.Substring(index + 1);

                    File.Copy(file, WorkPath + "\\images\\" + path, true);
                }
            }
        }

        private void btExport_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            // copy files to usb disk. An unnamed timeline is only written to the scratch folder,
            // so it stays unsaved.
            Save(false);
            if (WorkPath != tempDir)
                isModify = false;

            // Only the first removable drive found is used, because every path through the body
            // for such a drive ends in break. The copy goes to a timeline folder at the drive's
            // root and replaces files of the same name. Cancelling the overwrite question ends the
            // export without trying other drives.
            DriveInfo[] drvs = System.IO.DriveInfo.GetDrives(); 
            bool noDevice = true;
            for (int i = 0; i < drvs.Count(); i++)
            {
                if (drvs[i].DriveType == DriveType.Removable)
                {
                    noDevice = false;
                    string root = drvs[i].RootDirectory + "timeline";
                    if (Directory.Exists(root) && MessageBox.Show(root + " exists, do you want to overwrite it?",
                        "Overwirte?", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                        break;

                    try
                    {
                        Directory.CreateDirectory(root);
                        File.Copy(WorkPath + "\\timeline.xml", root + "\\timeline.xml", true);
                        Directory.CreateDirectory(root + "\\images");
                        // A timeline without pictures has no images folder to copy from.
                        String[] paths = Directory.Exists(WorkPath + "\\images") ? Directory.GetFiles(WorkPath + "\\images") : new String[0];
                        foreach (string path in paths)
                        {
                            File.Copy(path, root + "\\images\\" + path.Substring(path.LastIndexOf("\\") + 1), true);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("The export failed: " + ex.Message);
                        break;
                    }
                    break;
                }
            }
            if (noDevice)
                MessageBox.Show("Please plug into a usb disk.");
        }

        /// <summary>
        /// Quit follows the same save pattern as Open; for an unnamed timeline the close is
        /// deferred until the folder panel is closed.
        /// </summary>
        private void btQuit_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            if (isModify)
            {
                if (System.Windows.MessageBox.Show("Would you want to save your work?", "Save", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    if (WorkPath != tempDir)
                    {
                        Save(false);
                        this.Close();
                    }
                    else
                    {
                        this.ShowIoGrid(false);
                        nextAction = "close";
                    }
                }
                else
                    this.Close();
            }
            else
                this.Close();
        }

        private void btMinimize_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// The hover picture is shown on enter, and the matching leave handler restores the normal
        /// picture.
        /// </summary>
        private void btQuit_MouseEnter_1(object sender, MouseEventArgs e)
        {
            this.btQuit.Source = new BitmapImage(new Uri("images\\quit_hover.png", UriKind.Relative));

        }

        private void btMinimize_MouseEnter_1(object sender, MouseEventArgs e)
        {
            this.btMinimize.Source = new BitmapImage(new Uri("images\\minimize_hover.png", UriKind.Relative));

        }

        private void btQuit_MouseLeave_1(object sender, MouseEventArgs e)
        {
            this.btQuit.Source = new BitmapImage(new Uri("images\\quit.png", UriKind.Relative));
        }

        private void btMinimize_MouseLeave_1(object sender, MouseEventArgs e)
        {
            this.btMinimize.Source = new BitmapImage(new Uri("images\\minimize_btn.png", UriKind.Relative));
        }
        /// <summary>
        /// New discards the timeline and points WorkPath back at temp. For an unnamed timeline with
        /// unsaved changes, a Yes answer defers this as "new" until the Save panel closes.
        /// </summary>
        private void btNew_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            if (isModify)
            {
                if (System.Windows.MessageBox.Show("Would you want to save your work?", "Save", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    if (WorkPath != tempDir)
                    {
                        Save(false);
                        Clear();
                        WorkPath = tempDir;
                    }
                    else
                    {
                        this.ShowIoGrid(false);
                        nextAction = "new";
                    }
                }
                else
                {
                    Clear();
                    WorkPath = tempDir;
                }
            }
            else
            {
                Clear();
                WorkPath = tempDir;
            }
        }

        /// <summary>
        /// Fills saveGrid with one DirItem for each subfolder of the working directory except temp,
        /// treating each folder as a saved timeline. The row comes from the index alone, eight
        /// entries per 115-pixel row (i = 8 gets top 115), while the column steps 90 pixels and
        /// returns to 0 once it passes saveGrid.Width minus 90. The panel title "Open" or "Save" is
        /// what btIOOK later tests to choose its action.
        /// </summary>
        private void ShowIoGrid(bool isOpen)
        {
            this.ioGrid.Visibility = Visibility.Visible;
            saveGrid.Children.Clear();
            string curr = Environment.CurrentDirectory;
            string[] dirs = Directory.GetDirectories(curr).Where(p=>p.Substring(p.LastIndexOf("\\") + 1) != "temp").ToArray();

            int l = 0, t = 0;
            for (int i = 0; i < dirs.Length; i++)
            {
                string title = dirs[i].Substring(dirs[i].LastIndexOf("\\") + 1);

                DirItem dirItem = new DirItem(title);
                t = i / 8 * 115;
                saveGrid.Children.Add(dirItem);
                dirItem.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                dirItem.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                dirItem.Margin = new Thickness(l, t, 0, 0);
                dirItem.Tag = dirs[i];

                dirItem.MouseDown += new MouseButtonEventHandler(item_MouseDown);


                l += 90;
                if (l > saveGrid.Width - 90)
                    l = 0;
            }
            if (isOpen)
                tbIoTitle.Text = "Open";
            else
                tbIoTitle.Text = "Save";

            // The name box starts with the current folder's name; otherwise it gets the typed
            // title, unless that is still the placeholder set by Clear; otherwise it is empty.
            if (WorkPath != tempDir)
                this.tbFile.Text = WorkPath.Substring(WorkPath.LastIndexOf("\\") + 1);
            else if (this.tbTitle.Text != "" && this.tbTitle.Text != "Click to enter timeline title")
                this.tbFile.Text = this.tbTitle.Text;
            else
                this.tbFile.Text = "";
        }
        /// <summary>
        /// Clicking a folder only fills in the name; nothing opens until OK is pressed.
        /// </summary>
        private void item_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DirItem item = sender as DirItem;
            string path = item.Tag as string;
            this.tbFile.Text = path.Substring(path.LastIndexOf("\\") + 1);
        }

        /// <summary>
        /// Resets the title to the placeholder that ShowIoGrid tests for, and clears the events,
        /// nodes, grid width, scroll offset and btAdd position. WorkPath is left for callers to
        /// set.
        /// </summary>
        private void Clear()
        {
            isModify = false;
            this.tbTitle.Text = "Click to enter timeline title";
            this.tbTitle.isEdited = false;

            myevents.Clear();
            for (int i = myGrid.Children.Count - 1; i >= 2; i--)
                myGrid.Children.RemoveAt(i);
            if (myGrid.Width > this.Width)
            {
                this.sv.ScrollToHorizontalOffset(0);
                this.myGrid.Width = this.Width;
                this.myLine.X2 = this.Width;
            }
            ThicknessAnimation an1 = new ThicknessAnimation(new Thickness(550, 0, 0, 0), new Duration(TimeSpan.FromSeconds(0)));
            btAdd.BeginAnimation(FrameworkElement.MarginProperty, an1);
        }

        /// <summary>
        /// OK acts on the panel's title. Open replaces the timeline with the chosen folder; Save
        /// creates the folder if needed, makes it WorkPath and copies the temp images into it. The
        /// deferred nextAction runs afterwards.
        /// </summary>
        private void btIOOK_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            if (tbIoTitle.Text == "Open")
            {
                string path = Environment.CurrentDirectory + "\\" + tbFile.Text;
                if(tbFile.Text.Trim() != "" && Directory.Exists(path))
                {
                    this.Clear();
                    WorkPath = path;
                    this.Open();
                }
                else
                {
                    MessageBox.Show("No timeline exists!");
                }
            }
            else if (tbIoTitle.Text == "Save")
            {
                string path = Environment.CurrentDirectory + "\\" + tbFile.Text;
                // temp is refused because it is the scratch folder, and so is a name with a
                // character that a folder name can't hold (such as a title's ':'), on which
                // CreateDirectory would throw.
                if(tbFile.Text.Trim() != "" && tbFile.Text.Trim() != "temp" && tbFile.Text.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
                {
                    if (!Directory.Exists(path))
                        Directory.CreateDirectory(path);
                    WorkPath = path;
                    this.Save(true);
                    this.isModify = false;
                }
                else
                {
                    MessageBox.Show("invalid timeline name.");
                    // The panel stays open, and a deferred new, open or close waits, until a
                    // valid name is given or Cancel is pressed.
                    return;
                }
            }

            ioGrid.Visibility = Visibility.Hidden;
            // For "new", the temp images folder is also deleted, so pictures of the discarded
            // timeline are not copied into the next one's first save; failures while deleting are
            // ignored.
            if (nextAction == "new")
            {
                Clear();
                try
                {
                    if (Directory.Exists(tempDir + "\\images"))
                        Directory.Delete(tempDir + "\\images", true);
                }
                catch (Exception)
                { }
                WorkPath = tempDir;
            }
            else if(nextAction == "open")
            {
                // A deferred open shows the panel again, now in Open mode.
                this.ShowIoGrid(true);
                nextAction = "";
            }
            else if (nextAction == "close")
            {
                this.Close();
            }
        }

        /// <summary>
        /// Cancel skips the save but still runs the deferred step, so a deferred new discards the
        /// work and a deferred close closes the window.
        /// </summary>
        private void btIOCancel_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            ioGrid.Visibility = Visibility.Hidden;
            if (nextAction == "new")
            {
                Clear();
                try
                {
                    if (Directory.Exists(tempDir + "\\images"))
                        Directory.Delete(tempDir + "\\images", true);
                }
                catch (Exception)
                { }
                WorkPath = tempDir;
            }
            else if(nextAction == "open")
            {
                this.ShowIoGrid(true);
                nextAction = "";
            }
            else if (nextAction == "close")
            {
                this.Close();
            }
        }
    }
}
