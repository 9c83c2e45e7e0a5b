using System;
using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.DataTree
{
    /// <summary>
    /// Manages data binding tree navigator data in support of implicit frame navigation
    /// </summary>
    public class TreeNavContext : MarshalByRefObject
    {
        /// <summary>
        /// static const for returning invalid index
        /// </summary>
        public const int InvalidIndex = -1;
        private const int FrameDescriptorNullData = -1;
        private const int FrameDescriptorSoloData = -2;
        private const int FrameDescriptorSoloObj = -3;

        /// <summary>
        /// Object bindings use indices {-10, -11...} due to function TranslateObjIndex
        ///     Stored object data index 0 is held as binding index -10
        ///     Stored object data index 1 is held as binding index -11
        ///     Stored object data index ... and so on
        /// </summary>
        private const int BindingTypeStartingIndex = -10;

        private const int FrameHoleTrackerStartSize = 32;

        /// <summary>
        /// Track binding of Nodes to Data or Objs
        /// </summary>
        private BindingTable _bindingTable = new BindingTable();

        /// <summary>
        /// "frames" store data for nodes for each frame.
        /// Index 0 is the original frame, which the baseline.  All other indices are additional frame aggregations.
        /// Each list in the list is a collection of data objects indexed according to DataBindingIndex held in the BindingTable
        /// </summary>
        /// <remarks>
        /// This holds the collection of frame store that actually hold the data.
        /// </remarks>
        private List<List<DataStore>> _frames;

        /// <summary>
        /// Holds frame zero (the first frame) which serves as the baseline data store.
        /// </summary>
        private List<DataStore> _frameZero = new List<DataStore>();

        /// <summary>
        /// For each data, describe the data it points to. -1 means null, &gt;=0 means it is frame zero data, -2 means the current index is its own data, -3 means obj
        /// </summary>
        private List<int> _frameDescriptor;

        /// <summary>
        /// Tracks the unbound positions (holes) in the frame data
        /// </summary>
        private BitData _frameHoleTracker;

        /// <summary>
        /// Constructor for TreeNavContext
        /// </summary>
        public TreeNavContext()
        {
            _bindingTable = new BindingTable();
        }

        /// <summary>
        /// Merges a collection of TreeNavContexts into one TreeNavContext.
        /// </summary>
        /// <remarks>
        /// This TreeNavContext is created from the TreeNavContext's passed in. 
        /// This TreeNavContext is a merge of all of the TreeNavContexts in the passed in contents.
        /// The new collection of TreeNavContexts can be used as the DataContext to bind data from 
        /// multiple TreeNavContexts.
        /// </remarks>
        /// <param name="contexts">The contexts to merge</param>
        internal TreeNavContext(IEnumerable<TreeNavContext> contexts)
        {
            Dictionary<IBindable, BindingChainLink> combinedTable = new Dictionary<IBindable, BindingChainLink>(BindableComparer.Instance);
            int dataToBindingIndexAdjustFactor = 0;

            foreach (TreeNavContext context in contexts)
            {
                if (context._frames != null)
                {
                    throw new DataTreeException("Merging DataTree contexts which have multiple frames is not supported");
                }
    
                // move data from context to this, and merge binding tables
                foreach (DataStore dataObj in context._frameZero)
                {
                    _frameZero.Add(dataObj);
                }

                // merge tables and adjust data chain index
                foreach (KeyValuePair<IBindable, BindingChainLink> chainLink in context._bindingTable.ChainTable)
                {
                    BindingChainLink newChainLink = chainLink.Value.CopyChain();
                    BindingChainLink.AdjustChainDataIndices(newChainLink, dataToBindingIndexAdjustFactor);
                    combinedTable.Add(chainLink.Key, newChainLink);
                }

                // track the number of data items we added to the container
                dataToBindingIndexAdjustFactor += context._frameZero.Count;
            }

            _bindingTable = new BindingTable(combinedTable);
        }

        /// <summary>
        /// Bind a TreeVertex or IBindable to a DataStore for frame 0. 
        /// </summary>
        /// <param name="bindable">Object containing data; typically a TreeVertex.</param>
        /// <param name="data">Data bound to the TreeVertex/bindable</param>
        /// <param name="offset">Increment this vertex's offset by this much</param>
        internal void Bind(IBindable bindable, DataStore data, long offset)
        {
            Bind(bindable, data, offset, 0);
        }

        /// <summary>
        /// Bind a TreeVertex or IBindable to a DataStore for the given frame. 
        /// </summary>
        /// <param name="bindable">Object containing data; typically a TreeVertex.</param>
        /// <param name="data">Data bound to the TreeVertex/bindable</param>
        /// <param name="offset">Increment this vertex's offset by this much</param>
        /// <param name="frame">The frame to bind the vertex to</param>
        internal void Bind(IBindable bindable, DataStore data, long offset, int frame)
        {
            int bindingIndex = GetNextAvailableBindingIndex();
            int newDataIndex = AddEntryToBindingTable(bindable, bindingIndex, offset);

            // add binding data to list
            // ReSharper disable PossibleNullReferenceException
            PutBoundDataInFrame(newDataIndex, data, frame);
            // ReSharper restore PossibleNullReferenceException

            // the frame descriptor must cover the new data for implicit frame navigation
            if (_frames != null)
            {
                RefreshFrameDescriptor();
            }
        }

        /// <summary>
        /// Bind a TreeVertex or IBindable to an object for the 0th frame
        /// </summary>
        /// <param name="bindable"></param>
        /// <param name="obj"></param>
        internal void BindObj(IBindable bindable, Object obj)
        {
            BindObj(bindable, obj, 0);
        }

        /// <summary>
        /// Bind a TreeVertex or IBindable to an object for the given frame
        /// </summary>
        /// <param name="bindable"></param>
        /// <param name="obj"></param>
        /// <param name="frame"></param>
        internal void BindObj(IBindable bindable, Object obj, int frame)
        {
            DataStoreObjWrapper wrappedObj = new DataStoreObjWrapper(obj);

            int nextBindingIndex = TranslateObjIndex(GetNextAvailableBindingIndex());
            int objBindingIndex = TranslateObjIndex(AddEntryToBindingTable(bindable, nextBindingIndex, 0));

            PutBoundDataInFrame(objBindingIndex, wrappedObj, frame);
        }

        /// <summary>
        /// Removes a TreeVertex or IBindable from the DataContext 
        /// </summary>
        /// <param name="bindable">Object containing data; typically a TreeVertex.</param>
        /// <returns>True if the item was removed successfully; false if the bindable is an invalid index in the DataContext</returns>
        internal bool Unbind(IBindable bindable)
        {
            int dataBindingIndex = _bindingTable.RemoveEntry(bindable);
            bool retVal = dataBindingIndex != InvalidIndex;
            if (retVal)
            {
                // if binding is object, convert to proper index for frame data array
                if (IsObjIndex(dataBindingIndex))
                {
                    dataBindingIndex = TranslateObjIndex(dataBindingIndex);
                }

                // the other frames forget the unbound data, so a later binding at this index starts with none
                if (_frames != null)
                {
                    NullifyBindingIndex(dataBindingIndex);
                }

                if ((object)_frameHoleTracker == null)
                {
                    // if this is the last element just remove
                    if (dataBindingIndex != _frameZero.Count - 1)
                    {
                        _frameHoleTracker = new BitData(FrameHoleTrackerStartSize);
                    }
                    else
                    {
                        _frameZero.RemoveAt(dataBindingIndex);
                        return true;
                    }
                }

                // mark position of hole, and set hole to null to free memory
                if (_frameHoleTracker.BitSize <= dataBindingIndex)
                {
                    // _frameHoleTracker's BitSize is in terms of the number of data store elements, so we are setting this so
                    // that TreeNavData can set bit indices to the data which is stored in the DataStore object.
                    _frameHoleTracker.BitSize = _frameZero.Count;
                }

                _frameHoleTracker.SetBitOn(dataBindingIndex);
                _frameZero[dataBindingIndex] = null;
            }
            return retVal;
        }

        /// <summary>
        /// Return the binding index for the next available position in our data index
        /// Based on if there are holes in the list.
        /// </summary>
        /// <returns>Next binding index</returns>
        private int GetNextAvailableBindingIndex()
        {
            if ((object)_frameHoleTracker == null)
            {
                return _frameZero.Count;
            }
            
            // ReSharper disable PossibleNullReferenceException
            int bindingIndex = _frameHoleTracker.FindFirst();
            // ReSharper restore PossibleNullReferenceException
            return (bindingIndex == -1) ? _frameZero.Count : bindingIndex;
        }

        /// <summary>
        /// Add the binding table entry for a IBindable
        /// </summary>
        /// <param name="bindable">Binding object (node) for tree data</param>
        /// <param name="nextDataIndex">nextDataIndex is the binding index for this node in the DataContext</param>
        /// <param name="offset">The offset into the datastore where this vertex begins.</param>
        /// <returns>the correct data binding index</returns>
        private int AddEntryToBindingTable(IBindable bindable, int nextDataIndex, long offset)
        {
            BindingChainLink chainLink;
            bool isNew = BindingTable.AddEntry(bindable, out chainLink);
            chainLink.DataOffset = offset;

            if (isNew)
            {
                chainLink.DataIndex = nextDataIndex;
            }
            else
            {
                // re-use existing index until updates occur
                if (!AreIndicesSameBindingType(nextDataIndex, chainLink.DataIndex))
                {
                    // must turn into an object index
                    chainLink.DataIndex = TranslateObjIndex(chainLink.DataIndex);
                    if (_frames != null)
                    {
                        // mark any other frames as non-existent and update frame descriptor accordingly
                        int existingDataIndex, frameDescriptor;
                        if (IsDataIndex(nextDataIndex))
                        {
                            existingDataIndex = nextDataIndex;
                            frameDescriptor = FrameDescriptorSoloData;
                        }
                        else
                        {
                            existingDataIndex = chainLink.DataIndex;
                            frameDescriptor = FrameDescriptorSoloObj;
                        }
                        NullifyBindingIndex(existingDataIndex);
                        _frameDescriptor[existingDataIndex] = frameDescriptor;
                    }
                }
                nextDataIndex = chainLink.DataIndex;
            }
            return nextDataIndex;
        }

        private void PutBoundDataInFrame(int index, DataStore data, int frameNumber)
        {
            if (frameNumber == 0)
            {
                if (index == _frameZero.Count)
                {
                    // expand other frames for implicit frame navigation
                    if (_frames != null)
                    {
                        for (int skipIndex = 1; skipIndex < _frames.Count; skipIndex++)
                        {
                            _frames[skipIndex]?.Add(null); // implicit bind, will add an actual pointer to the non-zero frame data store when and if the data is accessed.
                        }
                    }

                    _frameZero.Add(data);
                }
                else
                {
                    _frameZero[index] = data;

                    if ((object)_frameHoleTracker != null)
                    {
                        _frameHoleTracker.SetBitOff(index);
                    }
                }
            }
            else
            {
                if (_frames == null || frameNumber >= _frames.Count)
                {
                    AddFrame(frameNumber);
                }

                // set data for given frame; the other frames take the index implicitly, padded with nulls
                // when and if the data is accessed
                if (index == _frameZero.Count)
                {
                    _frameZero.Add(null);
                }
                List<DataStore> frameData = _frames[frameNumber] ?? (_frames[frameNumber] = new List<DataStore>());
                while (frameData.Count <= index)
                {
                    frameData.Add(null);
                }
                frameData[index] = data;
                if ((object)_frameHoleTracker != null)
                {
                    _frameHoleTracker.SetBitOff(index);
                }
            }
        }

        private void AddFrame(int frameNumber)
        {
            if (_frames == null)
            {
                _frames = new List<List<DataStore>>(frameNumber + 1);
                _frames.Add(_frameZero);

                // Must refresh frame descriptor for implicit frame navigation to work
                RefreshFrameDescriptor();
            }

            while (frameNumber >= _frames.Count)
            {
                _frames.Add(null);
            }
        }

        private void AddFrameBindingIndexForData(int frame, int bindingIndex)
        {
            int frameDescriptorData = _frameDescriptor[bindingIndex];
            if (frameDescriptorData != FrameDescriptorNullData)
            {
                if (_frames[frame] == null)
                {
                    _frames[frame] = new List<DataStore>(bindingIndex);
                }

                // pad our frame with nulls until we have entry
                while (bindingIndex >= _frames[frame].Count)
                {
                    _frames[frame].Add(null);
                }

                int sourceIndex = frameDescriptorData == FrameDescriptorSoloData ? bindingIndex : frameDescriptorData;

                // recall that _framesDescriptor[i] = k where k != i because the data
                // was a duplicate of the data at index k, and we do not create a new data index for it, we just point to the
                // existing data
                for (int iFrame = 0; iFrame < _frames.Count; iFrame++)
                {
                    if (_frames[iFrame].Count > sourceIndex)
                    {
                        DataStore sourceData = _frames[iFrame][sourceIndex];
                        if ((object)sourceData != null)
                        {
                            DataStore dataForBinding = sourceData.CreateSizeClone();
                            _frames[frame][sourceIndex] = dataForBinding;
                            if (sourceIndex != bindingIndex)
                            {
                                _frames[frame][bindingIndex] = dataForBinding;
                            }
                            return;
                        }
                    }
                }
            }

            throw new DataTreeException("Cannot implicitly add data binding for frame " + frame +
                                        " because of no explict, non-null data bind preceded it in another frame");
        }

        private void NullifyBindingIndex(int bindingIndex)
        {
            // null index where bound data is put
            foreach (List<DataStore> frame in _frames)
            {
                if (frame != null && frame.Count > bindingIndex)
                {
                    frame[bindingIndex] = null;
                }
            }
        }

        private void RefreshFrameDescriptor()
        {
            _frameDescriptor = new List<int>(_frameZero.Count);
            Dictionary<DataStore, int> firstIndexOfData = new Dictionary<DataStore, int>(_frameZero.Count, DataStoreRefEqualsComparer.Instance);
            for (int index = 0; index < _frameZero.Count; index++)
            {
                int descriptor;
                DataStore data = _frameZero[index];
                if ((object)data == null)
                {
                    descriptor = FrameDescriptorNullData;
                }
                else if (!firstIndexOfData.TryGetValue(data, out descriptor))
                {
                    // first occurrence of this data; later duplicates point back to this index
                    firstIndexOfData[data] = index;
                    descriptor = data is DataStoreObjWrapper ? FrameDescriptorSoloObj : FrameDescriptorSoloData;
                }
                _frameDescriptor.Add(descriptor);
            }
        }

        /// <summary>
        /// Private class to compare data stores by reference
        /// </summary>
        private class DataStoreRefEqualsComparer : IEqualityComparer<DataStore>
        {
            private static DataStoreRefEqualsComparer _instance;
            /// <summary>
            /// Holds reference to singleton instance of the input comparer
            /// </summary>
            internal static DataStoreRefEqualsComparer Instance => _instance ?? (_instance = new DataStoreRefEqualsComparer());

            /// <summary>
            /// Boolean comparison to check if datastores are the same instance
            /// </summary>
            /// <param name="x">Datastore</param>
            /// <param name="y">Datastore</param>
            /// <returns>True or False comparing if both inputs reference the same instance</returns>
            public bool Equals(DataStore x, DataStore y)
            {
                return ReferenceEquals(x, y);
            }
            public int GetHashCode(DataStore obj)
            {
                return obj.GetHashCode();
            }
        }

        private class DataStoreObjWrapper : DataStore
        {
            private readonly object _obj;

            public DataStoreObjWrapper(object obj)
            {
                _obj = obj;
            }

            public object GetUnderlyingObj() { return _obj; }

            public override object SyncRoot { get { throw new NotImplementedException(); } }
            public override int BitGranularity { get { throw new NotImplementedException(); } }
            public override long MaxBitSize { get { throw new NotImplementedException(); } }
            public override bool IsResizable { get { throw new NotImplementedException(); } }
            public override bool IsReadOnly { get { throw new NotImplementedException(); } }
            public override bool IsSynchronized { get { throw new NotImplementedException(); } }
            public override int BitSize { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
            public override long LongBitSize { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
            public override void GrowSize(long i8Bits) { throw new NotImplementedException(); }
            public override void TrimCapacity() { throw new NotImplementedException(); }
            public override string ToString() { throw new NotImplementedException(); }
            public override string __repr__() { throw new NotImplementedException(); }
            public override DataStore Clone() { throw new NotImplementedException(); }
            public override DataStore CreateSizeClone() { throw new NotImplementedException(); }
            public override DataStore Read(IndexList indices) { throw new NotImplementedException(); }
            public override DataStore Read(int bitOffset, int bitSize) { throw new NotImplementedException(); }
            public override DataStore Read(long bitOffset, long bitSize) { throw new NotImplementedException(); }
            public override void Write(DataStore data, int bitOffset) { throw new NotImplementedException(); }
            public override void Write(DataStore data, long bitOffset) { throw new NotImplementedException(); }
            public override void Write(DataStore data, IndexList indices) { throw new NotImplementedException(); }
            public override void Write(DataStore data, int bitDstOffset, int bitSize) { throw new NotImplementedException(); }
            public override void Write(DataStore data, long bitDstOffset, long bitSize) { throw new NotImplementedException(); }

            public override void Copy(int bitOffsetDst, DataStore data, int bitOffsetSrc, int bitSize) { throw new NotImplementedException(); }
            public override void Copy(long bitOffsetDst, DataStore data, long bitOffsetSrc, long bitSize) { throw new NotImplementedException(); }
            public override void Copy(int bitOffsetDst, DataStore dataSrc, IndexList indicesSrc) { throw new NotImplementedException(); }
            public override void Copy(long bitOffsetDst, DataStore dataSrc, IndexList indicesSrc) { throw new NotImplementedException(); }
            public override void Copy(IndexList indicesDst, DataStore dataSrc, int bitOffsetSrc) { throw new NotImplementedException(); }
            public override void Copy(IndexList indicesDst, DataStore dataSrc, long bitOffsetSrc) { throw new NotImplementedException(); }

            public override UInt32 ReadUInt32(int bitOffset) { throw new NotImplementedException(); }
            public override UInt64 ReadUInt64(int bitOffset) { throw new NotImplementedException(); }
            public override UInt32 ReadUInt32(int bitOffset, int bitSize) { throw new NotImplementedException(); }
            public override UInt64 ReadUInt64(int bitOffset, int bitSize) { throw new NotImplementedException(); }
            public override UInt32 ReadUInt32(long bitOffset) { throw new NotImplementedException(); }
            public override UInt64 ReadUInt64(long bitOffset) { throw new NotImplementedException(); }
            public override UInt32 ReadUInt32(long bitOffset, long bitSize) { throw new NotImplementedException(); }
            public override UInt64 ReadUInt64(long bitOffset, long bitSize) { throw new NotImplementedException(); }

            public override void WriteUInt32(UInt32 data, int bitOffset) { throw new NotImplementedException(); }
            public override void WriteUInt64(UInt64 data, int bitOffset) { throw new NotImplementedException(); }
            public override void WriteUInt32(UInt32 data, long bitOffset) { throw new NotImplementedException(); }
            public override void WriteUInt64(UInt64 data, long bitOffset) { throw new NotImplementedException(); }
            public override void WriteUInt32(UInt32 data, long bitOffset, int bitSize) { throw new NotImplementedException(); }

            public override int FindLast(int bitOffset, int bitSize) { throw new NotImplementedException(); }
            public override long FindLast(long bitOffset, long bitSize) { throw new NotImplementedException(); }

            public override int Compare(int bitOffset, int bitSize, DataStore data, int dataBitOffset, int dataBitSize) { throw new NotImplementedException(); }
            public override long Compare(long bitOffset, long bitSize, DataStore data, long dataBitOffset, long dataBitSize) { throw new NotImplementedException(); }

            public override void BitwiseOp(int o4DstOffset, int o4DstSize, DataStore cbdSrcA, int o4SrcAOffset, int o4SrcASize, DataStore cbdSrcB, int o4SrcBOffset, int o4SrcBSize, EBitwiseOperation eboType) { throw new NotImplementedException(); }
            public override void BitwiseOp(long o4DstOffset, long o4DstSize, DataStore cbdSrcA, long o4SrcAOffset, long o4SrcASize, DataStore cbdSrcB, long o4SrcBOffset, long o4SrcBSize, EBitwiseOperation eboType) { throw new NotImplementedException(); }

            public override bool MaskedMatch(int bitOffset, int bitSize, DataStore value, DataStore mask) { throw new NotImplementedException(); }
            public override bool MaskedMatch(IndexList indices, DataStore value, DataStore mask) { throw new NotImplementedException(); }
            public override byte[] ReadByteArray(int bitOffset, int byteCount) { throw new NotImplementedException(); }
            public override void WriteByteArray(byte[] data, int bitOffset) { throw new NotImplementedException(); }

            public override void Insert(DataStore data, int bitOffset) { throw new NotImplementedException(); }
            public override void Insert(DataStore data, long bitOffset) { throw new NotImplementedException(); }
            public override void Delete(int bitOffset, int bitSize) { throw new NotImplementedException(); }
            public override void Delete(long bitOffset, long bitSize) { throw new NotImplementedException(); }
            public override DataStore Copy(IndexList bitOffsetDst) { throw new NotImplementedException(); }
            public override UInt32 ToUInt32() { throw new NotImplementedException(); }
            public override string ToHex() { throw new NotImplementedException(); }
            public override UInt64 ToUInt64() { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Node data in support of implicit frame navigation
        /// </summary>
        /// <remarks>
        /// This holds the list of data, where each item corresponds to a node
        /// </remarks>
        public List<DataStore> Frame
        {
            get { return _frameZero; }
            set { _frameZero = value; }
        }

        /// <summary>
        /// Binding table where all Nodes are mapped to Data or Objs
        /// </summary>
        /// <remarks>
        /// This holds the data chain table that holds the mapping of the bindables to their data index.
        /// </remarks>
        internal BindingTable BindingTable
        {
            get
            {
                return _bindingTable;
            }
            set
            {
                _bindingTable = value;
            }
        }

        /// <summary>
        /// Clear the entire binding data.
        /// </summary>
        public void Clear()
        {
            _frameZero.Clear();
            _bindingTable.Clear();
            _frameHoleTracker = null;
            _frames = null;
            _frameDescriptor = null;
        }

        internal DataStore GetDataForRead(int bindingIndex, int frame)
        {
            if (frame == 0)
            {
                return _frameZero[bindingIndex];
            }
            if (_frames == null || _frames.Count <= frame || _frames[frame] == null)
            {
                throw new DataTreeException("Frame " + frame + " does not exist in current context");
            }
            // data missing in this frame is bound implicitly, as for a write
            return GetDataForWrite(bindingIndex, frame);
        }

        internal DataStore GetDataForWrite(int bindingIndex, int frame)
        {
            if (frame == 0)
            {
                return _frameZero[bindingIndex];
            }

            if (_frames == null || _frames.Count <= frame || _frames[frame] == null)
            {
                AddFrame(frame);
            }

            // implicit frame bind (reading data that doesn't exist in our frame, we defer to expliclit frame bind preceded us)
            if (_frames[frame] == null || _frames[frame].Count <= bindingIndex || _frames[frame][bindingIndex] == null)
            {
                AddFrameBindingIndexForData(frame, bindingIndex);
            }

            return _frames[frame][bindingIndex];
        }

        internal object GetObj(int bindingIndex, int frame) {
            int objBindingIndex = TranslateObjIndex(bindingIndex);

            DataStore obj;
            if (frame == 0) {
                obj = _frameZero[objBindingIndex];
            } else {
                if (_frames == null || _frames.Count <= frame || _frames[frame] == null) {
                    throw new DataTreeException("Frame " + frame + " does not exist in current context");
                }

                obj = _frames[frame][objBindingIndex];
            }

            return ((DataStoreObjWrapper)obj).GetUnderlyingObj();
        }

        /// <summary>
        /// Return the number of vertices bound to data.
        /// </summary>
        /// <remarks>
        /// This holds the count of how many items that correspond to a node.
        /// </remarks>
        public int Count
        {
            get
            {
                return _frameZero.Count;
            }
        }

        internal static bool IsObjIndex(int bindingIndex)
        {
            return bindingIndex <= BindingTypeStartingIndex;
        }

        internal static bool IsDataIndex(int bindingIndex)
        {
            return bindingIndex >= 0;
        }

        internal static EBindingType GetBindingIndexType(int bindingIndex)
        {
            if (bindingIndex >= 0)
            {
                return EBindingType.Data;
            }
            if (bindingIndex <= BindingTypeStartingIndex)
            {
                return EBindingType.Obj;
            }
            return EBindingType.None;
        }

        internal static int TranslateObjIndex(int index)
        {
            return (-(index - BindingTypeStartingIndex));
        }

        internal static bool AreIndicesSameBindingType(int indexA, int indexB)
        {
            return ((indexA ^ indexB) & int.MinValue) == 0;
        }

    }
}
