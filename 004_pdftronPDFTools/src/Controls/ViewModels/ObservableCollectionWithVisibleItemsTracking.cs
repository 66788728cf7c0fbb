/*
 * Records the index range that a XAML list control reports as visible through IItemsRangeInfo, and
 * raises VisibleRangeChanged only when that range differs from the last one seen.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Windows.UI.Xaml.Data;

namespace pdftron.PDF.Tools.Controls.ViewModels
{
    /// <summary>
    /// a specialized observablecollection that helps tracking the current viewport
    /// </summary>
    public class ObservableCollectionWithVisibleItemsTracking<T> : ObservableCollection<T>, IItemsRangeInfo
    {
        private int _FirstIndex;
        private int _LastIndex;

        public int FirstVisibleIndex { get { return _FirstIndex; } }

        /// <summary>
        /// Clamped to the last valid index: with Count 5 and a reported last index of 9 this
        /// returns 4, and an empty collection gives -1.
        /// </summary>
        public int LastVisibleIndex { get { return Math.Min(_LastIndex, Count - 1); } }

        public EventHandler<ItemIndexRange> VisibleRangeChanged;

        public ItemIndexRange PreviousRange { get { return _PreviousRange; } }

        public void Dispose()
        {
        }


        public void RangesChanged(ItemIndexRange visibleRange, IReadOnlyList<ItemIndexRange> trackedItems)
        {
            // The first call always passes, even if it reports the initial range (0, 1).
            if (!_FirstRequest && _PreviousRange.FirstIndex == visibleRange.FirstIndex && _PreviousRange.LastIndex == visibleRange.LastIndex)
                return;


            _FirstRequest = false;


            _FirstIndex = visibleRange.FirstIndex;
            _LastIndex = visibleRange.LastIndex;

            // Handlers run before _PreviousRange is updated, so PreviousRange still returns the
            // old range inside them.
            VisibleRangeChanged?.Invoke(this, visibleRange);

            _PreviousRange = visibleRange;
        }

        private ItemIndexRange _PreviousRange = new ItemIndexRange(0, 1);
        private bool _FirstRequest = true;

    }
}
