using System.Runtime.InteropServices;

namespace TaskScheduler
{
	/// <summary>
	/// Scope GUID and name must match the type library for type equivalence.
	/// </summary>
	[TypeIdentifier("e34cb9f1-c7f7-424c-be29-027dcc09363a", "TaskScheduler._TASK_LOGON_TYPE")]
	public enum _TASK_LOGON_TYPE
	{
		LogonKind0 = 0,
		LogonKind1 = 1,
		LogonKind2 = 2,
		LogonKind3 = 3,
		LogonKind4 = 4,
		LogonKind5 = 5,
		LogonKind6 = 6
	}
}
