namespace HOPE5000.Core;

public static partial class ManagerType
{
    /// <summary>
    /// Results of a writer action as the 32-bit view models compare them: 0 is success, -1 a failed
    /// call into the writer library (as the other callers test "== -1"), -2 an action the user
    /// declined (as HT32BDAReadViewModel.CheckFW returns). Uninitialized is the value before any
    /// call, equal to none of the others. Positive values are the writer's error codes.
    /// </summary>
    public enum OperationResult
    {
        Uninitialized = -3,
        Terminated = -2,
        ERROR_DLL = -1,
        NoError = 0
    }
}
