/*
 * Both methods end in one AddWebLog call on the wrapper's singleton, with the operation passed as
 * its int value; WriteWebLog leaves the result null.
 */
using WebLogWrapper;

namespace iAnyGo.Helper
{
    /// <summary>
    /// Hands each user operation to the web-log service.
    /// </summary>
    public static class WebLogHelper
    {
        public static void WriteWebLog(UserOperations operation, string info = null)
        {
            WriteWebLogWithResult(operation, info, null);
        }

        public static void WriteWebLogWithResult(UserOperations operation, string info, string result)
        {
            CWebLogWrapper.getInstance().AddWebLog((int)operation, info, result);
        }
    }
}
