using System;
using System.Runtime.CompilerServices;

namespace Act.Outlook.WebAPI
{
    /// <summary>
    /// The logging the Web API clients and the add-in write through. The method names are filled
    /// in by the compiler from the caller unless one is passed.
    /// </summary>
    public interface ILogSupport
    {
        void LogError(Exception exception, [CallerMemberName] string method = "");

        void BeginMethod([CallerMemberName] string methodName = "");

        void LogDebug(string message);

        void EndMethod([CallerMemberName] string methodName = "");
    }
}
