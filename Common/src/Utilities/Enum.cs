namespace Common.Utilities
{
    using System;
    using System.Reflection;

    /// <summary>
    /// START_TYPE for handling dnf protection service start type.
    /// </summary>
    [Flags]
    [Obfuscation(Exclude = true)]
    public enum START_TYPE
    {
        /// <summary>
        /// These values are a sequence rather than single bits despite Flags; combining them with
        /// OR gives another member, e.g. SYSTEM_START | AUTO yields 3, MANUAL.
        /// </summary>
        SERVICE_BOOT_START = 0x00000000,

        SERVICE_SYSTEM_START = 0x00000001,

        SERVICE_START_AUTO = 0x00000002,

        SERVICE_START_MANUAL = 0x00000003,

        SERVICE_START_DISABLED = 0x00000004
    }

    /// <summary>
    /// SERVICE_TYPE for handling dnf protection service type.
    /// </summary>
    [Flags]
    [Obfuscation(Exclude = true)]
    public enum SERVICE_TYPE
    {
        SERVICE_KERNEL_DRIVER = 0x00000001,

        SERVICE_FILE_SYSTEM_DRIVER = 0x00000002,

        SERVICE_ADAPTER = 0x00000004,

        SERVICE_RECOGNIZER_DRIVER = 0x00000008,

        /// <summary>
        /// Equals KERNEL_DRIVER | FILE_SYSTEM_DRIVER | RECOGNIZER_DRIVER (1 + 2 + 8 = 11).
        /// </summary>
        SERVICE_DRIVER = 0x0000000B,

        SERVICE_WIN32_OWN_PROCESS = 0x00000010,

        SERVICE_WIN32_SHARE_PROCESS = 0x00000020,

        SERVICE_INTERACTIVE_PROCESS = 0x00000100
    }

    /// <summary>
    /// SERVICE_ERROR for handling dnf protection service error.
    /// </summary>
    [Flags]
    [Obfuscation(Exclude = true)]
    public enum SERVICE_ERROR
    {
        NONE = 0x00000000,

        NORMAL = 0x00000001,

        SEVERE = 0x00000002,

        CRITICAL = 0x00000003
    }
}
