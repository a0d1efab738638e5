/*
 * Starts an external process from a command string, logging the call and any exception, and
 * returns false instead of throwing when the start fails.
 */
using System;
using System.Diagnostics;
using Lib.Annotations;

namespace Lib.Tasks
{
    public static class ProcessHelper
    {
        public static bool StartProcess([NotNull] string cmd)
        {
            try
            {
                Logger.Log($"ProcessHelper.StartProcess({cmd})");
                Process.Start(cmd);
                return true;
            }
            catch (Exception e)
            {
                Logger.Log($"ProcessHelper.StartProcess({cmd}), error={e}");
                return false;
            }
        }
    }
}
