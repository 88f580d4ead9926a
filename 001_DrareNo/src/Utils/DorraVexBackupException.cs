using System;

namespace DrareNo.Utils
{
    /// <summary>
    /// Its message is shown to the user as it is.
    /// </summary>
    public class DorraVexBackupException : Exception
    {
        public DorraVexBackupException(string message) : base(message)
        {
        }
    }
}
