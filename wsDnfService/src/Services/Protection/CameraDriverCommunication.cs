/*
 * Connects to a filter driver's communication port and exchanges messages with it over one shared
 * handle. The command methods each build an unmanaged buffer holding a fixed header followed by a
 * path, send it with FilterSendMessage, free it, and report success when the HRESULT is zero.
 * MonitorCameraAccess loops over WaitForCommand. WaitForCommand starts an overlapped
 * FilterGetMessage, waits for either the caller's abort event or the read's completion, and hands
 * back the process path, which is raised through OnCameraAccess. Everything depends on the port
 * opened in the constructor, and Dispose closes it.
 */
#region

using System;
using System.Runtime.InteropServices;
using System.Threading;
using Common;
using Microsoft.Win32.SafeHandles;
using wsDnfService.Native;
using static wsDnfService.Native.CameraNative;

#endregion

namespace wsDnfService.Services.Protection;

public class CameraDriverCommunication : IDisposable
{
    /// <summary>
    /// The leading backslash is the form FilterConnectCommunicationPort expects for a port name.
    /// </summary>
    private const string PortName = @"\wsCamPort";
    private bool disposed;
    /// <summary>
    /// This handle is shared by every send and receive call, and Dispose closes it.
    /// </summary>
    private SafeFileHandle mFilterPort; // Filter -> User.

    /// <summary>
    /// Raised on the thread that runs MonitorCameraAccess, once per received message except
    /// IMAGE_FORMAT ones.
    /// </summary>
    public event Action<string> OnCameraAccess;

    /// <summary>
    /// Connection failures are only logged, so the object is still created. Later calls then see an
    /// invalid handle and return false.
    /// </summary>
    public CameraDriverCommunication()
    {
        try
        {
            var hresult = FilterConnectCommunicationPort(PortName, 0, IntPtr.Zero, 0, IntPtr.Zero, out mFilterPort);
            if (hresult != 0) Logger.Error("CameraDriverCommunication", $"Failed to connect port: 0x{hresult:X}");
            if (mFilterPort.IsInvalid) Logger.Error("CameraDriverCommunication", "Invalid filter port.");
        }
        catch (Exception ex)
        {
            Logger.Error("CameraDriverCommunication", "Failed to communicate port: " + ex.Message);
        }
    }

    /// <summary>
    /// Maps the two flags onto four command codes. For example, allowed false with permanent true
    /// sends BLOCK_PATH, and allowed true with permanent false sends ALLOW_PATH_TEMPORARILY.
    /// </summary>
    internal bool ChangeAccess(string processPath, bool allowed, bool permanent)
    {
        try
        {
            // Without an open port nothing is sent, and the caller gets false.
            if (mFilterPort.IsInvalid || mFilterPort.IsClosed)
                return false;

            COMMAND_CODE commandCode;
            if (allowed)
                commandCode = permanent ? COMMAND_CODE.ALLOW_PATH : COMMAND_CODE.ALLOW_PATH_TEMPORARILY;
            else
                commandCode = permanent ? COMMAND_CODE.BLOCK_PATH : COMMAND_CODE.BLOCK_PATH_TEMPORARILY;

            // The buffer is unmanaged, so it is freed right after the send whatever the HRESULT
            // was.
            var command = MakeUnmanagedCommandMessage(commandCode, processPath, out var commandSize);
            uint bytesReturned;
            var hresult = FilterSendMessage(mFilterPort, command, commandSize, IntPtr.Zero, 0, out bytesReturned);
            FreeUnmanagedCommandMessage(command);
            // Only S_OK counts as success; any other HRESULT the driver or the filter manager
            // returns gives false.
            return hresult == 0;
        }
        catch (Exception ex)
        {
            Logger.Error("ChangeAccess", "Failed to change permission " + ex.Message);
        }

        return false;
    }

    /// <summary>
    /// Sends FORGET_PATH for a single path, using the same build, send and free sequence as
    /// ChangeAccess.
    /// </summary>
    public bool RemoveAccess(string processPath)
    {
        try
        {
            if (mFilterPort.IsInvalid || mFilterPort.IsClosed)
                return false;

            var command = MakeUnmanagedCommandMessage(COMMAND_CODE.FORGET_PATH, processPath, out var commandSize);
            uint bytesReturned;
            var hresult = FilterSendMessage(mFilterPort, command, commandSize, IntPtr.Zero, 0, out bytesReturned);
            FreeUnmanagedCommandMessage(command);
            return hresult == 0;
        }
        catch (Exception ex)
        {
            Logger.Error("RemoveAccess", ex.Message);
            return false;
        }
    }

