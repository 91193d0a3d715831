using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using Telsalin;
using Telsalin.Data;
using Telsalin.Interop;

/// <summary>
/// The fields of DATA_HANDLER_UPDATE: a change of bound data the engine reports.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct DataHandlerUpdateFields
{
	public DATA_UPDATE_REASON why;
	/// <summary>
	/// 0 one item changed, 1 the count changed, 2 many items changed, 3 an inner item changed.
	/// </summary>
	public int what;
	public int index;
	public int count;
	public int new_count;
	public int* indices;
	public char* name;
}

internal partial class Module1
{
	/// <summary>
	/// A data-binding request to the engine (the objects table): op on the bound item id/token
	/// (which the engine may update), by name and index or by row and pick vector. v goes as an
	/// APL value and comes back as the engine's answer: converted to t when given; a function
	/// answer with a delegate type t becomes a delegate. Returns the engine's result.
	/// </summary>
	static unsafe int DoDataBind(sTelsalinInterfaces* s, int op, ref int id, ref int token, string name, int i, int j, int* pick, int npick, Type t, ref object v)
	{
		LOCALP slot = new LOCALP();
		LOCALP* lp = &slot;
		*(long*)lp = null == v ? 0 : ObjectToPock(s, v);
		int r;
		int did = id, dtoken = token;
		fixed (char* n = name)
		{
			r = ObjDataBind(s, op, &did, &dtoken, n, i, j, pick, npick, lp);
		}
		id = did;
		token = dtoken;
		Pocket* p = *(Pocket**)lp;
		if (null == p)
			return r;
		try
		{
			if (null != t && typeof(Delegate).IsAssignableFrom(t) && PockKind(p) == POCKTYPES.internalTYPEFPTR)
				v = CreateDelegate(s, t, lp, 0);
			else
				v = null == t ? PockToObject(s, p) : PockToType(s, (long)p, -1, t);
		}
		finally
		{
			PockRelease(s, p);
		}
		return r;
	}

	internal unsafe static int SyncDoDataBind(sTelsalinInterfaces* s, int op, ref int id, ref int token, string name, int i, int j, Type t, ref object v)
	{
		return DoDataBind(s, op, ref id, ref token, name, i, j, null, 0, t, ref v);
	}

	internal unsafe static int SyncDoDataBind(sTelsalinInterfaces* s, int op, ref int id, ref int token, int row, int* pick, int npick, Type t, ref object v)
	{
		return DoDataBind(s, op, ref id, ref token, null, row, 0, pick, npick, t, ref v);
	}

	/// <summary>
	/// The row property names (NUL-separated) and types (TypeCodes) in info.
	/// </summary>
	internal unsafe static void GetPropsFromNames(DATA_HANDLER_INFO* info, ref string[] names, ref Type[] types, int nprops)
	{
		DataHandlerInfoFields* f = DataHandlerInfoFields.Of(info);
		names = new string[nprops];
		types = new Type[nprops];
		char* c = f->propnames;
		for (int k = 0; k < nprops; k++)
		{
			names[k] = new string(c);
			c += names[k].Length + 1;
			types[k] = Type.GetType("System." + ((TypeCode)f->proptypes[k]).ToString()) ?? typeof(object);
		}
	}

	/// <summary>
	/// Makes the handler the engine asks for: a namespace or a collection of rows (with a type made
	/// for its properties), or a list; its handle goes into info. Returns 1, or 0 on failure.
	/// </summary>
	internal unsafe static int _NewDataBoundHandler(sTelsalinInterfaces* s, DATA_HANDLER_INFO* info)
	{
		DataHandlerInfoFields* f = DataHandlerInfoFields.Of(info);
		try
		{
			object handler;
			if (0 == f->kind)
			{
				Type nsType = MakeDataType(info, typeof(DataBoundNamespace), TelsalinDatabindAssembly.GetNSAssembly(), "Namespace", f->nprops);
				handler = Activator.CreateInstance(nsType);
				((ITelsalinCollection)handler).Init(s, info);
			}
			else if (2 == f->kind)
			{
				Type rowType = MakeDataType(info, typeof(TelsalinDataObservableRow), TelsalinDatabindAssembly.GetRowAssembly(), "Row", f->nprops);
				handler = Activator.CreateInstance(typeof(TelsalinCollection<>).MakeGenericType(rowType));
				((ITelsalinCollection)handler).Init(s, info);
			}
			else
			{
				DataBoundListHandler list = new DataBoundListHandler();
				list.HandlerInit(s, f->parent, f->id, f->token, f->rows, f->cols, null == f->name ? null : new string(f->name));
				handler = list;
			}
			f->result = SaveObject(handler);
			return 1;
		}
		catch (Exception e)
		{
			ReturnException(s, GetInnerException(e));
			return 0;
		}
	}

