/*
 * Result codes of the library's calls, grouped by operation; ERR_SEARCH_FAIL follows the timeout
 * as 101, and the file-transfer errors run from 200 to 202.
 */
namespace SynergyBTLibrary
{
    public enum StatusRetMsg
    {
        NOR_SUCCESS = 0,
        ERR_OTHER = 1
    }

    public enum ConstantValue
    {
        STATUS_SEARCH = 1
    }

    public enum ScanErrMsg
    {
        NOR_SEARCH_SUCCESS = 0,
        ERR_SEARCH_TIMEOUT = 100,
        ERR_SEARCH_FAIL
    }

    public enum SetBTModeMsg
    {
        SET_BT_SUCCESS = 0
    }

    public enum PairBTMsg
    {
        PAIR_BT_SUCCESS = 0
    }

    public enum FileTransMsg
    {
        ERR_FILE_NO_EXIST = 200,
        ERR_CONNECT_DEVICE_ERR,
        ERR_NO_SEND_CONTEXT
    }
}
