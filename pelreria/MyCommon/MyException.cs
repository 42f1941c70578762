/*
 * Read-only contracts describing a recorded exception. IExceptionContext gives when it was
 * reported and from which assembly, class and method. IExceptionInfo chains through
 * InnerExceptionInfo, one level per inner exception.
 */
using System;

namespace pelreria.MyCommon {
    #region "pelreria.MyCommon"

    public interface IExceptionContext {
        DateTime Date { get; }
        string Message { get; }
        string CallingAssembly { get; }
        string CallingClassFullname { get; }
        string CallingMethod { get; }
        IExceptionInfo ExceptionInfo { get; }
    }

    public interface IExceptionInfo {
        string Name { get; }
        string Message { get; }
        string Description { get; }
        string StackTrace { get; }
        IExceptionInfo InnerExceptionInfo { get; }
    }
    #endregion
}
