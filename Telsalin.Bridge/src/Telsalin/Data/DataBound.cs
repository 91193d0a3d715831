/*
 * Lets binding consumers read and write data reached through Module1.SyncDoDataBind, which
 * receives the handler's _sdyalog, _id and _token on every call. Each handler also keeps a local
 * row count in _rows and adjusts it from the codes that call returns. Handlers form a chain
 * through _parent: a change raises OnChanged on the changed handler, then InnerChanged walks up
 * the chain until one handler has an ElementChanged subscriber. Subclasses turn OnChanged into
 * PropertyChanged, ListChanged or CollectionChanged events. Namespaces and observable rows cache
 * column values behind per-column dirty flags; a change sets a flag and the next read clears it.
 */
using System;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Collections;

namespace Telsalin.Data
{
    public class DataBoundNamespaceReference
    {
        public int _id;
        public int _token;
        public DataBoundNamespaceReference(int id, int token)
        {
            _id = id;
            _token = token;
        }
    }

    /// <summary>
    /// Path carries the chain of Tag() values gathered by InnerChanged, ordered from the changed
    /// handler upward.
    /// </summary>
    public class ElementChangedEventArgs
    {
        private string path;
        public string Name;
        public object[] Path;
        public int[] Indices;
        /// <summary>
        /// Wraps the single index in a one-element Indices array, so both constructors give
        /// consumers the same shape.
        /// </summary>
        public ElementChangedEventArgs(string _name, string _path, object[] _Path, int _index)
        {
            Name = _name;
            path = _path;
            Path = _Path;
            Indices = new int[] { _index };
        }
        public ElementChangedEventArgs(string _name, string _path, object[] _Path, int[] _indices)
        {
            Name = _name;
            path = _path;
            Path = _Path;
            Indices = _indices;
        }
    }

    /// <summary>
    /// Base for all bound handlers: it forwards each list, item, row and cell operation to
    /// Module1.SyncDoDataBind and keeps _rows in step with the results.
    /// </summary>
    public class DataBoundHandler : IHandlerNotify
    {
        /// <summary>
        /// Passed as the first argument of every SyncDoDataBind call. FixShallowCopy copies it from
        /// the source handler.
        /// </summary>
        unsafe private sTelsalinInterfaces* _sdyalog;
        private ElementChangedEventHandler onElementChanged = null;
        protected bool _SupportsCopyTo;

        /// <summary>
        /// _id and _token go by ref into every SyncDoDataBind call; _rows is a cached count that
        /// Count and HandlerGetCount return without querying.
        /// </summary>
        internal int _token, _rows, _cols, _id;
        internal DataBoundHandler _parent;
        internal string _name;
        /// <summary>
        /// Copies the identity fields from src, then reports the copy through the FixShallowCopy
        /// operation with this object as the value.
        /// </summary>
        unsafe protected void FixShallowCopy(DataBoundHandler src)
        {
            _name = src._name;
            _parent = src._parent;
            _sdyalog = src._sdyalog;
            _id = src._id;
            _token = src._token;
            // A ref object parameter needs a variable declared exactly as Object, hence the local.
            Object unique = this;
            Module1.SyncDoDataBind(_sdyalog, DATA_OP.FixShallowCopy, ref this._id, ref this._token, null, 0, 0, null, ref unique);
        }
        public bool GetSupportsCopyTo() { return (this._SupportsCopyTo); }
        public void SetSupportsCopyTo(bool value) { this._SupportsCopyTo = value; }
        unsafe internal DataBoundHandler(sTelsalinInterfaces* _sdyalog, tagGCHANDLE* parent, int id, int token)
        {
            HandlerInit(_sdyalog, parent, id, token, 0, 0, null);
        }
        unsafe internal DataBoundHandler(sTelsalinInterfaces* _sdyalog, tagGCHANDLE *parent, int id, int token, int rows, int cols, string name)
        {   
            HandlerInit(_sdyalog, parent, id, token, rows, cols, name);
        }
        internal DataBoundHandler() { }
        /// <summary>
        /// _SupportsCopyTo defaults to true but is inherited from the parent when a parent handle
        /// is given. The parent is resolved through Module1.GetSavedObject and must be a
        /// DataBoundHandler, otherwise the cast throws InvalidCastException.
        /// </summary>
        unsafe internal void HandlerInit(sTelsalinInterfaces *sdyalog, tagGCHANDLE *parent, int id, int token, int rows, int cols, string name)
        {
            _rows = rows;
            _cols = cols;
            _id = id;
            _token = token;
            _name = name;
            _SupportsCopyTo = true;
            if (parent != null)
            {
                object tmp = Module1.GetSavedObject(parent);
                _parent = (DataBoundHandler)tmp;
                _SupportsCopyTo = ((DataBoundHandler)tmp)._SupportsCopyTo;
            }
            _sdyalog = sdyalog;
        }

