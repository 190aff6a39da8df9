/*
 * Weekly trigger interface extending ITrigger; it re-declares three inherited properties with new,
 * keeping their dispatch IDs, and adds day-of-week and week-interval settings.
 */
using System.Runtime.InteropServices;

namespace TaskScheduler
{
	[Guid("5038FC98-82FF-436D-8728-A512A57C9DC1")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[TypeIdentifier]
	[ComImport]
	public interface IWeeklyTrigger : ITrigger
	{
		/// <summary>
		/// Both string properties cross as BSTR; their text format is decided on the COM side, not
		/// checked here.
		/// </summary>
		[DispId(4)]
		new string ExecutionTimeLimit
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
		new string StartBoundary
		{
			[DispId(5)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;

			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			[DispId(5)]
			set;
		}

		[DispId(7)]
		new bool Enabled
		{
			[DispId(7)]
			get;

			[param: In]
			[DispId(7)]
			set;
		}

		/// <summary>
		/// Dispatch IDs 25 and 26 identify the two weekly-only properties; no range is enforced
		/// here.
		/// </summary>
		[DispId(25)]
		short DaysOfWeek
		{
			[DispId(25)]
			get;

			[DispId(25)]
			[param: In]
			set;
		}

		[DispId(26)]
		short WeeksInterval
		{
			[DispId(26)]
			get;

			[param: In]
			[DispId(26)]
			set;
		}
	}
}