    internal bool ResetAccess()
    {
        try
        {
            if (mFilterPort.IsInvalid || mFilterPort.IsClosed)
                return false;

            // A null path makes MakeUnmanagedCommandMessage send the header alone, with no path
            // bytes.
            var command = MakeUnmanagedCommandMessage(COMMAND_CODE.FORGET_ALL_PATHS, null, out var commandSize);
            uint bytesReturned;
            var hresult = FilterSendMessage(mFilterPort, command, commandSize, IntPtr.Zero, 0, out bytesReturned);
            FreeUnmanagedCommandMessage(command);
            return hresult == 0;
        }
        catch (Exception ex)
        {
            Logger.Error("ResetAccess", "Error occurred: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// This command carries no path, so it affects the driver's handling of every process rather
    /// than a single one.
    /// </summary>
    internal bool AllowUnknown()
    {
        try
        {
            if (mFilterPort.IsInvalid || mFilterPort.IsClosed)
                return false;

            var command = MakeUnmanagedCommandMessage(COMMAND_CODE.ALLOW_UNKNOWN, null, out var commandSize);
            uint bytesReturned;
            var hresult = FilterSendMessage(mFilterPort, command, commandSize, IntPtr.Zero, 0, out bytesReturned);
            FreeUnmanagedCommandMessage(command);
            return hresult == 0;
        }
        catch (Exception ex)
        {
            Logger.Error("AllowUnknown", ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Like AllowUnknown, this sends a header-only message.
    /// </summary>
    internal bool BlockUnknown()
    {
        try
        {
            if (mFilterPort.IsInvalid || mFilterPort.IsClosed)
                return false;

            var command = MakeUnmanagedCommandMessage(COMMAND_CODE.BLOCK_UNKNOWN, null, out var commandSize);
            uint bytesReturned;
            var hresult = FilterSendMessage(mFilterPort, command, commandSize, IntPtr.Zero, 0, out bytesReturned);
            FreeUnmanagedCommandMessage(command);
            return hresult == 0;
        }
        catch (Exception ex)
        {
            Logger.Error("BlockUnknown", ex.Message);
            return false;
        }
    }


    /// <summary>
    /// Runs on the caller's thread until WaitForCommand returns false. That happens on abort, on a
    /// failed read, or when the port is not open, so a single failed read also ends monitoring.
    /// </summary>
    internal void MonitorCameraAccess(ManualResetEvent abortEvent)
    {
        while (true)
            if (WaitForCommand(out var processPath, out var accessRule, abortEvent))
            {
                // IMAGE_FORMAT notifications are skipped without logging or raising the event.
                if (accessRule == ACCESS_TYPE.IMAGE_FORMAT)
                    continue;
                Logger.Debug("MonitorCameraAccess", $"Process: {processPath}, Access type: {accessRule}");
                OnCameraAccess?.Invoke(processPath);
            }
            else
            {
                break;
            }
    }

    /// <summary>
    /// Returns true only when a full message was read. On false, processPath stays empty and
    /// AccessRule stays UNSET.
    /// </summary>
    internal bool WaitForCommand(out string processPath, out ACCESS_TYPE AccessRule, ManualResetEvent abortEvent)
    {
        processPath = "";
        AccessRule = ACCESS_TYPE.UNSET;
        var dwError = 0U;
        try
        {
            if (mFilterPort.IsInvalid || mFilterPort.IsClosed)
                return false;

            using (var notificationEvent = new ManualResetEvent(false))
            {
                // The first read is sized for the message header plus the fixed notification
                // struct. A longer message is handled by the buffer-too-small branch below.
                var headerSize = Marshal.SizeOf(typeof(FILTER_MESSAGE_HEADER));
                var notificationSize = Marshal.SizeOf(typeof(PE_NOTIFICATION));
                headerSize += notificationSize;
                var bufHeader = Marshal.AllocHGlobal(headerSize);
                // The overlapped structure lives in unmanaged memory so that it keeps a fixed
                // address while the driver completes the read asynchronously.
                var ov = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NativeOverlapped)));

                Marshal.StructureToPtr(new NativeOverlapped { EventHandle = notificationEvent.SafeWaitHandle.DangerousGetHandle() }, ov, false);
                try
                {
                    dwError = FilterGetMessage(mFilterPort, bufHeader, headerSize, ov);
                    // An overlapped FilterGetMessage returns pending, or success when a message was
                    // already queued; both signal the event once the read is done. Any other result
                    // ends this call with false.
                    if (dwError != 0x800703E5 && dwError != 0) return false; // HRESULT_FROM_WIN32(ERROR_IO_PENDING)

                    {
                        var waitHandles = new WaitHandle[] { abortEvent, notificationEvent };

                        // When both handles are signalled, WaitAny returns the lowest index, so an
                        // abort takes priority over a completed read.
                        var handle = WaitHandle.WaitAny(waitHandles);
                        // 0, abortEvent
                        // 1, notificationEvent
                        if (handle == 0)
                        {
                            // Cancels the pending read and waits until it is done before the
                            // finally block frees the buffers it was given.
                            CancelIo(mFilterPort);
                            notificationEvent.WaitOne();
                            return false;
                        }
                    }

                    var overlappedstructure =
                        (NativeOverlapped)Marshal.PtrToStructure(ov, typeof(NativeOverlapped)); // event
                    // After completion, InternalLow holds the NTSTATUS of the read and
                    // InternalHigh holds the byte count.
                    dwError = (uint)overlappedstructure.InternalLow.ToInt64();
                    // The second read passes a null overlapped pointer, so it completes
                    // synchronously into the larger buffer, and its HRESULT replaces dwError.
                    if (dwError == 0xC0000023) // buffer too small
                    {
                        Marshal.FreeHGlobal(bufHeader); //free old buffer
                        headerSize = overlappedstructure.InternalHigh.ToInt32(); //update buffer size
                        bufHeader = Marshal.AllocHGlobal(headerSize); //allocate new buffer

                        dwError = FilterGetMessage(mFilterPort, bufHeader, headerSize, IntPtr.Zero); // get data
                    }

                    if (dwError != 0) //ERROR_SUCCESS
                        return false;

                    // The buffer is laid out as FILTER_MESSAGE_HEADER, then the fixed notification
                    // fields, then the path string starting right after them.
                    var notification = (PE_NOTIFICATION_NO_PATH)Marshal.PtrToStructure(
                        new IntPtr(bufHeader.ToInt64() + Marshal.SizeOf(typeof(FILTER_MESSAGE_HEADER))),
                        typeof(PE_NOTIFICATION_NO_PATH));

                    // PtrToStringAuto reads up to the first null character, so the path must be
                    // terminated inside the received bytes.
                    processPath = Marshal.PtrToStringAuto(
                        new IntPtr(bufHeader.ToInt64() + Marshal.SizeOf(typeof(FILTER_MESSAGE_HEADER)) +
                                   Marshal.SizeOf(typeof(PE_NOTIFICATION_NO_PATH))));
                    AccessRule = notification.AccessRule;
                    return true;
                }
                finally
                {
                    // This frees whichever buffer is current, including one reallocated by the
                    // buffer-too-small branch.
                    Marshal.FreeHGlobal(bufHeader);
                    Marshal.FreeHGlobal(ov);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error("WaitForCommand", " WaitForEvent failed: " + ex.Message);
        }

        return false;
    }

    #region IDisposable Support
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Repeated Dispose calls return here, so the port handle is disposed at most once.
        if (disposed) return;
        if (disposing)
        {
            // Managed
            mFilterPort.Dispose();
        }

        disposed = true;
    }
    #endregion

    #region Controller Command Helpers

    /// <summary>
    /// Wraps a raw handle in a SafeWaitHandle. The ownsHandle flag decides whether disposing the
    /// wrapper also closes that handle.
    /// </summary>
    private class MyWaitHandle : WaitHandle
    {
        public MyWaitHandle(IntPtr handle, bool ownsHandle)
        {
            SafeWaitHandle = new SafeWaitHandle(handle, ownsHandle);
        }
    }

    /// <summary>
    /// Builds the command as the struct followed by the path's UTF-16 characters, with no
    /// terminator added. For example, an 8-character path adds 16 bytes after the struct. On an
    /// exception it logs the error and returns a zero pointer.
    /// </summary>
    private static IntPtr MakeUnmanagedCommandMessage(COMMAND_CODE commandCode, string path, out uint commandSize)
    {
        commandSize = 0;
        try
        {
            var command = new CONTROLLER_COMMAND_MESSAGE_WITHOUT_STRING
            {
                CommandCode = commandCode
            };

            var commandSpecificSize = Marshal.SizeOf(typeof(CONTROLLER_COMMAND_MESSAGE_WITHOUT_STRING));
            // Each .NET char is one two-byte UTF-16 code unit, so the byte length is twice the
            // character count.
            var buffLength = path == null ? 0 : path.Length * 2;
            commandSize = (uint)(commandSpecificSize + buffLength);

            var commandMessage = Marshal.AllocHGlobal(commandSpecificSize + buffLength);
            Marshal.StructureToPtr(command, commandMessage, false);
            if (buffLength > 0)
            {
                var cstring = new IntPtr(commandMessage.ToInt64() + commandSpecificSize);
                Marshal.Copy(path.ToCharArray(), 0, cstring, path.Length);
            }

            return commandMessage;
        }
        catch (Exception ex)
        {
            Logger.Error("MakeUnmanagedCommandMessage", "Error occurred: " + ex.Message);
            return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Frees buffers from MakeUnmanagedCommandMessage. FreeHGlobal on a zero pointer does nothing,
    /// so a failed build is freed harmlessly.
    /// </summary>
    private static void FreeUnmanagedCommandMessage(IntPtr ptr)
    {
        try
        {
            Marshal.FreeHGlobal(ptr);
        }
        catch (Exception ex)
        {
            Logger.Error("FreeUnmanagedCommandMessage", ex.Message);
        }
    }

    #endregion
}
