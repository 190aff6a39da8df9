using System.Runtime.InteropServices;

namespace TaskScheduler
{
	[Guid("8CFAC062-A080-4C15-9A88-AA7C2AF80DFC")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[TypeIdentifier]
	[ComImport]
	public interface ITaskFolder
	{
		/// <summary>
		/// Throws a FileNotFoundException (0x80070002) when there is no task of that name.
		/// </summary>
		[DispId(7)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IRegisteredTask GetTask([MarshalAs(UnmanagedType.BStr)] [In] string Path);

		/// <summary>
		/// flags 6 = TASK_CREATE_OR_UPDATE; userId, password and sddl may be empty.
		/// </summary>
		[DispId(11)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IRegisteredTask RegisterTaskDefinition([MarshalAs(UnmanagedType.BStr)] [In] string Path, [MarshalAs(UnmanagedType.Interface)] [In] ITaskDefinition pDefinition, [In] int flags, [MarshalAs(UnmanagedType.Struct)] [In] object UserId, [MarshalAs(UnmanagedType.Struct)] [In] object password, [In] _TASK_LOGON_TYPE LogonType, [MarshalAs(UnmanagedType.Struct)] [In] [Optional] object sddl);
	}
}
