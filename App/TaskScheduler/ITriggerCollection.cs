/*
 * A task's trigger list, reached through late-bound COM dispatch: read Count, fetch a trigger by
 * index, add one with Create, remove one, or enumerate via IEnumerable.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace TaskScheduler
{
	[Guid("85DF5081-1B24-4F32-878A-D9D14DF4CB77")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[TypeIdentifier]
	[ComImport]
	public interface ITriggerCollection : IEnumerable
	{
		[DispId(1)]
		int Count { [DispId(1)] get; }

		[DispId(0)]
		ITrigger this[[In] int index] { [DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }

		[DispId(2)]
		[return: MarshalAs(UnmanagedType.Interface)]
		ITrigger Create([In] _TASK_TRIGGER_TYPE2 Type);

		/// <summary>
		/// The index is marshalled as a VARIANT, so the call accepts an object rather than an int.
		/// </summary>
		[DispId(4)]
		void Remove([MarshalAs(UnmanagedType.Struct)] [In] object index);
	}
}