        internal DataBoundNamespaceReference GetReference()
        {
            return (new DataBoundNamespaceReference(_id, _token));
        }

        /// <summary>
        /// Returns the cached count, not a fresh query.
        /// </summary>
        internal int HandlerGetCount() { return _rows; } 

        unsafe internal int HandlerAdd(String name, int i, Object value, bool raise)
        {
            int r;
            // A handler is never passed as a value; its id and token stand in for it.
            if (value is DataBoundHandler)
            {
                DataBoundHandler temp = (DataBoundHandler)value;
                value = new DataBoundNamespaceReference(temp._id,   temp._token);
            }
            r = Module1.SyncDoDataBind(_sdyalog, DATA_OP.Insert, ref this._id, ref this._token, null, i, 0, null, ref value);
            // -1 from the call means nothing was inserted; any other result counts one row. For
            // example, r = 4 raises _rows by 1, and r = -1 leaves it unchanged.
            _rows += ((r != -1) ? 1 : 0);
            if (raise)
            {
                // OnChanged with -1 makes list subclasses send a Reset. InnerChanged reports r,
                // the position returned by the call, whereas HandlerRemove reports the requested
                // i.
                OnChanged(DATA_UPDATE_REASON.REASON_INSERT, -1, null);
                InnerChanged(DATA_UPDATE_REASON.REASON_INSERT, r, name);
            }
            return r;
        }
        unsafe internal int HandlerRemove(String name, int i, Object value, bool raise)
        {
            int r;
            r = Module1.SyncDoDataBind(_sdyalog, DATA_OP.Remove, ref this._id, ref this._token, null, i, 0, null, ref value);
            // Same rule as HandlerAdd: only a -1 result leaves _rows unchanged.
            _rows -= ((r != -1) ? 1 : 0);
            if (raise)
            {
                OnChanged(DATA_UPDATE_REASON.REASON_REMOVE, -1, null);
                InnerChanged(DATA_UPDATE_REASON.REASON_REMOVE, i, name);
            }
            return r;
        }

        unsafe internal Object HandlerGetItem(String name, int i)
        {
            Object value = null;
            Module1.SyncDoDataBind(_sdyalog, DATA_OP.GetItem, ref this._id, ref this._token, name, i, 0, null, ref value);
            return (value);
        }
        unsafe internal void HandlerSetItem(String name, int i, Object value, bool raise)
        {
            // The && runs the SetItem call first, so the write always happens; notifications
            // follow only on a nonzero result when raise is set.
            if ((Module1.SyncDoDataBind(_sdyalog, DATA_OP.SetItem, ref this._id, ref this._token, name, i, 0, null, ref value) != 0) && raise)
            {
                OnChanged(DATA_UPDATE_REASON.REASON_SET, -1, name);
                InnerChanged(DATA_UPDATE_REASON.REASON_SET, i, name);
            }
        }

        unsafe internal int HandlerIndexOf(Object value)
        {
            // Null is answered with -1 without calling into SyncDoDataBind.
            if (value == null) return -1;
            return (Module1.SyncDoDataBind(_sdyalog, DATA_OP.IndexOf, ref this._id, ref this._token, null, -1, 0, null, ref value));
        }

        unsafe internal int HandlerAddRow(Int32 row_index, Int32 *pick, Int32 npick, Object value)
        {
            int r;

            r = Module1.SyncDoDataBind(_sdyalog, DATA_OP.AddRow, ref this._id, ref this._token, row_index, pick, npick, null, ref value);
            // AddRow counts any result other than -1, whereas HandlerRemoveRow below decrements
            // only on a result of exactly 0.
            if (r != -1)
                _rows += 1;
            return (r);
        }

        unsafe internal int HandlerRemoveRow(Int32 row_index, Int32 *pick, Int32 npick)
        {
            int r;
            Object value = null;
            r = Module1.SyncDoDataBind(_sdyalog, DATA_OP.RemoveRow, ref this._id, ref this._token, row_index, pick, npick, null, ref value);
            if (r == 0)
                _rows -= 1;
            return (r);
        }

        unsafe internal Object HandlerGetCell(Int32 *pick, Int32 npick, Type type)
        {
            Object value = null;
            // A cell read passes -1 as the row index and forwards the requested type, so the
            // conversion target travels with the call.
            Module1.SyncDoDataBind(_sdyalog, DATA_OP.GetCell, ref this._id, ref this._token, -1, pick, npick, type, ref value);
            return (value);
        }

