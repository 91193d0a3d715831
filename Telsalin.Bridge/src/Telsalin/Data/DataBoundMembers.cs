using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Telsalin.Data
{
    /// <summary>
    /// The fields of DATA_HANDLER_INFO, the block the engine fills when it asks for a bound handler
    /// (stubs/TelsalinEngine/README.md).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct DataHandlerInfoFields
    {
        public tagGCHANDLE* parent;
        public tagGCHANDLE* result;
        public int id, token, rows, cols;
        /// <summary>
        /// 0 a namespace, 1 a list, 2 a collection of rows.
        /// </summary>
        public int kind;
        public int nprops;
        public char* name;
        /// <summary>
        /// The property names, each NUL-terminated, one after the other.
        /// </summary>
        public char* propnames;
        /// <summary>
        /// The TypeCode of each property.
        /// </summary>
        public int* proptypes;

        internal static DataHandlerInfoFields* Of(DATA_HANDLER_INFO* info)
        {
            return (DataHandlerInfoFields*)info;
        }
    }

    public partial class DataBoundNamespace
    {
        /// <summary>
        /// Takes identity from info; every declared property starts dirty.
        /// </summary>
        public unsafe void Init(sTelsalinInterfaces* sdyalog, DATA_HANDLER_INFO* info)
        {
            DataHandlerInfoFields* f = DataHandlerInfoFields.Of(info);
            HandlerInit(sdyalog, f->parent, f->id, f->token, f->rows, f->cols, null == f->name ? null : new string(f->name));
            int n = MyProperties()._prop_names.Length;
            _prop_dirty = new bool[n];
            _prop_value = new Object[n];
            for (int i = 0; i < n; i++)
                _prop_dirty[i] = true;
        }
    }

    /// <summary>
    /// A collection held in a cell of a row of another collection.
    /// </summary>
    internal interface INestedCollection
    {
        void SetPosition(ITelsalinCollection parent, int row, int col);
    }

    public partial class TelsalinCollection<T> : INestedCollection
    {
        private int _parent_row, _parent_col;
        private Dictionary<long, T> _RowsByToken;
        private Dictionary<int, T> _RowsByIndex;
        private int _made;
        private ITelsalinCollection _parent_collection;
        private InnerCollectionChangedEventHandler onInnerCollectionChanged;
        private NotifyCollectionChangedEventHandler onCollectionChanged;
        private PropertyChangedEventHandler onPropertyChanged;
        /// <summary>
        /// Row tokens, shared by all collections of one row type.
        /// </summary>
        private static new long _token;

        public unsafe void Init(sTelsalinInterfaces* sdyalog, DATA_HANDLER_INFO* info)
        {
            DataHandlerInfoFields* f = DataHandlerInfoFields.Of(info);
            HandlerInit(sdyalog, f->parent, f->id, f->token, f->rows, f->cols, null == f->name ? null : new string(f->name));
            InitDictionary();
        }

        /// <summary>
        /// The path to this collection: its parent collection's path, then the row and column of
        /// the cell that holds it (a top-level collection has none).
        /// </summary>
        public unsafe int GetPickVector(int* pick)
        {
            if (null == _parent_collection)
                return 0;
            int n = _parent_collection.GetPickVector(pick);
            pick[n] = _parent_row;
            pick[n + 1] = _parent_col;
            return n + 2;
        }

        void INestedCollection.SetPosition(ITelsalinCollection parent, int row, int col)
        {
            SetParentCollection(parent);
            _parent_row = row;
            _parent_col = col;
        }

        /// <summary>
        /// The data changed in the interpreter: the row objects are made anew for the new count and
        /// views reload.
        /// </summary>
        public override void SetCount(DATA_UPDATE_REASON why, int rows)
        {
            Reset(rows);
        }

        /// <summary>
        /// Removes row from the data; the rows after it move down and views hear of the removal.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool RemoveBy(T value, int row)
        {
            int* pick = stackalloc int[64];
            int npick = GetPickVector(pick);
            if (0 != HandlerRemoveRow(row, pick, npick))
                return false;
            _RowsByToken.Remove(value.GetToken());
            UpdateRowsForDelete(row);
            ResetRowsByIndex();
            DoCollectionChangedEventRemove(value);
            return true;
        }

        /// <summary>
        /// Appends the item's values as a new row; the item becomes that row and views hear of it.
        /// </summary>
        private unsafe void CollectionAdd(T item)
        {
            int* pick = stackalloc int[64];
            int npick = GetPickVector(pick);
            int r = HandlerAddRow(Count, pick, npick, item.GetDetachedValues());
            if (-1 == r)
                throw new DataException("The row could not be added");
            item.RowInit(this, r);
            item.SetToken(_token++);
            _RowsByToken.Add(item.GetToken(), item);
            ResetRowsByIndex();
            DoCollectionChangedEventAdd(item);
        }

        public virtual void Add(T item)
        {
            CollectionAdd(item);
        }
    }

    public partial class GenericDataEnumerator<T>
    {
        private IList list;
        private int count;
        private int index;
        private object current;
    }

    public partial class TelsalinDataObservableRow
    {
        /// <summary>
        /// The pick vector of this cell: the collection's path, then row and column.
        /// </summary>
        private unsafe int CellPick(int* pick, int col)
        {
            int n = _collection.GetPickVector(pick);
            pick[n] = _row;
            pick[n + 1] = col;
            return n + 2;
        }

        /// <summary>
        /// A cell's value, fetched through the collection's handler when it is dirty and cached
        /// until the next change; a row not in a collection keeps its values itself.
        /// </summary>
        public unsafe Object GetItem(int col, String name, Type type)
        {
            if (null != _collection && _prop_dirty[col])
            {
                int* pick = stackalloc int[64];
                int n = CellPick(pick, col);
                _prop_value[col] = _collection.GetHandler().HandlerGetCell(pick, n, type);
                _prop_dirty[col] = false;
                INestedCollection nested = _prop_value[col] as INestedCollection;
                if (null != nested)
                    nested.SetPosition(_collection, _row, col);
            }
            return _prop_value[col];
        }

        /// <summary>
        /// Sets a cell through the collection's handler; a value the interpreter refuses changes
        /// nothing.
        /// </summary>
        public unsafe void SetItem(int col, String name, Object value)
        {
            if (null != _collection)
            {
                int* pick = stackalloc int[64];
                int n = CellPick(pick, col);
                if (0 == _collection.GetHandler().HandlerSetCell(pick, n, value))
                    return;
            }
            _prop_value[col] = value;
            _prop_dirty[col] = false;
            OnPropertyChanged(name);
        }
    }
}
