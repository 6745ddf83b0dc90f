// Stand-in for the maker's Brimerix.Errors library and its common return codes.
using System;
using System.Text;

namespace Brimerix
{
    public enum COMMON_RET
    {
        RET_OK = 0
    }
}

namespace Brimerix.Errors
{
    public static class ExceptionUtils
    {
        /// <summary>Each exception's type and message, inner ones after it, without stack traces.</summary>
        public static string ToStringNoStack(this Exception e)
        {
            var text = new StringBuilder();
            for (var current = e; current != null; current = current.InnerException)
            {
                if (current != e)
                {
                    text.Append(" ---> ");
                }
                text.Append(current.GetType().FullName).Append(": ").Append(current.Message);
            }
            return text.ToString();
        }
    }
}