        unsafe internal int HandlerSetCell(Int32 *pick, Int32 npick, Object value)
        {
            return (Module1.SyncDoDataBind(_sdyalog, DATA_OP.SetCell, ref this._id, ref this._token, -1, pick, npick, null, ref value));
        }
        /// <summary>
        /// Walks from this handler up through _parent and reports whether any handler on the chain
        /// has an ElementChanged subscriber.
        /// </summary>
        internal bool NeedCallback() {
            DataBoundHandler parent = this;
            if (parent != null) {
                do
                {
                    if (parent.onElementChanged != null) {
                        return (true);
                    }
                    parent = parent._parent;
                } while (parent != null);
            }
            return(false);
        }
        /// <summary>
        /// Builds the history list only when NeedCallback finds a listener, so changes with no
        /// listener cost no allocation.
        /// </summary>
        public virtual void InnerChanged(DATA_UPDATE_REASON why, Int32 index, String name) {
            if(NeedCallback())
                InnerChanged(why, index, name, new ArrayList());
        }
        /// <summary>
        /// Each level appends its Tag before deciding, and the first handler with a subscriber
        /// raises ElementChanged with the whole history. Example: a list named "rows" inside a
        /// namespace that has a subscriber yields Path = { "rows", reference(id, token) }. It is
        /// reached only after NeedCallback returned true, so the recursion stops at that subscriber
        /// before _parent runs out.
        /// </summary>
        internal void InnerChanged(DATA_UPDATE_REASON why, Int32 index, String name, ArrayList history) {
            history.Add(Tag());
            if (onElementChanged != null)
            {
                ElementChangedEventArgs e = new ElementChangedEventArgs(name, name, history.ToArray(), index);
                onElementChanged(this, e);
            }
            else _parent.InnerChanged(why, index, name, history);
        }        
        /// <summary>
        /// The base Tag is the handler itself; the overrides return a name or an id/token reference
        /// instead.
        /// </summary>
        unsafe internal virtual object Tag() {
            return (this);
        }

        /// <summary>
        /// These defaults do nothing beyond storing the count; subclasses override them to raise
        /// their own notifications.
        /// </summary>
        public virtual void SetCount(DATA_UPDATE_REASON why, int rows)
        {
            _rows = rows;
        }
        public virtual unsafe bool ManyChanged(DATA_UPDATE_REASON why, Int32 new_count, Int32 *indices, Int32 count, String name)
        {
            return (false);
        }

        public virtual void OnChanged(DATA_UPDATE_REASON why, Int32 index, String name)
        {
        }

        /// <summary>
        /// Explicit accessors keep the combined delegate in onElementChanged, so NeedCallback and
        /// InnerChanged can test and invoke it directly.
        /// </summary>
        public event ElementChangedEventHandler ElementChanged
        {
            add
            {
                onElementChanged = (ElementChangedEventHandler)Delegate.Combine(onElementChanged, value);
            }
            remove
            {
                onElementChanged = (ElementChangedEventHandler)Delegate.Remove(onElementChanged, value);
            }
        }

        /// <summary>
        /// Index -1 addresses the whole named value rather than one element.
        /// </summary>
        public Object HandlerGetValue(String name)
        {
            return (HandlerGetItem(name, -1));
        }
        /// <summary>
        /// Replaces the whole named value and stores the call's result as the new _rows. It then
        /// raises both notifications whatever that result was; Clear and ResetValue rely on this
        /// with a null value.
        /// </summary>
        unsafe public int HandlerReplace(String name, Object value)
        {
            int r;
            r = Module1.SyncDoDataBind(_sdyalog, DATA_OP.SetItem, ref this._id, ref this._token, name, -1, 0, null, ref value);
            _rows = r;
            OnChanged(DATA_UPDATE_REASON.REASON_SET, -1, name);
            InnerChanged(DATA_UPDATE_REASON.REASON_SET, -1, name);
            return r;
        }
    }

    /// <summary>
    /// Reason holds the name of the enum member, taken with ToString; these constructors leave
    /// SourceName unset.
    /// </summary>
    public class InnerCollectionChangedArgs
    {
        public String Reason;
        public Object Path, Value;
        public String SourceName;
        internal InnerCollectionChangedArgs(InnerCollectionChangedType _reason, Object _path, Object _value)
        {
            Reason = _reason.ToString();
            Path = _path;
            Value = _value;
        }
        internal InnerCollectionChangedArgs(InnerCollectionChangedType _reason, Object _path)
        {
            Reason = _reason.ToString();
            Path = _path;
        }
        internal InnerCollectionChangedArgs() { }
    }