	/// <summary>
	/// Passes a change the engine reports on to the handler.
	/// </summary>
	internal unsafe static int _DataBoundSendChanged(sTelsalinInterfaces* s, tagGCHANDLE* handler, DATA_HANDLER_UPDATE* update)
	{
		DataHandlerUpdateFields* u = (DataHandlerUpdateFields*)update;
		IHandlerNotify h = GetSavedObject(handler) as IHandlerNotify;
		if (null == h)
			return 0;
		string name = null == u->name ? null : new string(u->name);
		switch (u->what)
		{
			case 0: h.OnChanged(u->why, u->index, name); break;
			case 1: h.SetCount(u->why, u->count); break;
			case 2: h.ManyChanged(u->why, u->new_count, u->indices, u->count, name); break;
			default: h.InnerChanged(u->why, u->index, name); break;
		}
		return 1;
	}

	/// <summary>
	/// A DataTable's rows as a matrix into data, and into flags a boolean matrix marking the
	/// DBNull cells.
	/// </summary>
	internal unsafe static int _GetDataTableContents(sTelsalinInterfaces* s, tagGCHANDLE* handle, LOCALP* data, LOCALP* flags)
	{
		try
		{
			DataTable table = (DataTable)GetSavedObject(handle);
			int rows = table.Rows.Count, cols = table.Columns.Count;
			object[,] values = new object[rows, cols];
			bool[,] nulls = new bool[rows, cols];
			for (int r = 0; r < rows; r++)
				for (int c = 0; c < cols; c++)
				{
					object v = table.Rows[r][c];
					nulls[r, c] = v is DBNull;
					values[r, c] = v is DBNull ? null : v;
				}
			*(long*)data = ObjectToPock(s, values);
			*(long*)flags = ObjectToPock(s, nulls);
		}
		catch (Exception e)
		{
			return ReturnException(s, GetInnerException(e));
		}
		return 0;
	}

	/// <summary>
	/// Replaces a DataTable's rows with the matrix in data; cells marked in the boolean matrix in
	/// flags (when there is one) become DBNull.
	/// </summary>
	internal unsafe static int _SetDataTableContents(sTelsalinInterfaces* s, tagGCHANDLE* handle, LOCALP* data, LOCALP* flags)
	{
		try
		{
			DataTable table = (DataTable)GetSavedObject(handle);
			Pocket* p = *(Pocket**)data;
			int cols = table.Columns.Count;
			// A matrix of the table's columns, or one row as a vector; anything else leaves the
			// table as it is.
			if (!(2 == PockRank(p) && PockShape(p, 1) == cols || 1 == PockRank(p) && PockCount(p) == cols))
				throw new ArgumentException("The data must have " + cols + " columns");
			int rows = 2 == PockRank(p) ? (int)PockShape(p, 0) : 1;
			bool[] nulls = 0 == *(long*)flags ? null : (bool[])PockToType(s, *(long*)flags, -1, typeof(bool[]));
			table.Rows.Clear();
			for (int r = 0; r < rows; r++)
			{
				DataRow row = table.NewRow();
				for (int c = 0; c < cols; c++)
				{
					int k = r * cols + c;
					row[c] = (null != nulls && nulls[k]) ? (object)DBNull.Value : PockToType(s, (long)p, k, table.Columns[c].DataType);
				}
				table.Rows.Add(row);
			}
		}
		catch (Exception e)
		{
			return ReturnException(s, GetInnerException(e));
		}
		return 0;
	}
}
