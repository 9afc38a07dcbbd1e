/*
 * Checks SelectionArea's notices and scaling, the delay line, and RAWEdit.Buffer's name-keyed
 * entries; the test class itself is the SelectionArea listener.
 */
using System;
using System.Linq;
using GfxConvert;
using RAWEdit;
using Xunit;

namespace xcore_tests
{
    public class LibraryTests : ISelectionAreaChange
    {
        int notices, seenHeight;
        SelectionArea area;
        /// <summary>
        /// area is still null during the constructor's notice, so seenHeight is 0 at that point.
        /// </summary>
        public void changed() { notices++; seenHeight = area == null ? 0 : area.h; }

        [Fact]
        public void SelectionAreaNotifiesEachChangeAndScales()
        {
            area = new SelectionArea(this);
            Assert.Equal(1, notices);
            area.set(3, 4, 16, 8);
            // set adds four notices to the constructor's one.
            Assert.Equal(5, notices);
            // the listener reads the value just stored
            Assert.Equal(8, seenHeight);
            float x, y, w, h;
            area.get(2.0f, out x, out y, out w, out h);
            // get multiplies every value by the factor, here 2.
            Assert.Equal(new[] { 6f, 8f, 32f, 16f }, new[] { x, y, w, h });
            Assert.Throws<NullReferenceException>(() => new SelectionArea(null));
        }

        [Fact]
        public void DelayLineReturnsTheValueLengthCallsEarlier()
        {
            var line = new xcore_tools.Common.delay<int>(2);
            // With length 2, each call returns the value from two calls earlier, or 0 until then.
            Assert.Equal(new[] { 0, 0, 1, 2 }, new[] { 1, 2, 3, 4 }.Select(line.process));
        }

        [Fact]
        public void BufferKeepsEntriesByUniqueName()
        {
            var buffer = new RAWEdit.Buffer();
            var boot = new BufferEntry("boot", new byte[] { 1, 2 });
            buffer.add(boot);
            buffer.add(new BufferEntry("fat", new byte[4]));
            Assert.Throws<ArgumentException>(() => buffer.add(new BufferEntry("boot", new byte[0])));
            // Removal matches by name only, so null data still removes fat, and an unknown name is
            // ignored.
            buffer.remove(new BufferEntry("fat", null));
            buffer.remove("unknown");
            Assert.Same(boot, Assert.Single(buffer.entrys));
            buffer.clear();
            Assert.Empty(buffer.entrys);
        }
    }
}
