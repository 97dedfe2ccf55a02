/*
 * Declares the COM message filter interface so a managed class can be passed to
 * CoRegisterMessageFilter and decide what happens to rejected or pending outgoing calls.
 */
using System;
using System.Runtime.InteropServices;

namespace Ixdator.Installation
{
    [ComImport(), 
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown), 
    Guid("00000016-0000-0000-C000-000000000046")]
    interface IMessageFilter
    {
        [PreserveSig()]
        int HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount,IntPtr lpInterfaceInfo);
        [PreserveSig()]
        int RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount,int dwRejectType);

        [PreserveSig()]
        int MessagePending(IntPtr hTaskCallee, int dwTickCount,int dwPendingType);
    }
}
