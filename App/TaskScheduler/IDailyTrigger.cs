using System.Runtime.InteropServices;

namespace TaskScheduler
{
	[Guid("126C5CD8-B288-41D5-8DBF-E491446ADC5C")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[TypeIdentifier]
	[ComImport]
	public interface IDailyTrigger : ITrigger
	{
		/// <summary>
		/// 1 runs every day, 2 every other day.
		/// </summary>
		[DispId(25)]
		short DaysInterval
		{
			[DispId(25)]
			get;

			[param: In]
			[DispId(25)]
			set;
		}
	}
}
