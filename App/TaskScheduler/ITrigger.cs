using System.Runtime.InteropServices;

namespace TaskScheduler
{
	/// <summary>
	/// The interfaces of this namespace are called through IDispatch, so each call goes by its
	/// DispId and only the members this program calls are declared.
	/// </summary>
	[Guid("09941815-EA89-4B5B-89E0-2A773801FAC3")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[TypeIdentifier]
	[ComImport]
	public interface ITrigger
	{
		[DispId(1)]
		_TASK_TRIGGER_TYPE2 Type { [DispId(1)] get; }

		[DispId(4)]
		string ExecutionTimeLimit
		{
			[DispId(4)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;

			[DispId(4)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(5)]
		string StartBoundary
		{
			[DispId(5)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;

			[DispId(5)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(7)]
		bool Enabled
		{
			[DispId(7)]
			get;

			[param: In]
			[DispId(7)]
			set;
		}
	}
}
