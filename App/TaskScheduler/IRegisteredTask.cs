using System.Runtime.InteropServices;

namespace TaskScheduler
{
	[Guid("9C86F320-DEE3-4DD1-B972-A303F26B061E")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[TypeIdentifier]
	[ComImport]
	public interface IRegisteredTask
	{
		/// <summary>
		/// A copy: changes take effect only when registered again.
		/// </summary>
		[DispId(13)]
		ITaskDefinition Definition { [DispId(13)] [return: MarshalAs(UnmanagedType.Interface)] get; }
	}
}
