using System.Runtime.InteropServices;

namespace TaskScheduler
{
	[Guid("97C45EF1-6B02-4A1A-9C0E-1EBFBA1500AC")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[TypeIdentifier]
	[ComImport]
	public interface IMonthlyTrigger : ITrigger
	{
		/// <summary>
		/// Bit mask of days, day 1 = 1 up to day 31 = 1 &lt;&lt; 30.
		/// </summary>
		[DispId(25)]
		int DaysOfMonth
		{
			[DispId(25)]
			get;

			[param: In]
			[DispId(25)]
			set;
		}

		/// <summary>
		/// Bit mask of months, January = 1 up to December = 2048.
		/// </summary>
		[DispId(26)]
		short MonthsOfYear
		{
			[DispId(26)]
			get;

			[param: In]
			[DispId(26)]
			set;
		}

		[DispId(27)]
		bool RunOnLastDayOfMonth
		{
			[DispId(27)]
			get;

			[param: In]
			[DispId(27)]
			set;
		}
	}
}
