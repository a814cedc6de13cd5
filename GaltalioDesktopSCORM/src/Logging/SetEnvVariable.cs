using System;

namespace Galtalio.Desktop.Logging
{
    public static class SetEnvVariable
    {
        /// <summary>
        /// Sets the variable for this process, so the components it loads read the same value.
        /// </summary>
        public static void SetEnvironmentVariableEx(string name, string value)
        {
            Environment.SetEnvironmentVariable(name, value);
        }
    }
}