    /// <summary>
    /// Describes one named value of a handler. GetValue, SetValue and ResetValue cast their
    /// component to DataBoundHandler and ignore _handler, so the component passed in must itself be
    /// a handler. The metadata is fixed: writable, not browsable, not resettable, and without
    /// converter or category.
    /// </summary>
    public class TelsalinPropertyDescriptor : PropertyDescriptor
    {
        private Object _owner;
        private DataBoundHandler _handler;
        private String _name;
        private Type _type;

        public TelsalinPropertyDescriptor(String name, DataBoundHandler handler, Object owner, Type type)
            : base(name, null)
        {
            _owner = owner;
            _name = name;
            _handler = handler;
            _type = type;
        }

        /// <summary>
        /// Keeps only the base metadata from mdesc; _owner, _name, _type and _handler stay null, so
        /// DisplayName and PropertyType return null.
        /// </summary>
        public TelsalinPropertyDescriptor(MemberDescriptor mdesc)
            : base(mdesc, null)
        {

        }

        public Object GetOwner()
        {
            return (_owner);
        }

        protected override Attribute[] AttributeArray
        {
            get
            {
                return (null);
            }
        }
        /// <summary>
        /// Each read wraps the null AttributeArray in a new AttributeCollection.
        /// </summary>
        public override AttributeCollection Attributes
        {
            get
            {
                return (new AttributeCollection(AttributeArray));
            }
        }
        public override String Category
        {
            get
            {
                return (null);
            }
        }
        public override Type ComponentType
        {
            get
            {
                return (_owner.GetType());
            }
        }
        public override TypeConverter Converter
        {
            get
            {
                return (null);
            }
        }
        public override String Description
        {
            get
            {
                return ("Generic Telsalin Property");
            }
        }
        public override bool DesignTimeOnly
        {
            get
            {
                return (false);
            }
        }
        public override bool IsLocalizable
        {
            get
            {
                return (false);
            }
        }
        public override bool IsReadOnly
        {
            get
            {
                return (false);
            }
        }
        public override bool SupportsChangeEvents
        {
            get {
                return (true);
            }
        }
        public DesignerSerializationVisibility SerializationVisibility
        {
            get
            {
                return (DesignerSerializationVisibility.Hidden);
            }
        }
        public override Type PropertyType
        {
            get
            {
                return (_type);
            }
        }
        public override String DisplayName
        {
            get
            {
                return (_name);
            }
        }
        public override bool IsBrowsable
        {
            get
            {
                return (false);
            }
        }
        public override bool CanResetValue(Object component)
        {
            return (false);
        }
        /// <summary>
        /// Reads the whole value by name, with index -1, from the component passed in.
        /// </summary>
        public override Object GetValue(Object component)
        {
            String name = _name;
            return (((DataBoundHandler)component).HandlerGetItem(name, -1));

        }
        /// <summary>
        /// Goes through HandlerReplace, so a reset also raises change notifications and overwrites
        /// _rows with the call's result.
        /// </summary>
        public override void ResetValue(Object component)
        {
            ((DataBoundHandler)component).HandlerReplace(_name, null);
        }
        /// <summary>
        /// HandlerReplace raises the handler's own events; OnValueChanged then informs handlers
        /// registered on this descriptor through AddValueChanged for that component.
        /// </summary>
        public override void SetValue(Object component, Object value)
        {
            ((DataBoundHandler)component).HandlerReplace(_name, value);
            OnValueChanged(component, null);
        }
        public override bool ShouldSerializeValue(Object component)
        {
            return (false);
        }
    }
    /// <summary>
    /// Parallel arrays: _prop_types[i] is the type of _prop_names[i]. The col argument of the
    /// GetItem, SetItem and SendChanged methods is an index into both.
    /// </summary>
    public class TelsalinRowPropertyDescriptor
    {
        public string[]  _prop_names;
        public Type[] _prop_types;

    }
    /// <summary>
    /// Turns each OnChanged into a PropertyChanged event named after the changed value, and tags
    /// itself in ElementChanged paths by its _name.
    /// </summary>
    public class DataBoundPropertyNotifyHandler : DataBoundHandler, INotifyPropertyChanged
    {
        private PropertyChangedEventHandler onPropertyChanged;

