using System.Runtime.InteropServices;

namespace TaskScheduler
{
	/// <summary>
	/// Runs once at StartBoundary; its own members (RandomDelay) are not used here.
	/// </summary>
	[Guid("B45747E0-EBA7-4276-9F29-85C5BB300006")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[TypeIdentifier]
	[ComImport]
	public interface ITimeTrigger : ITrigger
	{
	}
}
