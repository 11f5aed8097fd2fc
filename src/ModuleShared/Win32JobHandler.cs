/*
 * Creates a Windows job object at construction, applies an extended limit configuration to it, and
 * lets callers assign process handles to it; Dispose or Close releases the job handle.
 */
using System;
using System.Runtime.InteropServices;

namespace ModuleShared
{
    public class Win32JobHandler : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so the job exists before its
        /// limits are set.
        /// </summary>
        private IntPtr m_handle = NativeMethods.CreateJobObject(IntPtr.Zero, null);
        private bool m_disposed = false;

        public Win32JobHandler()
        {
            JOBOBJECT_BASIC_LIMIT_INFORMATION info = new JOBOBJECT_BASIC_LIMIT_INFORMATION();
            info.LimitFlags = 0x2000;

            JOBOBJECT_EXTENDED_LIMIT_INFORMATION extendedInfo = new JOBOBJECT_EXTENDED_LIMIT_INFORMATION();
            extendedInfo.BasicLimitInformation = info;

            int length = Marshal.SizeOf(typeof(JOBOBJECT_EXTENDED_LIMIT_INFORMATION));
            IntPtr extendedInfoPtr = Marshal.AllocHGlobal(length);
            Marshal.StructureToPtr(extendedInfo, extendedInfoPtr, false);

            bool set = NativeMethods.SetInformationJobObject(m_handle, JobObjectInfoType.ExtendedLimitInformation, extendedInfoPtr, (uint)length);
            // The error is read right after SetInformationJobObject, before any other native call
            // runs.
            int error = Marshal.GetLastWin32Error();
            Marshal.FreeHGlobal(extendedInfoPtr);
            if (!set)
            {
                // The handle is closed before throwing because the caller never receives an object
                // to dispose.
                Close();
                throw new Exception(string.Format("Unable to set information.  Error: {0}", error));
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // A repeated Dispose returns early. Close has no such guard and sets the stored handle
            // to zero afterwards.
            if (m_disposed)
            {
                return;
            }

            Close();

            m_disposed = true;
        }

        public void Close()
        {
            NativeMethods.CloseHandle(m_handle);
            m_handle = IntPtr.Zero;
        }

        public bool AddProcess(IntPtr handle)
        {
            // Returns the native success flag. After Close, the stored handle is zero.
            return NativeMethods.AssignProcessToJobObject(m_handle, handle);
        }
    }
}