        internal void OnPropertyChanged(String name)
        {
            if (onPropertyChanged != null) onPropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        unsafe internal override object Tag() {
            return (_name);
        }
        override public void OnChanged(DATA_UPDATE_REASON why, Int32 index, String name)
        {
            OnPropertyChanged(name);
        }

        virtual public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                onPropertyChanged = (PropertyChangedEventHandler)Delegate.Combine(onPropertyChanged, value);
            }
            remove
            {
                onPropertyChanged = (PropertyChangedEventHandler)Delegate.Remove(onPropertyChanged, value);
            }
        }

        /// <summary>
        /// col and type are ignored here; the value is always read whole by name.
        /// </summary>
        public Object GetItem(int col, String name, Type type)
        {
            return (HandlerGetItem(name, -1));
        }
        public void SetItem(int col, String name, Object value)
        {
            HandlerReplace(name, value);
        }
        /// <summary>
        /// Returns null here; DataBoundNamespace.OnChanged reads _prop_names from the result, so
        /// subclasses that reach that path must override it.
        /// </summary>
        virtual public TelsalinRowPropertyDescriptor MyProperties()
        {
            return (null);
        }

    }
    public partial class DataBoundNamespace : DataBoundPropertyNotifyHandler, ITelsalinCollection
    {
        /// <summary>
        /// Indexed by each property's position in MyProperties()._prop_names, with one slot per
        /// name; a true flag means the cached value must be re-read.
        /// </summary>
        private bool[] _prop_dirty;
        private Object[] _prop_value;

        /// <summary>
        /// Records the namespace in ElementChanged paths by its id/token reference rather than by
        /// the object.
        /// </summary>
        unsafe internal override object Tag() {
            return (new DataBoundNamespaceReference(_id, _token));
        }
        public DataBoundNamespace()
        {
        }
        public DataBoundNamespaceReference @ref() {
            return (new DataBoundNamespaceReference(_id, _token));
        }
        public virtual DataBoundHandler GetHandler()
        {
            return (this);
        }
        public virtual ITelsalinCollection GetParentCollection()
        {
            return (null);
        }
        public virtual void SetParentCollection(ITelsalinCollection value)
        {
            throw new NotSupportedException();
        }
        public virtual void InnerCollectionChanged(InnerCollectionChangedArgs args)
        {
        }
        public virtual unsafe int GetPickVector(Int32* pick)
        {
            return 0;
        }

        /// <summary>
        /// Looks up the changed name among the declared properties; an undeclared name does
        /// nothing. Example: with names { "A", "B" }, a change to "B" gives i = 1, marks slot 1
        /// dirty so the next GetItem re-reads it, and then raises PropertyChanged("B").
        /// </summary>
        override public void OnChanged(DATA_UPDATE_REASON why, Int32 index, String name)
        {
            int i = ((System.Collections.Generic.IList<string>)MyProperties()._prop_names).IndexOf(name);
            if (i != -1)
            {
                _prop_dirty[i] = true;
                OnPropertyChanged(name);
            }
        }

        /// <summary>
        /// Forwards to the base copy; the per-column cache arrays are not touched here.
        /// </summary>
        unsafe protected void FixShallowCopy(DataBoundNamespace src)
        {
            base.FixShallowCopy(src);
        }

        /// <summary>
        /// Read-through cache: the value is fetched only while its flag is dirty, then stored and
        /// marked clean; type is ignored.
        /// </summary>
        protected Object GetItem(int col, String name, Type type)
        {
            if (_prop_dirty[col])
            {
                Object value = HandlerGetItem(name, -1);
                _prop_value[col] = value;
                _prop_dirty[col] = false;
            }
            return (_prop_value[col]);
        }
        /// <summary>
        /// HandlerReplace runs OnChanged, which marks this column dirty; clearing the flag
        /// afterwards keeps the value just written as the clean cached value, so the next read
        /// needs no round trip.
        /// </summary>
        protected void SetItem(int col, String name, Object value)
        {
            HandlerReplace(name, value);
            _prop_value[col] = value;
            _prop_dirty[col] = false;
        }
    }

    /*
     * Helper class for the DataBoundListHandler.GetEnumerator method
     */
    public class DataEnumerator : IEnumerator
    {
        /// <summary>
        /// Iterates a handler by index up to a count fixed at construction, fetching each item
        /// lazily.
        /// </summary>
        private Object current;
        private int index, count;
        private DataBoundHandler comm;
        internal DataEnumerator(int _count, DataBoundHandler _comm)
        {
            count = _count;
            comm = _comm;
            Reset();
        }
        /// <summary>
        /// The item is fetched on the first read at the current index and cached until MoveNext or
        /// Reset clears it; a null item is fetched again on each read.
        /// </summary>
        public virtual Object Current
        {
            get
            {
                if (current == null)
                {
                    DataBoundHandler c = comm;
                    current = c.HandlerGetItem(c._name, index);
                }
                return (current);
            }
        }
        /// <summary>
        /// The index is clamped at count. With count 3, successive calls move the index to 0, 1 and
        /// 2 and return true, then to 3 and return false; further calls stay at 3 and keep
        /// returning false.
        /// </summary>
        public virtual bool MoveNext()
        {
            int c = index + 1, l = count;
            int r = (l >= c ? c : l);
            index = r;
            current = null;
            return (r < l ? true : false);
        }
        public virtual void Reset()
        {
            index = -1;
            current = null;
        }
    }

    /*
     * Handler for a collection of unnamed and/or named values
     * Similar to a namespace, but with indexed addressability
     * It implementes the IList interface which makes it
     * directly bindable to tables in Windows Form
     */

    public class DataBoundListHandler : DataBoundHandler, IBindingList, ITypedList, INotifyCollectionChanged
    {
        /// <summary>
        /// Stored as 0 or 1; BindAllowEdit and AllowEdit both read it as a bool.
        /// </summary>
        private int _BindAllowEdit = 0;
        private PropertyDescriptorCollection _props;
        public ListChangedEventArgs resetEvent;
        public ListChangedEventHandler onListChanged = null;
        public NotifyCollectionChangedEventHandler onCollectionChanged = null;

        /// <summary>
        /// Records the list in ElementChanged paths by its _name.
        /// </summary>
        unsafe internal override object Tag() {
            return (_name);
        }

        /// <summary>
        /// Index -1 becomes a Reset on both events; any other index becomes ItemChanged or Replace
        /// at that position. HandlerAdd and HandlerRemove pass -1, so inserts and removals reach
        /// listeners as Reset.
        /// </summary>
        override public void OnChanged(DATA_UPDATE_REASON why, Int32 index, String name)
        {
            if (onListChanged != null)
            {
                ListChangedEventArgs listChangedEventArgs;
                if (index == -1)
                    listChangedEventArgs = new ListChangedEventArgs(ListChangedType.Reset, 0);
                else
                    listChangedEventArgs = new ListChangedEventArgs(ListChangedType.ItemChanged, index);
                onListChanged(this, listChangedEventArgs);
            }
            if (onCollectionChanged != null)
            {
                NotifyCollectionChangedEventArgs collectionChangedEventArgs;
                if (index == -1)
                    collectionChangedEventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                else
                {
                    // A Replace notice needs the item and its index; the old value is gone, so the
                    // current one stands for both.
                    Object item = HandlerGetItem(_name, index);
                    collectionChangedEventArgs = new NotifyCollectionChangedEventArgs(
                        NotifyCollectionChangedAction.Replace, item, item, index);
                }
                onCollectionChanged(this, collectionChangedEventArgs);
            }
        }

        /// <summary>
        /// Reads or replaces the list's whole value under its own name; the setter raises
        /// notifications through HandlerReplace.
        /// </summary>
        public Object BoundValue
        {
            get
            {
                return (HandlerGetValue(_name));
            }
            set
            {
                HandlerReplace(_name, value);
            }
        }

        virtual public event ListChangedEventHandler ListChanged
        {
            add
            {
                onListChanged = (ListChangedEventHandler)Delegate.Combine(onListChanged, value);
            }
            remove
            {
                onListChanged = (ListChangedEventHandler)Delegate.Remove(onListChanged, value);
            }
        }

        public Boolean BindAllowEdit
        {
            get
            {
                return (_BindAllowEdit != 0);
            }
            set
            {
                _BindAllowEdit = (value == true) ? 1 : 0;
            }
        }

        // IBindingList

        virtual public bool AllowEdit
        {
            get
            {
                return (_BindAllowEdit != 0);
            }
        }
        virtual public bool AllowNew
        {
            get
            {
                return (false);
            }
        }
        virtual public bool AllowRemove
        {
            get
            {
                return (false);
            }
        }
        virtual public bool IsSorted
        {
            get
            {
                return (false);
            }
        }
        virtual public bool SupportsChangeNotification
        {
            get
            {
                return (true);
            }
        }
        virtual public bool SupportsSearching
        {
            get
            {
                return (false);
            }
        }
        virtual public bool SupportsSorting
        {
            get
            {
                return (false);
            }
        }
        virtual public ListSortDirection SortDirection
        {
            get
            {
                return (ListSortDirection.Ascending);
            }
        }
        virtual public PropertyDescriptor SortProperty
        {
            get
            {
                return (null);
            }
        }

        virtual public void AddIndex(PropertyDescriptor prop) { }
        virtual public Object AddNew()
        {
            return (null);
        }
        virtual public void ApplySort(PropertyDescriptor property, ListSortDirection direction) { }
        virtual public int Find(PropertyDescriptor property, Object key)
        {
            return (-1);
        }
        virtual public void RemoveIndex(PropertyDescriptor property) { }
        virtual public void RemoveSort() { }

        // ITypedList

        virtual public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            return (_props);
        }
        virtual public String GetListName(PropertyDescriptor[] listAccessors)
        {
            return (null);
        }


        // IList

        virtual public bool IsFixedSize
        {
            get
            {
                return (false);
            }
        }
        virtual public bool IsReadOnly
        {
            get
            {
                return (true);
            }
        }
        /// <summary>
        /// Every element access goes through the list's own _name plus the index; the setter raises
        /// notifications.
        /// </summary>
        virtual public Object this[int index]
        {
            get
            {
                return (HandlerGetItem(_name, index));
            }
            set
            {
                HandlerSetItem(_name, index, value, true);
            }
        }
        /// <summary>
        /// Appends by passing -1 as the position and returns the position that SyncDoDataBind
        /// reports.
        /// </summary>
        virtual public int Add(Object value)
        {
            return (HandlerAdd(_name, -1, value, true));
        }
        virtual public void Insert(int index, Object value)
        {
            HandlerAdd(_name, index, value, true);
        }
        /// <summary>
        /// Remove identifies the item by value with index -1; RemoveAt identifies it by index with
        /// a null value.
        /// </summary>
        virtual public void Remove(Object value)
        {
            HandlerRemove(_name, -1, value, true);
        }
        virtual public void RemoveAt(int index)
        {
            HandlerRemove(_name, index, null, true);
        }
        /// <summary>
        /// Clearing replaces the whole value with null, and _rows becomes the count the call
        /// returns.
        /// </summary>
        virtual public void Clear()
        {
            HandlerReplace(_name, null);
        }
        virtual public bool Contains(Object value)
        {
            return (-1 != HandlerIndexOf(value));
        }
        virtual public int IndexOf(Object value)
        {
            return (HandlerIndexOf(value));
        }

        // INotifyCollectionChanged

        virtual public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add
            {
                onCollectionChanged = (NotifyCollectionChangedEventHandler)Delegate.Combine(onCollectionChanged, value);
            }
            remove
            {
                onCollectionChanged = (NotifyCollectionChangedEventHandler)Delegate.Remove(onCollectionChanged, value);
            }
        }
        /// <summary>
        /// Raises Reset on CollectionChanged only; ListChanged subscribers are not notified.
        /// </summary>
        virtual public void DoCollectionChangedEventReset()
        {
            if (onCollectionChanged != null)
                onCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        // ICollection
        virtual public int Count
        {
            get
            {
                return (_rows);
            }
        }
        virtual public bool IsSynchronized
        {
            get
            {
                return (false);
            }
        }
        virtual public Object SyncRoot
        {
            get
            {
                return (this);
            }
        }
        /// <summary>
        /// Does nothing when copying is switched off, a setting HandlerInit inherits from the
        /// parent. Otherwise it reads each row with a null name. Example: with _rows 3 and index 5,
        /// rows 0 to 2 land in array[5] to array[7].
        /// </summary>
        virtual public void CopyTo(Array array, int index)
        {
            if (_SupportsCopyTo)
            {
                for (int i = 0, r = this._rows; i < r; i++)
                    array.SetValue(HandlerGetItem(null, i), i + index);
            }
        }

        // IEnumerable
        virtual public IEnumerator GetEnumerator() {
            return (new DataEnumerator(Count, this));
        }
    }

    /*
     * Handler for an observable row belonging to a collection of Telsalin rows
     * Allows properties of the row to be tracked for changes
     */

    public partial class TelsalinDataObservableRow : INotifyPropertyChanged, ITelsalinRow
    {
        public virtual TelsalinRowPropertyDescriptor MyProperties()
        {
            return (null);
        }
        private PropertyChangedEventHandler onPropertyChanged;
        internal ITelsalinCollection _collection;
        protected int _row;
        protected long _token;
        private Object[] _detached_values;
        protected bool[] _prop_dirty;
        protected Object[] _prop_value;
        /// <summary>
        /// The arrays are allocated only once, so moving the row to a new collection or position
        /// keeps its cached values. Every column starts dirty, so the first read fetches.
        /// </summary>
        virtual public void RowInit(ITelsalinCollection collection, int row)
        {
            _row = row;
            _collection = collection;
            if (_prop_dirty == null)
            {
                TelsalinRowPropertyDescriptor props = this.MyProperties();
                _prop_dirty = new bool[props._prop_names.Length];
                _prop_value = new Object[props._prop_names.Length];
                for (int i = 0; i < props._prop_names.Length; i++)
                    _prop_dirty[i] = true;
            }
        }
        public TelsalinDataObservableRow()
        {
            // The virtual calls made here run a subclass's MyProperties override before that
            // subclass's constructor body.
            this.RowInit(null, -1);
        }
        virtual public int GetRow()
        {
            return (this._row);
        }
        virtual public void SetRow(int row)
        {
            _row = row;
        }
        virtual public long GetToken()
        {
            return (this._token);
        }
        virtual public void SetToken(long token)
        {
            _token = token;
        }

        /// <summary>
        /// Returns a copy of the cached values. With deep set, null slots are filled through
        /// GetItem, nested collections become two-dimensional arrays and nested rows become their
        /// own deep arrays. The cache itself is left as it was.
        /// </summary>
        virtual public Object[] ItemArray(bool deep)
        {
            Object[] copy = (Object[])this._prop_value.Clone();
            if (deep)
            {
                for (int i = 0; i < copy.Length; i++)
                {
                    var props = this.MyProperties();
                    if (copy[i] == null) {
                        copy[i] = this.GetItem(i, props._prop_names[i], props._prop_types[i]);
                    }
                    Object val = copy[i];
                    ITelsalinCollection ac = val as ITelsalinCollection;
                    if (ac != null)
                    {
                        IList list = ac as IList;
                        int n = list.Count;
                        // The width comes from the first row's shallow array, and each row
                        // contributes its first w values. Example: two nested rows of three
                        // columns give an Object[2, 3].
                        int w = (n > 0) ? ((ITelsalinRow)(list[0])).ItemArray(false).Length : 0;
                        Object[,] m = new Object[n, w];
                        for (int r = 0; r < list.Count; r++)
                        {
                            ITelsalinRow ir = list[r] as ITelsalinRow;
                            Object[] rr = ir.ItemArray(true);
                            for (int c = 0; c < w; c++)
                            {
                                m[r, c] = rr[c];
                            }
                        }
                        copy[i] = m;
                    }
                    else
                    {
                        ITelsalinRow ir = val as ITelsalinRow;
                        if (ir != null)
                        {
                            copy[i] = ir.ItemArray(true);
                        }
                    }
                }
            }
            return (copy);
        }

        /// <summary>
        /// Freezes a deep copy. GetDetachedValues returns that snapshot if one exists, otherwise it
        /// builds a fresh deep copy on each call.
        /// </summary>
        virtual public void SaveDetachedValues()
        {
            _detached_values = this.ItemArray(true);
        }

        virtual public Object[] GetDetachedValues()
        {
            if (_detached_values != null) return (_detached_values);
            else return (this.ItemArray(true));
        }

        public void OnPropertyChanged(String name)
        {
            if (onPropertyChanged != null)
            {
                PropertyChangedEventArgs args = new PropertyChangedEventArgs(name);
                onPropertyChanged(this, args);
            }
        }


        virtual public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                onPropertyChanged = (PropertyChangedEventHandler)Delegate.Combine(onPropertyChanged, value);
            }
            remove
            {
                onPropertyChanged = (PropertyChangedEventHandler)Delegate.Remove(onPropertyChanged, value);
            }
        }

        /// <summary>
        /// Marks the column dirty and raises PropertyChanged. If the cached value is itself a
        /// handler, it is also sent ManyChanged with REASON_SET, so nested bound data hears the
        /// change.
        /// </summary>
        public unsafe void SendColumnChanged(TelsalinRowPropertyDescriptor props, int col)
        {
            _prop_dirty[col] = true;
            OnPropertyChanged(props._prop_names[col]);
            IHandlerNotify handler = this._prop_value[col] as IHandlerNotify;
            if (handler != null)
                handler.ManyChanged(DATA_UPDATE_REASON.REASON_SET, -1, null, 0, null);
        }

        virtual public void SendChanged(Int32 col)
        {
            var props = this.MyProperties();
            // -1 stands for every column, each handled in declaration order.
            if (col == -1)
            {
                for (int i = 0; i < props._prop_names.Length; i++)
                    this.SendColumnChanged(props, i);
            }
            else
            {
                this.SendColumnChanged(props, col);
            }
        }
    }
}
