using System.Runtime.InteropServices;

namespace TaskScheduler
{
	/// <summary>
	/// Created from the TaskScheduler class, CLSID 0F87369F-A4E5-4CFC-BD3E-73E6154572DD.
	/// </summary>
	[Guid("2FABA4C7-4DA9-4013-9697-20CC3FD40F85")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[TypeIdentifier]
	[ComImport]
	public interface ITaskService
	{
		[DispId(1)]
		[return: MarshalAs(UnmanagedType.Interface)]
		ITaskFolder GetFolder([MarshalAs(UnmanagedType.BStr)] [In] string Path);

		/// <summary>
		/// The flags are reserved and must be 0.
		/// </summary>
		[DispId(3)]
		[return: MarshalAs(UnmanagedType.Interface)]
		ITaskDefinition NewTask([In] uint flags);

		/// <summary>
		/// Empty arguments connect to this computer as the current user.
		/// </summary>
		[DispId(4)]
		void Connect([MarshalAs(UnmanagedType.Struct)] [In] [Optional] object serverName, [MarshalAs(UnmanagedType.Struct)] [In] [Optional] object user, [MarshalAs(UnmanagedType.Struct)] [In] [Optional] object domain, [MarshalAs(UnmanagedType.Struct)] [In] [Optional] object password);
	}
}
