/*
 * Checks that an event written by MakeXml reads back through LoadEvent with its date, text and
 * image slots intact, and that LoadEvent returns -1 for an unreadable time or an empty title.
 */
using System;
using System.Xml;
using PQTimelineTool;
using Xunit;

namespace Timeline.Tests
{
    public class MyEventTests
    {
        [Fact]
        public void SavedEventLoadsBack()
        {
            MyEvent me = new MyEvent();
            me.dt = new DateTime(2010, 3, 1);
            me.title = "Opening";
            me.content = "The first day";
            me.icon = @"\images\timeline7.png";
            me.images[0] = new FeatureImage(@"\images\timeline3.png", true);
            me.images[2] = new FeatureImage(@"\images\timeline12.png");

            XmlDocument doc = new XmlDocument();
            // The element from MakeXml becomes the root, so LoadEvent can read it as
            // doc.DocumentElement.
            doc.AppendChild(me.MakeXml(doc));
            MyEvent loaded = new MyEvent();
            // The expected 12 is the largest number among the timeline7, timeline3 and timeline12
            // file names set above.
            int highest = loaded.LoadEvent(doc.DocumentElement);

            Assert.Equal(12, highest);
            Assert.Equal(2010, loaded.dt.Year);
            Assert.Equal(3, loaded.dt.Month);
            Assert.Equal("Opening", loaded.title);
            Assert.Equal("The first day", loaded.content);
            // Backslashes in the saved paths are expected to come back as forward slashes.
            Assert.Equal("/images/timeline7.png", loaded.icon);
            // Slot 1 was never set, so it must still be null after the round trip.
            Assert.Null(loaded.images[1]);
            Assert.Equal("/images/timeline3.png", loaded.images[0].path);
            Assert.True(loaded.images[0].isFeatured);
            Assert.Equal("/images/timeline12.png", loaded.images[2].path);
            Assert.False(loaded.images[2].isFeatured);
        }

        [Theory]
        [InlineData("someday", "Opening")]
        [InlineData("2010 - 3", "")]
        public void UnusableTimeOrTitleIsRefused(string time, string title)
        {
            XmlDocument doc = new XmlDocument();
            // Each case breaks either the time or the title, so the -1 shows that either one is
            // refused.
            doc.LoadXml("<event time=\"" + time + "\" smallImg=\"\" briefTitle=\"" + title + "\" briefDes=\"\" />");

            Assert.Equal(-1, new MyEvent().LoadEvent(doc.DocumentElement));
        }
    }
}
