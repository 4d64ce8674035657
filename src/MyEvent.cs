/*
 * Represents one timeline event (a date, title, description, icon path and three detail-image
 * slots) and converts it to and from an XML "event" element. MakeXml writes the event's attributes
 * and always three detailImg children. LoadEvent reads the same attribute names back and fills the
 * image slots by child position. LoadEvent also returns the largest number cut out of the icon and
 * image paths, or -1 when none is found or the event is rejected.
 */
using System;
using System.Linq;
using System.Xml;

namespace PQTimelineTool
{
    public class MyEvent
    {
        public DateTime dt { get; set; }
        public string title { get; set; }
        public string content { get; set; }
        public string icon { get; set; }

        /// <summary>
        /// Fixed at three slots; a null entry marks an empty slot.
        /// </summary>
        public FeatureImage[] images;

        public MyEvent()
        {
            // Starting the icon as an empty string lets MakeXml call Replace on it before an icon
            // is chosen.
            icon = "";

            images = new FeatureImage[3];
        }

        public XmlElement MakeXml(XmlDocument doc)
        {
            XmlElement eventElement = doc.CreateElement("event");

            XmlAttribute attr = doc.CreateAttribute("time");
            // Only the year and month are written, e.g. March 2015 becomes "2015 - 3".
            attr.Value = this.dt.ToString("yyyy - M");
            eventElement.Attributes.Append(attr);

            

            attr = doc.CreateAttribute("smallImg");
            attr.Value = this.icon.Replace("\\", "/");
            eventElement.Attributes.Append(attr);

            attr = doc.CreateAttribute("briefTitle");
            attr.Value = this.title;
            eventElement.Attributes.Append(attr);

            attr = doc.CreateAttribute("briefDes");
            attr.Value = this.content;
            eventElement.Attributes.Append(attr);

            // All three children are written even for empty slots, because LoadEvent matches
            // children to slots by position.
            for (int i = 0; i < 3; i++)
            {
                XmlElement detailImg = doc.CreateElement("detailImg");

                attr = doc.CreateAttribute("isActive");
                // bool.ToString gives "True" or "False", which LoadEvent reads back with
                // bool.Parse.
                attr.Value = (this.images[i] != null).ToString();
                detailImg.Attributes.Append(attr);

                if (this.images[i] != null)
                {
                    attr = doc.CreateAttribute("img");
                    attr.Value = this.images[i].path.Replace("\\", "/");
                    detailImg.Attributes.Append(attr);

                    attr = doc.CreateAttribute("isFeatured");
                    attr.Value = this.images[i].isFeatured.ToString();
                    detailImg.Attributes.Append(attr);
                }

                eventElement.AppendChild(detailImg);
            }
            

            return eventElement;
        }

        public int LoadEvent(XmlNode node)
        {
            // -1 means both "rejected" and "no numbered path found". On early return, fields
            // already assigned keep their new values.
            int ret = -1;

            DateTime dt;
            if (DateTime.TryParse(node.Attributes["time"].Value, out dt))
            {
                this.dt = dt;
            }
            else return ret;

            this.title = node.Attributes["briefTitle"].Value;
            if (this.title == string.Empty || this.title == null) return ret;

            this.icon = node.Attributes["smallImg"].Value;

            // 获取文件名，为了自动分配1开始的名字并获得最后的index
            if (this.icon != string.Empty)
            {
                int tmp;
                // Drops the first 16 and last 4 characters, so an icon of 22 characters yields its
                // two characters after position 16. Substring throws if the icon is shorter than
                // 20 characters; a non-numeric middle is simply ignored.
                if (int.TryParse(icon.Substring(16, icon.Length - 20), out tmp))
                {
                    if (tmp > ret) ret = tmp;
                }
            }


            this.content = node.Attributes["briefDes"].Value;

            XmlNodeList nodes = node.ChildNodes;
            // At most three children are read; slots past the child count keep their previous
            // values.
            for (int i = 0; i < 3 && i < nodes.Count; i++)
            {
                XmlNode imgNode = nodes.Item(i);
                bool isActive = bool.Parse(imgNode.Attributes["isActive"].Value);
                if (isActive)
                {
                    this.images[i] = new FeatureImage();
                    this.images[i].path = imgNode.Attributes["img"].Value;
                    // Unlike the icon, a non-numeric middle here throws instead of being skipped.
                    int tmp = int.Parse(images[i].path.Substring(16, images[i].path.Length - 20));
                    if (tmp > ret) ret = tmp;

                    this.images[i].isFeatured = bool.Parse(imgNode.Attributes["isFeatured"].Value);
                }
                else
                {
                    this.images[i] = null;
                }
            }

            return ret;
        }
    }

    /// <summary>
    /// An image path plus a featured flag; the default constructor gives an empty path that is not
    /// featured.
    /// </summary>
    public class FeatureImage
    {
        public FeatureImage()
        {
            isFeatured = false;
            path = "";
        }
        public FeatureImage(string p, bool b = false)
        {
            path = p;
            isFeatured = b;
        }
        public string path { get; set; }
        public bool isFeatured { get; set; }
    }


}
