/*
 * Presents a handler-backed table as a list of row objects for .NET data binding, and creates each
 * row object lazily on first access by index. Row objects live in a token-keyed dictionary. An
 * index-keyed dictionary is a cache rebuilt from them on demand and dropped when row numbers
 * change. Insert, set and clear are passed to base handler methods with the collection's name and
 * do not change the dictionaries here. Cell changes bubble up through parent collections until one
 * has listeners, and handler change notices reach binders as Reset events.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Telsalin.Interop;
using Telsalin.TypeConverters;

namespace Telsalin.Data
{
	public delegate void ElementChangedEventHandler(object sender, ElementChangedEventArgs e);
	public delegate void InnerCollectionChangedEventHandler(object sender, InnerCollectionChangedArgs e);
	public enum InnerCollectionChangedType : int
	{
		Nothing = 0,
		RowDeleted,
		CellChanged,
		RowInserted
	}

	/// <summary>
	/// A row object is tied to its collection by a row number and a token, and the collection
	/// trusts GetRow to stay current as rows shift.
	/// </summary>
	public interface ITelsalinRow
	{
		void RowInit(ITelsalinCollection collection, int row);
		int GetRow();
		void SetRow(int value);
		long GetToken();
		void SetToken(long value);
		void SendChanged(int col);
		/// <summary>
		/// deep is marshalled as a one-byte boolean.
		/// </summary>
		object[] ItemArray([MarshalAs(UnmanagedType.U1)] bool deep);
		void SaveDetachedValues();
		object[] GetDetachedValues();
	}

	/// <summary>
	/// Callbacks through which the handler reports changes; ManyChanged receives a pointer to count
	/// row indices.
	/// </summary>
	internal interface IHandlerNotify
	{
		void InnerChanged(DATA_UPDATE_REASON why, int index, string name);
		void OnChanged(DATA_UPDATE_REASON why, int index, string name);
		void SetCount(DATA_UPDATE_REASON why, int count);
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe bool ManyChanged(DATA_UPDATE_REASON why, int new_count, int* indices, int count, string name);
	}

}

namespace Telsalin.Data
{
    public partial class TelsalinCollection<T> : DataBoundHandler, IHandlerNotify, ITelsalinCollection, IList<T>, ICollection<T>, IEnumerable<T>, IList, ICollection, IEnumerable, INotifyCollectionChanged, INotifyPropertyChanged where T : ITelsalinRow, new() {
        /// <summary>
        /// Adds to the same delegate field that InnerCollectionChanged raises, so subscribing here
        /// stops change notices from bubbling to the parent.
        /// </summary>
        public event InnerCollectionChangedEventHandler CellsChanged { add { onInnerCollectionChanged += value; } remove { onInnerCollectionChanged -= value; } }

        /// <summary>
        /// Comes from the stored row count, not from how many row objects have been created
        /// (_made).
        /// </summary>
        public virtual int Count { get { return _rows; } }

        public virtual bool IsReadOnly { get { return true; } }

        public virtual bool IsSynchronized { get { return false; } }

        public virtual object SyncRoot { get { return this; } }

        /// <summary>
        /// Returns the cached row object for this index, or creates one. RowInit ties it to this
        /// collection and row, it takes the next token, and it is stored in both dictionaries. Only
        /// an index at or past Count throws. Later reads of the same index return the same object
        /// until Reset, because a rebuilt index cache reuses the same objects.
        /// </summary>
        public virtual T get_GenericItem(int index)
        {
            T irow;
            if (!RowsByIndex().TryGetValue(index, out irow))
            {
                if (index >= Count)
                    throw new IndexOutOfRangeException();
                irow = new T();
                irow.RowInit(this, index);
                // Hands out the current counter value and then advances it, so each new row object
                // gets a distinct token; the static constructor starts the counter at 1.
                irow.SetToken(_token++);
                _RowsByToken.Add(irow.GetToken(), irow);
                RowsByIndex().Add(index, irow);
                _made++;
            }
            return irow;
        }

        public virtual void set_GenericItem(int index, T value)
        {
            // Writes go through the handler under this collection's name; neither dictionary is
            // updated here.
            HandlerSetItem(_name, index, value, false);
        }

        // for generic calls
        T IList<T>.this[int index]
        {
            get { return get_GenericItem(index); }
            set { set_GenericItem(index, value); }
        }

        public virtual object this[int index]
        {
            get { return get_GenericItem(index); }
            // The non-generic setter casts to T, so a value of another type throws
            // InvalidCastException.
            set { set_GenericItem(index, (T)value); }
        }

        public virtual bool IsFixedSize { get { return false; } }

        /// <summary>
        /// Starts a fresh token dictionary sized for the current Count and zeroes the created-row
        /// counter. Reset sets _rows first, so the capacity matches the new count.
        /// </summary>
        private void InitDictionary()
        {
            _RowsByToken = new Dictionary<long, T>(Count);
            _made = 0;
        }

        /// <summary>
        /// Clears and drops the index cache, so the next RowsByIndex call rebuilds it from the
        /// current row numbers.
        /// </summary>
        private void ResetRowsByIndex()
        {
            Dictionary<int, T> dict = this._RowsByIndex;
            if (dict != null)
            {
                dict.Clear();
                _RowsByIndex = null;
            }
        }

        /// <summary>
        /// Rebuilds the cache from each row object's current GetRow, so it is correct again after a
        /// shift as long as it was dropped first. If two row objects report the same row, Add
        /// throws ArgumentException.
        /// </summary>
        private Dictionary<int, T> RowsByIndex()
        {
            if (_RowsByIndex == null)
            {
                _RowsByIndex = new Dictionary<int, T>(Count);
                foreach (KeyValuePair<long, T> pair in _RowsByToken) {
                    T irow = pair.Value;
                    _RowsByIndex.Add(irow.GetRow(), pair.Value);
                }
            }
            return _RowsByIndex;
        }

        /// <summary>
        /// Moves every row object above the deleted row down by one: deleting row 2 among rows 0 to
        /// 4 turns 3 and 4 into 2 and 3. The object for row 2 itself is untouched. The index cache
        /// still holds the old keys, so it needs ResetRowsByIndex before any lookup by index.
        /// </summary>
        private void UpdateRowsForDelete(int del_row) {
            foreach (KeyValuePair<long, T> pair in _RowsByToken) {
                T irow = pair.Value;
                int row = irow.GetRow();
                if (row > del_row) {
                    T orow = pair.Value;
                    orow.SetRow(row - 1);
                }
            }
        }

        /// <summary>
        /// Builds the reference from _id and the base class token, not from the row-token counter.
        /// </summary>
        public DataBoundNamespaceReference @ref() { return new DataBoundNamespaceReference(_id, base._token); }

        /// <summary>
        /// Returns 1 when listeners were called and 0 otherwise. SourceName is stamped with this
        /// collection's name only when its own listeners fire.
        /// </summary>
        private int RaiseInnerCollectionChanged(InnerCollectionChangedArgs args)
        {
            if (onInnerCollectionChanged != null)
            {
                args.SourceName = _name;
                onInnerCollectionChanged(this, args);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Listeners here stop the bubbling. With none, the args go to the parent unchanged, and
        /// with no parent the notice is dropped.
        /// </summary>
        public virtual void InnerCollectionChanged(InnerCollectionChangedArgs args)
        {
            if (RaiseInnerCollectionChanged(args) == 0) {
                // nobody listening to us, pass up to parent (if we have one)
                ITelsalinCollection parent = this.GetParentCollection();
                if (parent != null)
                    parent.InnerCollectionChanged(args);
            }
        }

        private void InnerCollectionChanged(InnerCollectionChangedType why, object path)
        {
            InnerCollectionChangedArgs args = new InnerCollectionChangedArgs(why, path);
            this.InnerCollectionChanged(args);
        }

        private void OuterCollectionChanged()
        {
        }

        /// <summary>
        /// Both overloads work out the row number, from the index or from the value itself, and
        /// defer to the two-argument RemoveBy; the by-index form creates the row object first if
        /// needed.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool RemoveBy(int index)
        {
            return RemoveBy(get_GenericItem(index), index);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool RemoveBy(T value)
        {
            return RemoveBy(value, value.GetRow());
        }

        internal override object Tag()
        {
            return _name;
        }

        public virtual DataBoundHandler GetHandler()
        {
            return this;
        }

        public virtual ITelsalinCollection GetParentCollection()
        {
            return _parent_collection;
        }

        public virtual void SetParentCollection(ITelsalinCollection value)
        {
            _parent_collection = value;
        }

        /// <summary>
        /// Clearing asks the handler to replace the named data with null.
        /// </summary>
        public virtual void Clear()
        {
            HandlerReplace(_name, null);
        }

        /// <summary>
        /// Membership is decided by the row number the value carries and no search is made, so any
        /// value whose GetRow is not -1 counts as present.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Contains(T value)
        {
            return -1 != GenericIndexOf(value);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Contains(object value)
        {
            return -1 != IndexOf(value);
        }

        public virtual void GenericCopyTo(T[] dst, int index)
        {
            CopyTo(dst, index);
        }

        // for generic calls
        void System.Collections.Generic.ICollection<T>.CopyTo(T[] dst, int index)
        {
            this.GenericCopyTo(dst, index);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Remove(T value)
        {
            T irow = value;
            int row = irow.GetRow();
            return RemoveBy(value, row);
        }

        public virtual void Remove(object value)
        {
            T irow = (T)value;
            int row = irow.GetRow();
            RemoveBy(irow, row);
        }

        /// <summary>
        /// When _SupportsCopyTo is false, nothing is copied and no error is raised. Otherwise item
        /// i goes to dst[index + i]: with Count 3 and index 2, positions 2, 3 and 4 are filled, and
        /// every row object gets created.
        /// </summary>
        public virtual void CopyTo(Array dst, int index)
        {
            if (_SupportsCopyTo)
            {
                int len = Count;
                for (int i=0; i < len; i++)
                    dst.SetValue(get_GenericItem(i), i + index);
            }
        }

        /// <summary>
        /// Reads the row number stored in the value instead of scanning, so this takes constant
        /// time.
        /// </summary>
        public virtual int GenericIndexOf(T value)
        {
            return value.GetRow();
        }

        // for generic calls
        int IList<T>.IndexOf(T value)
        {
            return this.GenericIndexOf(value);
        }

        public virtual void GenericInsert(int index, T value)
        {
            HandlerAdd(_name, index, value, false);
        }

        // for generic calls
        void System.Collections.Generic.IList<T>.Insert(int index, T value)
        {
            this.GenericInsert(index, value);
        }

        public virtual void GenericRemoveAt(int index)
        {
            T row = get_GenericItem(index);
            RemoveBy(row, index);
        }

        // for generic calls
        void System.Collections.Generic.IList<T>.RemoveAt(int index)
        {
            this.GenericRemoveAt(index);
        }

        /// <summary>
        /// A value that is not a T, including null, gives -1 before any cast.
        /// </summary>
        public virtual int IndexOf(object value)
        {
            if (!typeof(T).IsInstanceOfType(value))
                return -1;
            return GenericIndexOf((T)value);
        }

        /// <summary>
        /// Passes the raw object to the handler with no cast to T, unlike the indexer setter.
        /// </summary>
        public virtual void Insert(int index, object value)
        {
            HandlerAdd(_name, index, value, false);
        }

        public virtual void RemoveAt(int index)
        {
            T irow = get_GenericItem(index);
            RemoveBy(irow, index);
        }

        /// <summary>
        /// The returned index is whatever GetRow reports once CollectionAdd returns.
        /// </summary>
        public virtual int Add(object value)
        {
            CollectionAdd((T)value);
            T irow = (T)value;
            return irow.GetRow();
        }

        /// <summary>
        /// The enumerator reads through the IList indexer, so it creates row objects one at a time
        /// as it goes, and it fixes Count at the moment it is created.
        /// </summary>
        public virtual System.Collections.Generic.IEnumerator<T> GetEnumerator()
        {
            return new GenericDataEnumerator<T>(this);
        }

        public virtual System.Collections.IEnumerator EnumerableGetEnumerator()
        {
            return this.GetEnumerator();
        }

        // for generic calls
        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return this.EnumerableGetEnumerator();
        }

        public virtual event NotifyCollectionChangedEventHandler CollectionChanged {
            add { onCollectionChanged += value; }
            remove { onCollectionChanged -= value; }
        }

        public virtual event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            add { onPropertyChanged += value; }
            remove { onPropertyChanged -= value; }
        }

        private void DoCollectionChangedEvent(NotifyCollectionChangedEventArgs args)
        {
            if (onCollectionChanged != null) {
                onCollectionChanged(this, args);
            }
        }

        public virtual void DoCollectionChangedEventReset()
        {
            DoCollectionChangedEvent(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public virtual void DoCollectionChangedEventAdd(T item)
        {
            // Single-item Add and Remove events report the item's current row number as the
            // position; the ArrayList overloads give no position.
            DoCollectionChangedEvent(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, item.GetRow()));
        }

        public virtual void DoCollectionChangedEventAdd(ArrayList items)
        {
            DoCollectionChangedEvent(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, items));
        }

        public virtual void DoCollectionChangedEventRemove(T item)
        {
            DoCollectionChangedEvent(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, item.GetRow()));
        }

        public virtual void DoCollectionChangedEventRemove(ArrayList items)
        {
            DoCollectionChangedEvent(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, items));
        }

        public void OnPropertyChanged(string name)
        {
            if (onPropertyChanged != null) {
                onPropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Sets the new row count, discards every tracked row object and both dictionaries, then
        /// tells listeners to reload. Row objects handed out earlier keep their old row numbers but
        /// are no longer tracked.
        /// </summary>
        public void Reset(int count)
        {
            this._rows = count;
            // Empties the old dictionary before it is replaced, so anything still holding it sees
            // no stale rows.
            this._RowsByToken.Clear();
            ResetRowsByIndex();
            InitDictionary();
            DoCollectionChangedEventReset();
        }

        public void DoChanged(ITelsalinRow row, int col)
        {
            row.SendChanged(col);
        }

        /// <summary>
        /// Whatever the reason, index or name, listeners get a Reset, so bound views reload
        /// everything rather than a single item.
        /// </summary>
        public override void OnChanged(DATA_UPDATE_REASON why, int index, string name)
        {
            if (onCollectionChanged != null) {
                NotifyCollectionChangedEventArgs args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                onCollectionChanged(this, args);
            }
        }

        /// <summary>
        /// Starts the row-token counter at 1, so get_GenericItem never issues token 0.
        /// </summary>
        static TelsalinCollection()
        {
            _token = 1;
        }
    }

}
