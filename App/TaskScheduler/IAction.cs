using System.Runtime.InteropServices;

namespace TaskScheduler
{
	/// <summary>
	/// What IActionCollection.Create returns; cast to the interface of the kind created.
	/// </summary>
	[Guid("BAE54997-48B1-4CBE-9965-D6BE263EBEA4")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[TypeIdentifier]
	[ComImport]
	public interface IAction
	{
	}
}
