/*
 * Groups named integer constants for error and warning codes, so other code can refer to each code
 * by name instead of by a bare number. The class holds nothing else.
 */
namespace HOPE5000.Core
{
    public static class ErrorCode
    {
        public const int IDS_EXECUTE_WRITER_MANAGER_ERR_START = 66304;
        public const int IDS_IMPORT_EXECUTE_ACTION_FUNCTION_FAILED1 = 66069;
        public const int IDS_IMPORT_EXECUTE_ACTION_FUNCTION_FAILED2 = 66070;
        public const int IDS_WRITER_DLL_FAILED = 73728;
        public const int SW_WARNING_UPDATE_FIRMWARE = 73748;
        public const int SW_ACTION_NAME_NO_SUPPORT = 66580;
        public const int SW_IC_NO_SUPPORT = 73752;
        public const int SW_WARNING_RESET_AND_UPDATE_FIRMWARE = 73757;
        public const int SW_ERROR_PROM_DIFFERENT = 131642;
        public const int SW_INVALID_ADDRESS = 69659;
    }
}
