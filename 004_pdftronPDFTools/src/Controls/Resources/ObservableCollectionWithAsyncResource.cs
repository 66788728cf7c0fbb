using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Windows.UI.Xaml.Data;

using System.Runtime.CompilerServices;

namespace pdftron.PDF.Tools.Controls.Resources
{
    /// <summary>
    /// Provides an ObservableCollection that listens to visible range changes and adds resources to items based on list visibility
    /// </summary>
    /// <typeparam name="T">The type of item in the collection</typeparam>
    /// <typeparam name="U">The type of resource it will hold</typeparam>
    public class ObservableCollectionWithAsyncResource<T, U> : ObservableCollection<T>, IItemsRangeInfo, IDisposable
        where U : ObservableCollectionWithAsyncResource<T, U>.IResourceHolder
    {
        public enum RequestBehaviours { FIFO, FILO };
        public enum Directions { Forwards, Backwards };

        private int _FirstIndex = 0;
        private int _LastIndex = 0;

        ItemIndexRange _PreviousRange = new ItemIndexRange(0, 1);
        bool _FirstRequest = true;

        private RequestBehaviours _RequestBehaviour = RequestBehaviours.FIFO;
        private Directions _Direction = Directions.Forwards;

        /// <summary>
        /// The order in which the requests are being made
        /// </summary>
        public RequestBehaviours RequestBehaviour { get => _RequestBehaviour; set => _RequestBehaviour = value; }
        
        /// <summary>
        /// Backwards if the visible range last moved towards lower indexes, otherwise forwards
        /// </summary>
        public Directions Direction { get => _Direction; 
            private set {
                if (_Direction != value)
                {
                    _Direction = value;
                }
            }
        }

        private int MaximumConcurrentRequests = 2;

        /// <summary>
        /// A sets containing the indexes that have requested the resource
        /// </summary>
        private ISet<int> _RequestedIndexesSinceViewChanged = new HashSet<int>();
        /// <summary>
        /// Reset RequestedIndex if visible range changes?
        /// </summary>
        private bool _ResetRequestsWhenViewChanges = true;
        /// <summary>
        /// Reset RequestedIndex if visible range changes?
        /// </summary>
        public bool ResetRequestsWhenViewChanges { get => _ResetRequestsWhenViewChanges; set => _ResetRequestsWhenViewChanges = value; }

        /// <summary>
        /// If true, does not request resources for items
        /// </summary>
        public bool Pause { get; set; } = false;

        private double _MaxAllowedSize = 0;
        private bool _LimitResourcesToItemsNearScreen = false;
        private SortedResourceDictionary _ItemsWithResource;
        /// <summary>
        /// A dictionary will the index of the item and its resources
        /// </summary>
        public SortedResourceDictionary ItemsWithResource => _ItemsWithResource;
        /// <summary>
        /// The maximum allowed size of the resources held in app. 
        /// </summary>
        public double MaxAllowedSize { get => _MaxAllowedSize; set => _MaxAllowedSize = value; }
        /// <summary>
        /// If true, only requests resources for items near the specified visible range
        /// </summary>
        public bool LimitResourcesToItemsNearScreen { get => _LimitResourcesToItemsNearScreen; set => _LimitResourcesToItemsNearScreen = value; }
        /// <summary>
        /// The first visible index
        /// </summary>
        public int FirstVisibleIndex { get => _FirstIndex; }
        /// <summary>
        /// The last visible index
        /// </summary>
        public int LastVisibleIndex { get => Math.Min(_LastIndex, Count - 1); }
        /// <summary>
        /// The previous range
        /// </summary>
        public ItemIndexRange PreviousRange { get => _PreviousRange; }

        /// <summary>
        /// Event for when the visible range of the list changes
        /// </summary>
        public event EventHandler<ItemIndexRange> VisibleRangeChanged;
        /// <summary>
        /// Event for when all request are canceled because the visible range changed
        /// </summary>
        public event EventHandler<object> AllRequestsCancelled;
        /// <summary>
        /// Event for when a new resource for an index is needed
        /// </summary>
        public event EventHandler<int> ResourceNeededForIndex;
        /// <summary>
        /// Event for when resources for an index need to be discarded
        /// </summary>
        public event EventHandler<int> DiscardResourceForIndex;

        /// <summary>
        /// Create a new instance of this collection with the specified type
        /// </summary>
        public ObservableCollectionWithAsyncResource()
        {
            // Every add goes through HasRoomToAddItem, which enforces the size budget and releases
            // the request slot.
            _ItemsWithResource = new SortedResourceDictionary(HasRoomToAddItem);
        }

        public void RequestResources()
        {
            if (Pause)
            {
                return;
            }
            // FIFO moving forwards, or FILO moving backwards, requests from the top of the view
            // down. The other two combinations request from the bottom up.
            if ((RequestBehaviour == RequestBehaviours.FIFO && Direction == Directions.Forwards) || (RequestBehaviour == RequestBehaviours.FILO && Direction == Directions.Backwards))
            {
                // At most MaximumConcurrentRequests indexes may be pending. Each loop stops as
                // soon as the pending set reaches that count.
                for (int i = FirstVisibleIndex; i <= LastVisibleIndex && _RequestedIndexesSinceViewChanged.Count < MaximumConcurrentRequests; i++)
                {
                    RequestResourceIfNeeded(i);
                }
            } else
            {
                for (int i = LastVisibleIndex; i >= FirstVisibleIndex && _RequestedIndexesSinceViewChanged.Count < MaximumConcurrentRequests; i--)
                {
                    RequestResourceIfNeeded(i);
                }
            }
            RequestResourcesOutOfRange();
        }

        /// <summary>
        /// Clears requests and initiates new requests for all visible items
        /// </summary>
        public void Refresh() {
            // Stored resources are dropped without raising DiscardResourceForIndex.
            ItemsWithResource.Clear();
            _RequestedIndexesSinceViewChanged.Clear();
            RequestResources();
        }

        /// <summary>
        /// Refreshes the resources for an item at the specified index
        /// </summary>
        /// <param name="index">The index of the item to refresh</param>
        public void RefreshResource(int index)
        {
            if (ItemsWithResource.ContainsKey(index))
            {
                ItemsWithResource.Remove(index);
            }
            if (_RequestedIndexesSinceViewChanged.Contains(index))
            {
                _RequestedIndexesSinceViewChanged.Remove(index);
            }
            RequestResources();
        }

        /// <summary>
        /// Frees the slot so that a later pass can request the index again.
        /// </summary>
        public void ReportRequestFailed(int index)
        {
            if (_RequestedIndexesSinceViewChanged.Contains(index))
            {
                _RequestedIndexesSinceViewChanged.Remove(index);
            }
        }

        private bool HasRoomToAddItem(int index, U value)
        {
            // The arrival of a resource ends its request, so the index frees one of the concurrent
            // request slots whether or not the resource is then accepted.
            if (_RequestedIndexesSinceViewChanged.Contains(index)) {
                _RequestedIndexesSinceViewChanged.Remove(index);
            }
            bool hasRoom = true;
            // A budget of zero or less means no limit, and every resource is accepted.
            if (_MaxAllowedSize > 0)
            {
                // TotalSize counts only what is already stored, not the incoming value. Items are
                // evicted one at a time, furthest from view first, until the total fits the budget
                // or the furthest item is no closer than the new one.
                while (hasRoom && _MaxAllowedSize < _ItemsWithResource.TotalSize)
                {
                    int indexOfFurthest = GetIndexFurthestFromView();
                    // With nothing to evict, or no usable visible range, the new resource is
                    // refused.
                    if (indexOfFurthest == -1) { return false; }
                    int distanceOfFurthest = GetDistanceFromView(indexOfFurthest);
                    // An incoming item only displaces an item that is strictly further from view.
                    // On a tie the new resource is refused.
                    if (GetDistanceFromView(index) < distanceOfFurthest)
                    {
                        // Listeners are told before the entry is removed, so they can still read
                        // it from ItemsWithResource.
                        DiscardResourceForIndex?.Invoke(this, indexOfFurthest);
                        ItemsWithResource.Remove(indexOfFurthest);
                    } else
                    {
                        hasRoom = false;
                    }
                }
            }
            return hasRoom;
        }

        private void OnVisibleRangechanged()
        {
            int previousFirstIndex = PreviousRange.FirstIndex;
            int previousLastIndex = PreviousRange.LastIndex;
            int firstVisibleIndex = FirstVisibleIndex;
            int lastVisibleIndex = LastVisibleIndex;

            if (ResetRequestsWhenViewChanges)
            {
                if (previousFirstIndex != firstVisibleIndex || previousLastIndex != lastVisibleIndex)
                {
                    // All pending requests are forgotten, and listeners are told to cancel them.
                    // Resources that arrive later still go through HasRoomToAddItem.
                    _RequestedIndexesSinceViewChanged.Clear();
                    AllRequestsCancelled?.Invoke(this, null);
                    if (LimitResourcesToItemsNearScreen)
                    {
                        // The fourth preview ring is the outer bound. Stored items beyond it on
                        // either side are discarded. Item2 is its lowest index and Item4 its
                        // highest.
                        List<Tuple<int, int, int, int>> previewRanges = GetPreviewRanges(4);
                        if (previewRanges.Count > 0)
                        {
                            int lowest = previewRanges[previewRanges.Count - 1].Item2;
                            int highest = previewRanges[previewRanges.Count - 1].Item4;
                            RemoveItemsOutsideRange(lowest, highest);
                        }
                    }
                }
            }

            // This runs even when the range is unchanged, so newly freed slots are filled.
            RequestResourcesInRange(firstVisibleIndex, lastVisibleIndex, previousFirstIndex, previousLastIndex);
        }

        private void RequestResourcesInRange(int firstVisibleIndex, int lastVisibleIndex, int previousFirstIndex, int previousLastIndex)
        {
            if (Pause)
            {
                return;
            }
            // A full pass is needed when requests were just reset, when the previous range was a
            // single item, or when the new range does not overlap the old one. Otherwise only the
            // indexes newly brought into view are requested.
            if (ResetRequestsWhenViewChanges || (previousFirstIndex - previousLastIndex) == 0 || firstVisibleIndex > previousLastIndex || lastVisibleIndex < previousFirstIndex)
            {
                RequestResources();
                return;
            }
            if ((RequestBehaviour == RequestBehaviours.FIFO && Direction == Directions.Forwards) || (RequestBehaviour == RequestBehaviours.FILO && Direction == Directions.Backwards))
            {
                // These two loops cover only the edges added to the view. Indexes already visible
                // before were requested earlier.
                for (int i = previousFirstIndex - 1; i >= firstVisibleIndex; i--)
                {
                    RequestResourceIfNeeded(i);
                }
                for(int i = previousLastIndex + 1; i <= lastVisibleIndex; i++)
                {
                    RequestResourceIfNeeded(i);
                }
            } else
            {
                for (int i = firstVisibleIndex; i <= previousFirstIndex - 1; i++)
                {
                    RequestResourceIfNeeded(i);
                }
                for(int i = lastVisibleIndex; i >= (previousLastIndex + 1); i--)
                {
                    RequestResourceIfNeeded(i);
                }
            }
            RequestResourcesOutOfRange();
        }

        private void RequestResourcesOutOfRange()
        {
            if (Pause)
            {
                return;
            }
            // Items off screen are prefetched only once every visible item holds a resource and
            // none is still pending.
            for (int i=FirstVisibleIndex; i <= LastVisibleIndex; i++)
            {
                if (!_ItemsWithResource.ContainsKey(i) || _RequestedIndexesSinceViewChanged.Contains(i))
                {
                    return;
                }
            }
            List<Tuple<int, int, int, int>> previewRanges = GetPreviewRanges();
            foreach(Tuple<int, int, int, int> range in previewRanges)
            {
                bool foundWhereIndexNeeded = false;
                // Each ring is walked from its inner edge outward on both sides. Item2 is not
                // greater than Item1, and Item4 is not less than Item3. The loop stops once the
                // concurrent request limit is reached.
                for(int i=range.Item2; i <= range.Item1 && _RequestedIndexesSinceViewChanged.Count < MaximumConcurrentRequests; i++)
                {
                    foundWhereIndexNeeded |= RequestResourceIfNeeded(i);
                }
                for (int i = range.Item4; i >= range.Item3 && _RequestedIndexesSinceViewChanged.Count < MaximumConcurrentRequests; i--)
                {
                    foundWhereIndexNeeded |= RequestResourceIfNeeded(i);
                }
                // The walk stops at the first ring that still lacks resources, so nearer rings
                // always fill before farther ones.
                if (foundWhereIndexNeeded)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Builds rings of indexes around the visible range, nearest first. Each ring is (backwards
        /// start, backwards end, forwards start, forwards end). Example: visible 10..19 gives width
        /// max(9/2,3)=4, ring 0 = (9,5,20,24), ring 1 = (4,0,25,29).
        /// </summary>
        private List<Tuple<int, int, int, int>> GetPreviewRanges(int total_ranges = 3)
        {
            List<Tuple<int, int, int, int>> ranges = new List<Tuple<int, int, int, int>>();
            int visibleRange = LastVisibleIndex - FirstVisibleIndex;
            if (visibleRange >= 0)
            {
                int backwardsLowIndex = FirstVisibleIndex - 1;
                int forwardsLowIndex = LastVisibleIndex + 1;
                // Every ring is at least 3 items wide so that small views still prefetch
                // something.
                int relativeWidth = Math.Max(visibleRange / 2, 3);
                for (int i = 0; i < total_ranges; i++)
                {
                    // The ends are clamped to 0 and Count-1, but the starts are not. Near the ends
                    // of the list a start can fall outside the list, and callers handle that.
                    int backwardsRangeHighIndex = Math.Max(0, backwardsLowIndex - relativeWidth);
                    int forwardsRangeHighIndex = Math.Min(forwardsLowIndex + relativeWidth, Count - 1);
                    ranges.Add(new Tuple<int, int, int, int>(backwardsLowIndex, backwardsRangeHighIndex, forwardsLowIndex, forwardsRangeHighIndex));

                    backwardsLowIndex = backwardsLowIndex - relativeWidth - 1;
                    forwardsLowIndex = forwardsLowIndex + relativeWidth + 1;
                }
            }
            return ranges;
        }

        private bool RequestResourceIfNeeded(int index)
        {
            // Returns true while the index still lacks a resource, even when it is already
            // pending. This lets the ring walk know it found unfinished work.
            if (!_ItemsWithResource.ContainsKey(index) && index < Count)
            {
                if (!(_RequestedIndexesSinceViewChanged.Contains(index)))
                {
                    try
                    {
                        // The index is marked as requested only if no handler throws. A failed
                        // request can be retried on the next pass, and the exception is swallowed.
                        ResourceNeededForIndex?.Invoke(this, index);
                        _RequestedIndexesSinceViewChanged.Add(index);
                    } catch (Exception)
                    {
                    }
                }
                return true;
            }
            return false;
        }

        private int GetIndexFurthestFromView()
        {
            if ((FirstVisibleIndex - LastVisibleIndex) == 0 || _ItemsWithResource.Count == 0)
            {
                return -1;
            }
            KeyValuePair<int, U> smallest = _ItemsWithResource.First<KeyValuePair<int, U>>();
            KeyValuePair<int, U> biggest = _ItemsWithResource.Last<KeyValuePair<int, U>>();
            int distanceOfFirst = GetDistanceFromView(smallest.Key - 1);
            if (GetDistanceFromView(biggest.Key - 1) > distanceOfFirst)
            {
                return biggest.Key;
            } else
            {
                return smallest.Key;
            }
        }

        /// <summary>
        /// Gives 0 inside the visible range, otherwise the gap to the nearer edge. Example: with
        /// 10..19 visible, index 3 gives 7 and index 25 gives 6.
        /// </summary>
        private int GetDistanceFromView(int index)
        {
            if (index >= FirstVisibleIndex && index <= LastVisibleIndex)
            {
                return 0;
            }
            int distanceFromFirstIndex = Math.Abs(index - FirstVisibleIndex);
            int distanceFromLastIndex = Math.Abs(index - LastVisibleIndex);
            return Math.Min(distanceFromFirstIndex, distanceFromLastIndex);
        }

        private void RemoveItemsOutsideRange(int lowest, int highest)
        {
            // Evicts from each end of the sorted keys until the remaining keys lie within
            // lowest..highest.
            while(ItemsWithResource.Count > 0 && ItemsWithResource.First<KeyValuePair<int, U>>().Key < lowest)
            {
                DiscardResourceForIndex?.Invoke(this, ItemsWithResource.First<KeyValuePair<int, U>>().Key);
                ItemsWithResource.Remove(ItemsWithResource.First<KeyValuePair<int, U>>().Key);
            }
            while(ItemsWithResource.Count > 0 && ItemsWithResource.Last<KeyValuePair<int, U>>().Key > highest)
            {
                DiscardResourceForIndex?.Invoke(this, ItemsWithResource.Last<KeyValuePair<int, U>>().Key);
                ItemsWithResource.Remove(ItemsWithResource.Last<KeyValuePair<int, U>>().Key);
            }
        }

        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // An empty list resets the visible and previous ranges, so the next range starts from
            // a clean state.
            if (Count == 0)
            {
                ResetStoredValues();
            }
            base.OnCollectionChanged(e);
        }

        private void ResetStoredValues()
        {
            _FirstIndex = 0;
            _LastIndex = 0;
            // The range 0..0 (first index 0, length 1) matches the values that ResetStoredValues
            // restores.
            _PreviousRange = new ItemIndexRange(0, 1);
        }

        public void RangesChanged(ItemIndexRange visibleRange, IReadOnlyList<ItemIndexRange> trackedItems)
        {
            // The first call always proceeds. Later calls that repeat the previous range are
            // ignored.
            if (!(_FirstRequest))
            {
                if (_PreviousRange.FirstIndex == visibleRange.FirstIndex && _PreviousRange.LastIndex == visibleRange.LastIndex)
                {
                    return;
                }
            } else
            {
                _FirstRequest = false;
            }
            _FirstIndex = visibleRange.FirstIndex;
            _LastIndex = visibleRange.LastIndex;
            // The view counts as moving backwards if either edge moved to a lower index. Any other
            // change counts as forwards.
            if (visibleRange.FirstIndex < _PreviousRange.FirstIndex || visibleRange.LastIndex < _PreviousRange.LastIndex)
            {
                Direction = Directions.Backwards;
            } else
            {
                Direction = Directions.Forwards;
            }
            VisibleRangeChanged?.Invoke(this, visibleRange);
            // This must run before _PreviousRange is updated, because OnVisibleRangechanged
            // compares the new range against the old one.
            OnVisibleRangechanged();
            _PreviousRange = visibleRange;
        }

        public void Dispose()
        {
        }

        public interface IResourceHolder
        {
            double TotalSize {
                get;
            }
        }

        /// <summary>
        /// Resources are kept sorted by item index, so First and Last give the lowest and highest
        /// stored indexes. Adds are accepted only when the host's size check allows them.
        /// </summary>
        public class SortedResourceDictionary : IReadOnlyDictionary<int, U>
        {

            /// <summary>
            /// Represents an algorithm that determines whether or not there the host has the size needed to add an item
            /// </summary>
            /// <param name="index">The index of the item</param>
            /// <param name="value">The resource needed to be added</param>
            /// <returns>True if and only if there is enough room</returns>
            internal delegate bool HostSizeCheckDelegate(int index, U value);

            private HostSizeCheckDelegate _HostSizeCheck;
            private SortedDictionary<int, U> _InternalDict;

            internal SortedResourceDictionary(HostSizeCheckDelegate hostSizeCheck)
            {
                _HostSizeCheck = hostSizeCheck;
                _InternalDict = new SortedDictionary<int, U>();
            }

            /// <summary>
            /// Gets the value of the key
            /// </summary>
            /// <param name="key">The index of the value needed</param>
            /// <returns>The value corresponding to the key</returns>
            public U this[int key] { get => _InternalDict[key]; }
            /// <summary>
            /// The total number of resources in the collection
            /// </summary>
            public int Count => _InternalDict.Count;
            /// <summary>
            /// The combined size of all resources in the collection
            /// </summary>
            public double TotalSize {
                get {
                    double size = 0;
                    // The total is computed again on every read, so it costs time in proportion to
                    // the number of stored items.
                    foreach(U resource in this.Values)
                    {
                        size += resource.TotalSize;
                    }
                    return size;
                }
            }
            /// <summary>
            /// The indexes tracked the resources
            /// </summary>
            public ICollection<int> Keys {
                get => _InternalDict.Keys;
            }
            /// <summary>
            /// The resources tracked
            /// </summary>
            public ICollection<U> Values {
                get => _InternalDict.Values;
            }

            IEnumerable<int> IReadOnlyDictionary<int, U>.Keys { get => _InternalDict.Keys; }
            IEnumerable<U> IReadOnlyDictionary<int, U>.Values { get => _InternalDict.Values; }

            public bool TryAdd(KeyValuePair<int, U> item)
            {
                return TryAdd(item.Key, item.Value);
            }

            /// <summary>
            /// Attempts to add the key-value pair to the collection
            /// </summary>
            /// <param name="key">The index of the value</param>
            /// <param name="value">The resource to be added at the index</param>
            /// <returns>True if and only if the value was successfully added. Could fail if there is not enough space</returns>
            public bool TryAdd(int key, U value)
            {
                // The check may evict other entries before this add succeeds.
                if (_HostSizeCheck(key, value))
                {
                    // The indexer overwrites an existing entry for the same key instead of
                    // throwing.
                    _InternalDict[key] = value;
                    return true;
                }
                return false;
            }

            public void Clear()
            {
                _InternalDict.Clear();
            }

            public bool Contains(KeyValuePair<int, U> item)
            {
                return _InternalDict.Contains(item);
            }

            public bool ContainsKey(int key)
            {
                return _InternalDict.ContainsKey(key);
            }

            public IEnumerator<KeyValuePair<int, U>> GetEnumerator()
            {
                return _InternalDict.GetEnumerator();
            }

            public bool Remove(KeyValuePair<int, U> item)
            {
                return _InternalDict.Remove(item.Key);
            }

            public bool Remove(int key)
            {
                return _InternalDict.Remove(key);
            }

            public bool TryGetValue(int key, out U value)
            {
                return _InternalDict.TryGetValue(key, out value);
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return _InternalDict.GetEnumerator();
            }
        }
    }
}
