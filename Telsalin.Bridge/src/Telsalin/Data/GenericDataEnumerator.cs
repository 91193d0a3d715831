/*
 * Walks an IList by index so it can be enumerated, fetching each element only when Current is
 * first read after a move. The count is read once at construction, so items added or removed later
 * are not seen. MoveNext and Reset clear the cached element, so the next Current read fetches it
 * again.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Conv = Telsalin.TypeConverters;
using Telsalin;

namespace Telsalin.Data
{
	public partial class GenericDataEnumerator<T> : System.Collections.Generic.IEnumerator<T>
    {
		internal GenericDataEnumerator(System.Collections.IList _list)
        {
			this.list = _list;
			this.count = _list.Count;
			this.Reset();
		}

		public virtual bool MoveNext()
        {
			// Advances the index but stops at count, so calls past the end keep returning false:
			// with count 3 the index goes -1, 0, 1, 2 (true each time), then 3 (false), and stays
			// at 3.
			this.index = (this.index + 1) <= this.count ? (this.index + 1) : this.count;
			this.current = null;
			return this.index < this.count;
		}

		public virtual void Reset()
        {
			this.index = -1;
			this.current = null;
		}

		public virtual T GenericCurrent { get {
			// A null cached value means the element is not yet fetched for this index, so a null
			// element is simply fetched again on each read.
			if ((object)this.current == null)
				this.current = this.list[index];
			return (T)this.current;
		}}

		public virtual object Current { get { return GenericCurrent; } }

		T System.Collections.Generic.IEnumerator<T>.Current { get { return GenericCurrent; } }

		protected virtual void Dispose(bool dispose) { }
		public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
    }

}
