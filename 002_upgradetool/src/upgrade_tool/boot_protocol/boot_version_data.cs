using System;

namespace upgrade_tool.boot_protocol
{
    /// <summary>
    /// Version details reported by the bootloader; project_code is compared against the package's
    /// project code.
    /// </summary>
    class boot_version_data
    {
        public String version;
        public String project_code;
        public String device_id;
    }
}
